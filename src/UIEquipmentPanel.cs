/*
 * Runs an equipment screen in three modes: a table of slot tiles for worn items (OVERVIEW), a snap
 * list of every owned item of one type (SELECT), and a side-by-side view of the worn and picked
 * items with their cards (COMPARE). A click on a slot tile stores it in tempSelectedItem and fills
 * the list; a click in the list sets newSelectedItem and previews it on the mage. Equip, scrap and
 * upgrade change the inventory through GameSparks log events. Each item's "seen" flag lives in
 * PlayerPrefs under the player ID plus "_itemSeen_" plus its refID. canGoBack blocks Back while a
 * dialog, prompt or reward popup is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameSparks.Core;
using GameSparks.Api.Responses;

public class UIEquipmentPanel : MonoBehaviour, IInputHandler
{
	/// <summary>
	/// Set in Awake to the last instance woken, so other code can reach the panel without a
	/// reference.
	/// </summary>
	static public UIEquipmentPanel ins;
	public GameObject Table;
	public GameObject ButtonGroup;
	public GameObject ButtonExit;
	public GameObject ButtonBack;
	public GameObject CardButtons;
	public Button ButtonEquip;
	public Button ButtonCompare;
	public Button ButtonSell;
	public Button ButtonUpgrade;
	public Button ButtonSellUnused;
	public TextMeshProUGUI SellText;
	public GameObject CompareButtons;
	public UIEquipmentInfo EquipmentInfoSmall;
	public UIEquipmentInfo EquipmentInfoBig;
	public CardContainer CardPrefab;
	public HorizontalSnap SnapList;
	public GameObject TableCloth;
	public MageEyeSelect MageEyeSelector;
	public MageSkinSelect MageSkinSelector;
	public TextMeshProUGUI TextLevel;
	public TextMeshProUGUI TextTotalDamage;
	public TextMeshProUGUI TextTotalHealth;
	public MageSetup Mage;
	public UIUpgradePrompt UpgradePrompt;
	public UIUpgradeAnimation UpgradeAnimation;
	public UIResourceRewards ResourceRewards;
	public GameObject SkinSelectContainer;

	/// <summary>
	/// Local Y of the top row of slot tiles, the bottom row and the cards, and the base height for
	/// the two tiles in COMPARE mode.
	/// </summary>
	public int TopPosY = -40;
	public int BottomPosY = -140;
	public int SelectedPosY = 60;

	/// <summary>
	/// equippedItems holds one slot tile per worn item and is rebuilt by Refresh; availableItems
	/// holds the list tiles for the current type and is rebuilt by DisplayAvailableItems.
	/// </summary>
	List<UIEquipmentInfo> equippedItems = new List<UIEquipmentInfo>();
	List<UIEquipmentInfo> availableItems = new List<UIEquipmentInfo>();

	[HideInInspector]
	public List<CardContainer> equippedCards = new List<CardContainer>();
	/// <summary>
	/// Card objects are kept and reused rather than destroyed, and each list grows to at most three
	/// entries.
	/// </summary>
	List<CardContainer> comparedCards = new List<CardContainer>();

	/// <summary>
	/// posOffset is the horizontal step between columns: a third of the panel width minus buffer,
	/// which is 0.
	/// </summary>
	float buffer;
	float posOffset;
	float screenWidth;

	int pageIndex;
	int maxPages;

	/// <summary>
	/// tempSelectedItem is the slot tile that opened SELECT mode, and tempOldPos is where it goes
	/// back to; newSelectedItem is the tile highlighted in the list.
	/// </summary>
	EquipmentModes currentMode;
	UIEquipmentInfo tempSelectedItem;
	UIEquipmentInfo newSelectedItem;
	Vector3 tempOldPos;
	/// <summary>
	/// Cleared while a dialog, prompt or request is open, and set again by its close or finish
	/// callback; Back does nothing while it is false.
	/// </summary>
	bool canGoBack = true;

	EquipmentData.EquipmentTypes currentType;

	/// <summary>
	/// IDs in this list can't be scrapped, upgraded or compared, and SellUnused skips them.
	/// </summary>
	List<string> unsellableItems = new List<string>()
	{
		"test_pet",
		"test_cosmetic",
	};

	public enum EquipmentModes
	{
		OVERVIEW,
		SELECT,
		COMPARE
	}

	private void Awake()
	{
		ins = this;
	}

	/// <summary>
	/// Resets buttons and overlays to the OVERVIEW state, measures the panel, rebuilds the slot
	/// tiles and starts the click-scan loop.
	/// </summary>
	public void ShowPanel()
	{
		// make sure this doesn't show
		UpgradePrompt.Close();
		UpgradeAnimation.gameObject.SetActive(false);

		ButtonSellUnused.gameObject.SetActive(false);


		SkinSelectContainer.SetActive(true);

		TableCloth.SetActive(false);
		CardButtons.SetActive(false);
		ButtonBack.SetActive(false);
		CompareButtons.SetActive(false);
		ButtonExit.SetActive(true);

		currentMode = EquipmentModes.OVERVIEW;

		// Read on every show so the column math in Refresh and DisplayCards uses the current
		// width; for a width of 900, posOffset is 300.
		screenWidth = GetComponent<RectTransform>().rect.width;
		buffer = 0 /*spacing around edge of screen*/;
		posOffset = screenWidth / 3 - buffer;

		MageEyeSelector.UpdateEye(GameManager.ins.Player.EyeID);
		MageSkinSelector.UpdateSkin(GameManager.ins.Player.SkinID);

		Table.SetActive(true);

		ButtonGroup.SetActive(false);

		Refresh();
		GameManager.ins.TriggerInventoryUpdate();

		// Stops any Loop from an earlier show first, so only one scan runs per frame.
		StopAllCoroutines();

		StartCoroutine(Loop());
	}

	/// <summary>
	/// GoBack steps back one mode only; the cards and list tiles are then hidden or destroyed
	/// directly, whatever mode the panel was in.
	/// </summary>
	public void HidePanel()
	{
		GoBack();

		equippedCards.ForEach(c => c.gameObject.SetActive(false));
		comparedCards.ForEach(c => c.gameObject.SetActive(false));

		HideAvailableItems();

		Table.SetActive(false);

		StopAllCoroutines();
	}

	/// <summary>
	/// Returns the first slot tile whose item has the given type, or null when nothing of that type
	/// is worn.
	/// </summary>
	public GameObject GetCategoryButton(EquipmentData.EquipmentTypes type)
	{
		foreach (var item in equippedItems)
		{
			if (item.Data.Type == type) return item.gameObject;
		}

		return null;
	}

	/// <summary>
	/// Destroys and rebuilds the slot tiles from the inventory, keeping worn entries whose ID is
	/// found in AllEquipment, and refreshes the level and stat labels.
	/// </summary>
	public void Refresh()
	{
		equippedItems.ForEach(e => Destroy(e.gameObject));
		equippedItems.Clear();

		TextLevel.text = "LEVEL " + GameManager.ins.Player.Level;
		TextTotalDamage.text = string.Format("{0}", GameManager.ins.Player.GetTotalDamage(true));
		TextTotalHealth.text = string.Format("{0}", GameManager.ins.Player.GetTotalHealth());

		for (int i = 0; i < GameManager.ins.Inventory.Equipment.Count; i++)
		{
			var _entry = GameManager.ins.Inventory.Equipment[i];

			var item = GameManager.ins.AllEquipment.Find(e => e.ID == _entry.id);

			if (item == null) continue;

			if (_entry.isEquipped == false) continue;

			UIEquipmentInfo info = null;
			switch (item.Type)
			{
				case EquipmentData.EquipmentTypes.HAT:
				case EquipmentData.EquipmentTypes.ROBE:
				case EquipmentData.EquipmentTypes.STAFF:
					info = Instantiate(EquipmentInfoSmall, Table.transform);
					// Column comes from the type's integer value: with width 900, a value of 1
					// gives x = -300 + 300 = 0. The bottom row subtracts 3 from the value, so a
					// value of 4 also lands at x 0.
					info.transform.localPosition = new Vector3(-screenWidth / 3 + (int)item.Type * posOffset, TopPosY, 0);

					info.SetData(item, _entry.tier, _entry.level);
					info.RefID = _entry.refID;

					equippedItems.Add(info);
					break;
				case EquipmentData.EquipmentTypes.PET:
				case EquipmentData.EquipmentTypes.COSMETIC:
				case EquipmentData.EquipmentTypes.ISLAND:
					info = Instantiate(EquipmentInfoSmall, Table.transform);
					info.transform.localPosition = new Vector3(-screenWidth / 3 + ((int)item.Type - 3) * posOffset, BottomPosY
						, 0);

					info.SetData(item, _entry.tier, _entry.level);
					info.RefID = _entry.refID;

					equippedItems.Add(info);
					break;
			}

			// Worn pets and cosmetics are marked as seen just by showing on the table; other types
			// stay unseen until they are selected.
			if (item.Type == EquipmentData.EquipmentTypes.PET || item.Type == EquipmentData.EquipmentTypes.COSMETIC)
			{
				PlayerPrefs.SetInt(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + _entry.refID, 1);
			}
		}

		CheckNewTag();
	}

	/// <summary>
	/// A slot tile gets the New tag when any inventory entry of the same type, worn or not, has no
	/// seen flag in PlayerPrefs.
	/// </summary>
	private void CheckNewTag()
	{
		foreach (var equipped in equippedItems)
		{
			bool isNew = false;
			foreach (var item in GameManager.ins.Inventory.Equipment)
			{
				var data = GameManager.ins.AllEquipment.Find(e => e.ID == item.id);

				if (data == null || data.Type != equipped.Data.Type) continue;

				if (PlayerPrefs.GetInt(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + item.refID, 0) == 0)
				{
					isNew = true;
					break;
				}
			}

			equipped.SetNew(isNew);
		}
	}

	/// <summary>
	/// Enters SELECT mode and fills the snap list with a tile for each owned item of the given
	/// type. The equipped one starts highlighted as newSelectedItem.
	/// </summary>
	public void DisplayAvailableItems(EquipmentData.EquipmentTypes type)
	{
		currentType = type;

		currentMode = EquipmentModes.SELECT;

		ButtonExit.SetActive(false);

		TableCloth.SetActive(true);
		CardButtons.SetActive(true);

		int count = 0;

		// Reorders the inventory list itself: equipped first, then higher level, then higher tier.
		// Later index-based work on Inventory.Equipment sees this order.
		GameManager.ins.Inventory.Equipment =
			GameManager.ins.Inventory.Equipment
					.OrderByDescending(x => x.isEquipped)
						.ThenByDescending(x => x.level)
							.ThenByDescending(x => x.tier)
								.ToList();

		for (int i = 0; i < GameManager.ins.Inventory.Equipment.Count; i++)
		{
			var _entry = GameManager.ins.Inventory.Equipment[i];

			var item = GameManager.ins.AllEquipment.Find(e => e.ID == _entry.id);

			if (item == null) continue;
			if (item.Type != type) continue;

			UIEquipmentInfo info = Instantiate((int)type >= 3 ? EquipmentInfoSmall : EquipmentInfoSmall, Table.transform);
			info.transform.localPosition = Vector3.zero;
			info.SetData(item, _entry.tier, _entry.level);
			info.RefID = _entry.refID;
			SnapList.AddChild(info.transform, false, true);

			availableItems.Add(info);

			bool _isNew = PlayerPrefs.GetInt(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + info.RefID, 0) == 0;
			info.SetNew(_isNew);

			if (_entry.isEquipped == true)
			{
				info.SetEquipped(true);
				info.SetGlow(true);

				// If no entry of this type is worn, newSelectedItem keeps whatever it held before.
				newSelectedItem = info;
			}

			count++;
		}

		pageIndex = 0;
		maxPages = Mathf.CeilToInt((float)(availableItems.Count / 3));

		RefreshAvailableItems();

		ButtonSellUnused.gameObject.SetActive(true);
		// Needs at least two tiles; with only the worn item listed, nothing can be scrapped in
		// bulk. The button is hidden for pets.
		ButtonSellUnused.interactable = availableItems.Count > 1;

		if (type == EquipmentData.EquipmentTypes.PET)
			ButtonSellUnused.gameObject.SetActive(false);

	}

	/// <summary>
	/// Destroys the list tiles, empties the snap list and returns to OVERVIEW; slot tiles and cards
	/// are left alone.
	/// </summary>
	public void HideAvailableItems()
	{
		availableItems.ForEach(e => Destroy(e.gameObject));
		availableItems.Clear();

		SnapList.RemoveAll();

		currentMode = EquipmentModes.OVERVIEW;

		ButtonSellUnused.gameObject.SetActive(false);

		ButtonExit.SetActive(true);
	}

	/// <summary>
	/// Turns every list tile back on; pageIndex doesn't limit which tiles show.
	/// </summary>
	public void RefreshAvailableItems()
	{
		if (availableItems.Count <= 0) return;

		availableItems.ForEach(c => c.gameObject.SetActive(true));
	}

	/// <summary>
	/// The page methods only move between 0 and maxPages, and each one drops the list highlight
	/// back to the slot tile through UnselectItem.
	/// </summary>
	public void NextPage()
	{
		if (pageIndex < maxPages)
		{
			pageIndex++;

			UnselectItem();

			RefreshAvailableItems();
		}
	}

	public void PreviousPage()
	{
		if (pageIndex > 0)
		{
			pageIndex--;

			UnselectItem();

			RefreshAvailableItems();
		}
	}

	/// <summary>
	/// Matches a slot tile by item ID and tier; no match leaves the screen unchanged.
	/// </summary>
	public void SelectItem(string ID, int rarity)
	{
		UIEquipmentInfo item = equippedItems.Find(e => e.Data.ID == ID && e.Data.Tier == rarity);

		SelectItem(item);
	}

	/// <summary>
	/// What a click does depends on the mode. In OVERVIEW it opens the list for the clicked slot's
	/// type. In SELECT it highlights and previews the clicked list tile. In COMPARE it does nothing
	/// beyond clearing the New tag.
	/// </summary>
	public void SelectItem(UIEquipmentInfo item)
	{
		if (item == null) return;

		SellText.text = "Scrap";

		item.SetNew(false);
		// Any selection, in any mode, marks the item as seen.
		PlayerPrefs.SetInt(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + item.RefID, 1);

		// look at mode to determine what happens
		if (currentMode == EquipmentModes.OVERVIEW)
		{
			TableCloth.SetActive(false);
			ButtonBack.SetActive(true);
			tempSelectedItem = item;
			tempOldPos = item.transform.localPosition;

			// In the tutorial the return position is 30 units lower than where the tile sat.
			if (GameDB.ins.TutorialActive) tempOldPos.y -= 30;

			// Hides every slot tile: the others through this line and the clicked one on the next.
			// The slot stays stored in tempSelectedItem.
			equippedItems.ForEach(e => e.gameObject.SetActive(e == item));

			item.gameObject.SetActive(false);

			DisplayAvailableItems(item.Data.Type);
			ButtonGroup.SetActive(true);
			ButtonSell.interactable = false;
			ButtonCompare.interactable = false;
			ButtonEquip.interactable = false;
			ButtonUpgrade.interactable = true;

			// Relies on DisplayAvailableItems having just set newSelectedItem to the listed
			// equipped item.
			if (unsellableItems.Contains(newSelectedItem.Data.ID))
			{
				ButtonUpgrade.interactable = false;
				ButtonSell.interactable = false;
				ButtonCompare.interactable = false;
			}

			if (item.Data.Type == EquipmentData.EquipmentTypes.PET)
			{
				ButtonUpgrade.interactable = false;
				ButtonSell.interactable = false;
				ButtonCompare.interactable = false;
			}

			DisplayCards(item, equippedCards);
		}
		else if (currentMode == EquipmentModes.SELECT)
		{
			if (newSelectedItem != null) newSelectedItem.SetGlow(false);

			newSelectedItem = item;
			newSelectedItem.SetGlow(true);

			CardButtons.SetActive(true);
			// Picking the slot tile itself, as UnselectItem does, turns off Compare and Equip.
			if (item != tempSelectedItem)
			{
				ButtonCompare.interactable = true;
				ButtonEquip.interactable = true;
			}
			else
			{
				ButtonCompare.interactable = false;
				ButtonEquip.interactable = false;
			}

			var _entry = GameManager.ins.Inventory.Equipment.Find(e => e.refID == newSelectedItem.RefID);

			// An item that is already worn, or whose refID isn't in the inventory, can't be
			// scrapped, compared or equipped.
			if (_entry != null && _entry.isEquipped == false)
			{
				ButtonSell.interactable = unsellableItems.Contains(_entry.id) == false;
			}
			else
			{
				ButtonSell.interactable = false;
				ButtonCompare.interactable = false;
				ButtonEquip.interactable = false;
			}

			ButtonUpgrade.interactable = true;

			if (unsellableItems.Contains(newSelectedItem.Data.ID))
			{
				ButtonUpgrade.interactable = false;
				ButtonSell.interactable = false;
				ButtonCompare.interactable = false;
			}

			if (newSelectedItem.Data.Type == EquipmentData.EquipmentTypes.PET)
			{
				ButtonUpgrade.interactable = false;
				ButtonSell.interactable = false;
				ButtonCompare.interactable = false;
			}


			// Pets change only the pet on the mage. Other types reset the mage and apply the
			// picked set's assets. The worn pet is then put back, because the reset may drop it.
			if (newSelectedItem.Data.Type == EquipmentData.EquipmentTypes.PET)
			{
				Mage.UpdatePet(newSelectedItem.Data.SetID);
			}
			else
			{
				var set = EquipmentDataManager.ins.GetAssets(newSelectedItem.Data.SetID, newSelectedItem.Data.Type);
				if (set != null)
				{
					Mage.UpdatePlayer();
					Mage.UpdatePlayer(set);

					var pet = GameManager.ins.Inventory.GetEquippedItemByType(EquipmentData.EquipmentTypes.PET);
					if (pet != null)
					{
						Mage.UpdatePet(pet.SetID);
					}
				}
			}

			DisplayCards(item, equippedCards);
		}
	}

	/// <summary>
	/// Shows the cards of an item's "tier_0" entry in the given list, reusing hidden card objects
	/// before creating new ones, and then lays out the whole list in a centred row.
	/// </summary>
	private void DisplayCards(UIEquipmentInfo item, List<CardContainer> list, int xOffset = 0, int yOffset = 0, int spacing = 0)
	{
		if (item == null) return;

		var _data = GameManager.ins.AllEquipment.Find(e => e.ID == item.Data.ID);
		if (_data == null)
		{
			Debug.LogWarning("Couldn't find card", this);
			return;
		}

		// Hides every card first, so a card that is active during the loop was turned on for this
		// item. A CardID listed twice only shows once, and its amount isn't overwritten.
		list.ForEach(c => c.gameObject.SetActive(false));

		if (_data.Cards != null)
		{
			if (_data.Cards.Count > 0)
			{
				foreach (var card in _data.Cards["tier_0"])
				{
					var _cardData = GameManager.ins.AllCards.Find(c => c.CardID == card.CardID);
					if (_cardData == null) continue;

					var existing = list.Find(c => c.Card.CardID == card.CardID);

					if (existing != null)
					{
						if (existing.gameObject.activeSelf == false)
						{
							existing.Amount = card.Amount;
							existing.gameObject.SetActive(true);
						}
					}
					else
					{
						bool found = false;
						foreach (var c in list)
						{
							if (c.gameObject.activeSelf == false)
							{
								c.SetData(_cardData, _data, item.Data.Level, item.Data.Tier, true);
								c.Amount = card.Amount;
								c.gameObject.SetActive(true);
								found = true;
								break;
							}
						}

						if (found == false /*never found on deactivated card stack*/)
						{
							// Stops at three card objects per list; any further cards for the item
							// are logged and not shown.
							if (list.Count >= 3)
							{
								Debug.LogWarning("We are trying to add more than 3 cards!", this);
							}
							else
							{
								CardContainer obj = Instantiate(CardPrefab, Table.transform);
								obj.SetData(_cardData, _data, item.Data.Level, item.Data.Tier, true);
								obj.transform.localScale = Vector3.one * 100f;
								obj.Amount = card.Amount;
								list.Add(obj);
							}
						}
					}
				}
			}
		}

		var actives = list.FindAll(c => c.gameObject.activeSelf);
		int amount = actives.Count();
		for (int i = 0; i < list.Count; i++)
		{
			// Centres on the active count. With width 900, three active cards and no offsets, x is
			// -300, 0 and 300. Z steps back by 0.1 for each index, so later cards sit at a lower
			// z.
			list[i].transform.localPosition = new Vector3(xOffset - (screenWidth / 3 * ((amount - 1) / 2f)) + i * (posOffset + spacing), BottomPosY + yOffset + 15, -i / 10f);
		}
	}

	/// <summary>
	/// Moves the slot tile and the picked tile into a left column and shows both card sets, with
	/// the worn item's cards 160 units above the picked item's cards.
	/// </summary>
	public void CompareItems()
	{
		currentMode = EquipmentModes.COMPARE;
		ButtonSellUnused.interactable = false;

		availableItems.ForEach(e => e.gameObject.SetActive(false));

		newSelectedItem.gameObject.SetActive(true);
		tempSelectedItem.gameObject.SetActive(true);

		ButtonExit.SetActive(false);
		ButtonGroup.SetActive(false);
		CardButtons.SetActive(false);
		CompareButtons.SetActive(true);

		newSelectedItem.SetGlow(false);
		SkinSelectContainer.SetActive(false);

		SnapList.enabled = false;
		// The snap list is switched off and the picked tile is moved under the slot tiles' parent,
		// so both local-position tweens below share one space; tempParent keeps the old parent.
		tempParent = newSelectedItem.transform.parent;
		newSelectedItem.transform.parent = tempSelectedItem.transform.parent;

		// With SelectedPosY at 60, the slot tile moves to y 40 and the picked tile to y -90.
		Vector3 selectedPosition = new Vector3(-screenWidth / 3, SelectedPosY - 20, 0);
		LeanTween.moveLocal(tempSelectedItem.gameObject, selectedPosition
		  , 0.25f).setEaseOutBack();

		selectedPosition = new Vector3(-screenWidth / 3, SelectedPosY - 150, 0);
		LeanTween.moveLocal(newSelectedItem.gameObject, selectedPosition
		  , 0.25f).setEaseOutBack();

		// Spacing of -50 narrows the step between cards to posOffset - 50, which is 250 for a
		// width of 900.
		DisplayCards(tempSelectedItem, equippedCards, 100, 160, -50);
		DisplayCards(newSelectedItem, comparedCards, 100, 0, -50);
	}

	Transform tempParent;
	/// <summary>
	/// Only in SELECT mode: puts the highlight back on the slot tile by selecting it again. Its
	/// return position is kept across the call.
	/// </summary>
	private void UnselectItem()
	{
		if (currentMode == EquipmentModes.SELECT)
		{
			CompareButtons.SetActive(false);

			var temp = tempOldPos;

			SelectItem(tempSelectedItem);

			tempOldPos = temp;
		}
	}

	/// <summary>
	/// Steps back one mode. SELECT returns to OVERVIEW with the slot tile tweened home. COMPARE
	/// returns to SELECT by re-running the OVERVIEW branch of SelectItem.
	/// </summary>
	public void GoBack()
	{
		if (currentMode == EquipmentModes.SELECT)
		{
			HideAvailableItems();
			ButtonGroup.SetActive(false);
			CardButtons.SetActive(false);
			ButtonBack.SetActive(false);

			tempSelectedItem.SetEquipped(false);
			tempSelectedItem.SetGlow(false);
			LeanTween.moveLocal(tempSelectedItem.gameObject, tempOldPos, 0.25f).setEaseOutBack();
			equippedItems.ForEach(e => e.gameObject.SetActive(true));
			equippedCards.ForEach(c => c.gameObject.SetActive(false));
			comparedCards.ForEach(c => c.gameObject.SetActive(false));

			TableCloth.SetActive(false);

			CheckNewTag();

			GameManager.ins.TriggerInventoryUpdate();
		}
		else if (currentMode == EquipmentModes.COMPARE)
		{
			ButtonSellUnused.interactable = true;
			SnapList.enabled = true;
			currentMode = EquipmentModes.OVERVIEW;

			HideAvailableItems();

			CompareButtons.SetActive(false);

			comparedCards.ForEach(c => c.gameObject.SetActive(false));
			equippedCards.ForEach(c => c.gameObject.SetActive(false));

			// The OVERVIEW branch of SelectItem overwrites tempOldPos with the tile's current spot
			// in the compare column, so the original slot position is saved here and put back
			// afterwards.
			var temp = tempOldPos;

			SelectItem(tempSelectedItem);

			tempOldPos = temp;

			SkinSelectContainer.SetActive(true);
		}
	}

	/// <summary>
	/// Swaps which inventory entry is equipped, points the slot tile at the new item, saves the
	/// inventory and then returns one mode with GoBack.
	/// </summary>
	public void EquipCard()
	{
		var playerItem = GameManager.ins.Inventory.Equipment.Find(e => e.refID == tempSelectedItem.RefID);
		playerItem.isEquipped = false;

		// Both lookups assume the refIDs are still in the inventory; Find gives null otherwise.
		playerItem = GameManager.ins.Inventory.Equipment.Find(e => e.refID == newSelectedItem.RefID);
		playerItem.isEquipped = true;

		var availableItem = availableItems.Find(i => i.RefID == tempSelectedItem.RefID);
		if (availableItem)
		{
			availableItem.SetEquipped(false);
			availableItem.SetGlow(false);
		}

		// The slot tile takes the new item's refID, data, tier and level, so later Refresh and
		// GoBack calls show the new item in that slot.
		tempSelectedItem.RefID = newSelectedItem.RefID;
		tempSelectedItem.SetData(newSelectedItem.Data, playerItem.tier, playerItem.level);

		newSelectedItem.SetEquipped(true);
		newSelectedItem.SetGlow(false);
		tempSelectedItem.SetEquipped(false);
		tempSelectedItem.SetGlow(false);

		UnselectItem();

		if (currentMode == EquipmentModes.SELECT)
		{
			DisplayCards(newSelectedItem, equippedCards);
		}
		else if (currentMode == EquipmentModes.COMPARE)
		{
			DisplayCards(tempSelectedItem, equippedCards, 100, 160, -50);
			DisplayCards(newSelectedItem, comparedCards, 100, 0, -50);
		}

		TextTotalDamage.text = GameManager.ins.Player.GetTotalDamage(true).ToString();
		TextTotalHealth.text = GameManager.ins.Player.GetTotalHealth().ToString();

		GameManager.ins.SaveInventory();

		GameManager.ins.TriggerInventoryUpdate();

		GoBack();
	}

	/// <summary>
	/// Writes the chosen skin and eye onto the player right away and sends them as a log event; the
	/// reply is not used.
	/// </summary>
	public void SaveSkinAndEyes(int skinID, int eyeID)
	{
		GameManager.ins.Player.EyeID = eyeID;
		GameManager.ins.Player.SkinID = skinID;

		JSONObject logEventData = new JSONObject();
		logEventData.Add(Singleton<GameSparksManager>.Ins.AddRequestData("eyeID", eyeID));
		logEventData.Add(Singleton<GameSparksManager>.Ins.AddRequestData("skinID", skinID));

		Singleton<GameSparksManager>.Ins.SendLogEvent("SaveSkinAndEyes"
		  , logEventData, (response) =>
		  {
		  }
		);

		GameManager.ins.TriggerInventoryUpdate();
	}

	/// <summary>
	/// Asks for confirmation, then scraps newSelectedItem on the server. On success it adds the
	/// returned materials and removes the item locally.
	/// </summary>
	public void Sell()
	{
		if (newSelectedItem == null) return;

		canGoBack = false;

		DialogBox.ins.ShowDialog("Scrap item for materials?", "Materials are based on item tier."
			+ "\nHigher tier items have a chance for more materials.", true, true, "Okay", "Cancel", () =>
			{
				JSONObject logEventData = new JSONObject();
				logEventData.Add(Singleton<GameSparksManager>.Ins.AddRequestData("itemRefID", newSelectedItem.RefID));

				UILoading.ins.Show(0);

				Singleton<GameSparksManager>.Ins.SendLogEvent("SellItem"
				  , logEventData, (response) =>
				  {
					  if (response.HasErrors == false)
					  {
						  PlayerPrefs.DeleteKey(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + newSelectedItem.RefID);

						  var rewards = new List<GameDB.UpgradeCost>();
						  var resources = response.ScriptData.GetIntList("resources");
						  for (int i = 0; i < resources.Count; i++)
						  {
							  // The resource list maps to currencies by position: [5, 0, 2] adds 5
							  // craftingMat1, 0 craftingMat2 and 2 craftingMat3.
							  GameDB.ins.AddCurrency(Helper.ConvertStringToEnum<GameDB.CurrencyTypes>("craftingMat" + (i + 1))
								, resources[i]);

							  rewards.Add(new GameDB.UpgradeCost() { CurrencyID = "craftingMat" + (i + 1), Value = resources[i] });
						  }

						  ResourceRewards.gameObject.SetActive(true);
						  // Back stays blocked until the reward popup is closed.
						  ResourceRewards.OnClosed += () =>
						  {
							  canGoBack = true;
						  };
						  ResourceRewards.SetData(rewards);

						  // Removes the item from the list tiles, the inventory and the snap list,
						  // then drops the highlight back to the slot tile.
						  availableItems.RemoveAt(availableItems.FindIndex(i => i.RefID == newSelectedItem.RefID));

						  GameManager.ins.Inventory.Equipment.RemoveAt(GameManager.ins.Inventory.Equipment.FindIndex(e => e.refID == newSelectedItem.RefID));

						  SnapList.RemoveChild(newSelectedItem.transform);

						  UnselectItem();
					  }
					  else
					  {
						  canGoBack = true;
					  }

					  UILoading.ins.Hide();
				  }
				);
			}, () =>
			{
				canGoBack = true;
			});
	}

	/// <summary>
	/// Collects every listed item that is neither in a slot tile nor unsellable, and scraps them in
	/// one request.
	/// </summary>
	public void SellUnused()
	{
		List<int> itemList = new List<int>();
		foreach (var item in availableItems)
		{
			// An item counts as unused when no slot tile on the table holds its refID, so the worn
			// item is left out, and so are the unsellable ones.
			if (!equippedItems.Find(e => e.RefID == item.RefID) && !unsellableItems.Contains(item.Data.ID))
			{
				//item is not equipped
				itemList.Add(item.RefID);
			}
		}

		canGoBack = false;

		// The count in the title chooses the wording: 0 or 1 gives "item", 2 or more give "items".
		DialogBox.ins.ShowDialog("Scrap " + "<color=green>" + itemList.Count + "</color>" + (itemList.Count <= 1 ? " item" : " items") + " for materials?", "Materials are based on item tier."
		  + "\nHigher tier items have a chance for more materials.", true, true, "Okay", "Cancel", () =>
		  {
			  // The refIDs are sent as a JSON string of the form {"ids":[...]} inside the "refIDs"
			  // field.
			  JSONObject ids = new JSONObject();
			  itemList.ForEach(i => ids.Add(i));
			  JSONObject singleValue = new JSONObject();
			  singleValue.AddField("ids", ids);
			  JSONObject logEventData = new JSONObject();
			  logEventData.Add(Singleton<GameSparksManager>.Ins.AddRequestData("refIDs", new GSRequestData(singleValue.ToString())));

			  UILoading.ins.Show(0);
			  Singleton<GameSparksManager>.Ins.SendLogEvent("SellItemsBulk"
				, logEventData, (response) =>
				{
					if (response.HasErrors == false)
					{
						itemList.ForEach(i => PlayerPrefs.DeleteKey(Singleton<GameSparksManager>.Ins.PlayerID + "_itemSeen_" + i));

						// Each sold refID is removed from the inventory, and then the list is
						// rebuilt from scratch for the same type instead of being patched.
						itemList.ForEach(i => GameManager.ins.Inventory.Equipment.RemoveAt(GameManager.ins.Inventory.Equipment.FindIndex(e => e.refID == i)));
						availableItems.ForEach(i => Destroy(i.gameObject));
						availableItems.Clear();
						SnapList.RemoveAll();

						DisplayAvailableItems(currentType);

						var rewards = new List<GameDB.UpgradeCost>();
						var resources = response.ScriptData.GetIntList("resources");
						for (int i = 0; i < resources.Count; i++)
						{
							GameDB.ins.AddCurrency(Helper.ConvertStringToEnum<GameDB.CurrencyTypes>("craftingMat" + (i + 1))
							  , resources[i]);

							rewards.Add(new GameDB.UpgradeCost() { CurrencyID = "craftingMat" + (i + 1), Value = resources[i] });
						}

						ResourceRewards.gameObject.SetActive(true);
						ResourceRewards.OnClosed += () =>
						{
							canGoBack = true;
						};
						ResourceRewards.SetData(rewards);

						UnselectItem();
						SnapList.UpdateInfo();
					}
					else
					{
						canGoBack = true;
					}

					UILoading.ins.Hide();
				});
		  }, () =>
		  {
			  canGoBack = true;
		  });
	}

	/// <summary>
	/// Runs every frame while the panel is shown, until HidePanel or the next ShowPanel stops it.
	/// </summary>
	IEnumerator Loop()
	{
		while (true)
		{
			ScanForCards();
			yield return null;
		}
	}

	/// <summary>
	/// Same layout as the end of DisplayCards, but tweened. The item argument doesn't affect the
	/// result.
	/// </summary>
	void RearrangeDisplayedCards(UIEquipmentInfo item, List<CardContainer> list, int xOffset = 0, int yOffset = 0, int spacing = 0)
	{
		var actives = list.FindAll(c => c.gameObject.activeSelf);
		int amount = actives.Count();
		for (int i = 0; i < list.Count; i++)
		{
			Vector3 position = new Vector3(xOffset + -screenWidth / 3 * ((amount - 1) / 2f) + i * (posOffset + spacing), BottomPosY + yOffset + 15, -i / 10f);
			LeanTween.moveLocal(list[i].gameObject, position, 0.25f).setEaseOutExpo();
		}
	}

	/// <summary>
	/// On a left-click, a 2D ray from the pointer's world point finds a collider. Equipment tiles
	/// are selected, and in COMPARE mode a clicked card is sent to the end of its row.
	/// </summary>
	void ScanForCards()
	{
		if (Input.GetMouseButtonDown(0))
		{
			RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);

			if (hit.collider != null)
			{
				//get card the player clicked
				var cardInfo = hit.transform.GetComponent<UIEquipmentInfo>();
				var card = hit.transform.GetComponent<CardContainer>();
				if (cardInfo != null)
				{
					// During the tutorial only the tutorial's target tile is accepted. Once that
					// target is cleared, any tile not already selected is accepted, and each
					// accepted click moves the tutorial on one step.
					if (GameDB.ins.TutorialActive)
					{
						if (cardInfo.gameObject == Tutorial.ins.categoryButton)
						{
							SelectItem(cardInfo);
							Tutorial.ins.categoryButton = null;
							Tutorial.ins.NextStep();
						}
						else if (Tutorial.ins.categoryButton == null && cardInfo.IsSelected == false)
						{
							SelectItem(cardInfo);
							Tutorial.ins.NextStep();
						}

					}
					else
					{
						SelectItem(cardInfo);
					}
				}
				else if (card != null && currentMode == EquipmentModes.COMPARE)
				{
					// Moving the card to the end of the list gives it the last slot, the rightmost
					// x and the lowest z.
					if (equippedCards.Contains(card))
					{
						equippedCards.Remove(card);
						equippedCards.Add(card);
						RearrangeDisplayedCards(tempSelectedItem, equippedCards, 100, 160, -50);
					}
					else if (comparedCards.Contains(card))
					{
						comparedCards.Remove(card);
						comparedCards.Add(card);
						RearrangeDisplayedCards(newSelectedItem, comparedCards, 100, 0, -50);
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks one of three cases. At MaxLevel or above it refuses. Below the player's level it opens
	/// the cost prompt and upgrades on the server. Otherwise it refuses and names the player level
	/// needed.
	/// </summary>
	public void UpgradeItem()
	{
		if (newSelectedItem.Data.Level >= GameDB.MetaData.MaxLevel)
		{
			canGoBack = false;
			DialogBox.ins.ShowDialog("Can't upgrade", "You cannot upgrade this item above level " + GameDB.MetaData.MaxLevel, true, false, "Okay", "Cancel", () =>
			{
				canGoBack = true;
			});
		}
		else if (newSelectedItem.Data.Level < GameManager.ins.Player.Level)
		{
			// Costs are indexed by the item's tier.
			UpgradePrompt.SetData(newSelectedItem.Data, GameDB.ins.UpgradeCosts[newSelectedItem.Data.Tier], () =>
			{
				JSONObject logEventData = new JSONObject();
				logEventData.Add(Singleton<GameSparksManager>.Ins.AddRequestData("refID", newSelectedItem.RefID));

				Singleton<GameSparksManager>.Ins.SendLogEvent("UpgradeItem"
				  , logEventData, (response) =>
				  {
					  if (response.HasErrors == false)
					  {
						  UpgradeAnimation.gameObject.SetActive(true);
						  UpgradeAnimation.SetInfo(newSelectedItem.Data, () =>
						  {
							  tempSelectedItem.UpdateStats();
							  newSelectedItem.UpdateStats();
							  /*allow panel navigation*/
							  canGoBack = true;
						  });

						  var cost = response.ScriptData.GetGSDataList("upgradeCost");

						  for (int i = 0; i < cost.Count; i++)
						  {
							  // Each cost entry subtracts its amount from the named currency; an
							  // entry without an int amount subtracts 0.
							  GameDB.ins.AddCurrency(Helper.ConvertStringToEnum<GameDB.CurrencyTypes>(cost[i].GetString("type"))
								, cost[i].GetInt("amount") is int amount ? -amount : 0);
						  }

						  // The level is raised on the inventory entry, the selected tile's data and,
						  // when the upgraded item is the worn one, the slot tile's data, so the stat
						  // refresh after the animation shows the new level.
						  var inventoryEntry = GameManager.ins.Inventory.Equipment.Find(e => e.refID == newSelectedItem.RefID);
						  inventoryEntry.level++;
						  newSelectedItem.Data.Level++;
						  if (tempSelectedItem.RefID == newSelectedItem.RefID) tempSelectedItem.Data.Level++;

						  GameManager.ins.CheckQuests();
					  }
					  else
					  {
						  canGoBack = false;
						  DialogBox.ins.ShowDialog("Woops", "Something went wrong! Pleaste try again.", true, false, "Okay", "Cancel", () =>
						  {
							  canGoBack = true;
						  });
					  }
				  }
				);
			}, () =>
			{
				canGoBack = true;
			});

			// Back is blocked once the prompt is set up, and it opens again through the cancel
			// callback, the error dialog or the end of the upgrade animation.
			canGoBack = false;
			UpgradePrompt.gameObject.SetActive(true);
		}
		else
		{
			// The item's next level is both the player level needed and the target: player level 5
			// with an item at level 5 asks for level 6.
			int level = newSelectedItem.Data.Level + 1;

			canGoBack = false;
			DialogBox.ins.ShowDialog("Can't upgrade", "You must be at least level " + level + " to upgrade this item to level " + level, true, false, "Okay", "Cancel", () =>
			{
				canGoBack = true;
			});
		}
	}

	/// <summary>
	/// Saves the skin and eye chosen in the selectors before leaving for the main panel.
	/// </summary>
	public void Exit()
	{
		SaveSkinAndEyes(MageSkinSelector.currentSkin, MageEyeSelector.currentEye);

		PanelManager.ins.ShowPanel("[Panel] Main");

		GameManager.ins.CheckQuests();
	}

	public void SelectEquipment(string equipmentID)
	{

	}

	public void SelectEquipment(int equipmentIndex)
	{

	}
	/// <summary>
	/// Does nothing while canGoBack is false. From OVERVIEW it leaves the screen; from SELECT or
	/// COMPARE it steps back one mode.
	/// </summary>
	public void Back()
	{
		if (canGoBack == false) return;

		if (currentMode == EquipmentModes.OVERVIEW)
		{
			Exit();
		}
		else
		{
			GoBack();
		}
	}
}
