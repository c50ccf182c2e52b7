/*
 * Runs the inventory screen where the player builds a deck from owned cards and toggles equipment.
 * ShowPanel opens the table, subscribes RefreshInventory to GameManager.OnInventoryUpdated and
 * asks GameManager to refresh. RefreshInventory unsubscribes itself, rebuilds a container and
 * equip overlay for each listed card, shows six per page, and updates the deck-size texts and the
 * Save button. EquipCard and UnequipCard change GameManager.ins.Inventory.CurrentDeck directly and
 * then rebuild the view. SaveInventory sends the whole inventory as a SaveInventory log event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameSparks.Api;
using GameSparks.Api.Responses;
using GameSparks.Core;

public class UIInventory : MonoBehaviour
{
    public static UIInventory ins;

    public Button ButtonPrevious;
    public Button ButtonNext;
    public Button ButtonExit;
    public Button ButtonSave;

    public TextMeshProUGUI ButtonSwitchLabel;
    public TextMeshProUGUI ButtonViewDeckLabel;

    public Transform CardAnchor;
    public Transform CardLabelAnchor;
    public Transform EquippedCardAnchor;
    public Transform EquipmentAnchor;

    public GameObject CardGroup, 
                      EquipmentGroup;

    public CardContainer CardPrefab;
    public UICardEquipOverlay EquipOverlayPrefab;

    public UICard SmallCardPrefab;
    public UICardAmountLabel CardAmountLabelPrefab;
    public UIEquipment EquipmentPrefab;

    public GameObject Group;
    public GameObject Table;

    public TextMeshProUGUI TextAmountRare;
    public TextMeshProUGUI TextAmountUncommon;
    public TextMeshProUGUI TextDeckSize;
    public TextMeshProUGUI TextMinimum;

    public int CardScale = 180;
    public int CardPosY = -30;
    public int CardPosGap = 200;

    /// <summary>
    /// pageIndex is zero-based. maxPages is the last reachable page index, not a page count, and
    /// RefreshInventory clamps pageIndex to it.
    /// </summary>
    int pageIndex;
    int maxPages = 1;
    int cardsPerPage = 6;
    bool filterDeck;

    bool isOnCardsScreen = true;

    List<CardContainer> cardList = new List<CardContainer>();
    List<CardContainer> equippedCardList = new List<CardContainer>();
    List<UICardAmountLabel> cardLabelList = new List<UICardAmountLabel>();
    List<UIEquipment> equipmentList = new List<UIEquipment>();
    List<UICardEquipOverlay> equipOverlays = new List<UICardEquipOverlay>();

    void Awake()
    {
        ins = this;
    }

    public void ShowPanel()
    {
        pageIndex = 0;
        Table.SetActive(true);

        CardGroup.SetActive(true);
        EquipmentGroup.SetActive(false);

        isOnCardsScreen = true;
        ButtonSwitchLabel.text = isOnCardsScreen ? "Equipment" : "Deck";

        // The subscription lasts for one call: RefreshInventory removes it, so only the refresh
        // requested below rebuilds the view through this event.
        GameManager.OnInventoryUpdated += RefreshInventory;

        // Group stays hidden until RefreshInventory has built the cards and shows it.
        Group.SetActive(false);       

        GameManager.ins.RefreshInventory();
    }

    public void HidePanel()
    {
        Table.SetActive(false);
        CardGroup.SetActive(false);
    }

    public void SwitchCategory()
    {
        isOnCardsScreen = !isOnCardsScreen;
        ButtonSwitchLabel.text = isOnCardsScreen ? "Equipment" : "Deck";

        CardGroup.SetActive(isOnCardsScreen);
        EquipmentGroup.SetActive(!isOnCardsScreen);
    }

    public void SaveInventory()
    {
        // The whole inventory, not only the current deck, is converted to GameSparks data and
        // added under the key deck.
        GSRequestData saveInventoryData = new GSRequestData(GSDataHelpers.ObjectToGSData(GameManager.ins.Inventory));

        JSONObject eventData = new JSONObject
        {
            Singleton<GameSparksManager>.Ins.AddRequestData("deck", saveInventoryData)
        };

        Singleton<GameSparksManager>.Ins.SendLogEvent("SaveInventory", eventData, (response) =>
        {
        });
    }

    public void ToggleFilterDeck()
    {
        filterDeck = !filterDeck;
        RefreshInventory();
    }

    void ScanForCards()
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit = Physics2D.Raycast((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector3.forward);

            if (hit.collider != null)
            {
                HandObject hitObject = hit.collider.GetComponent<HandObject>();

                hitObject.Activate();
            }
        }
    }

    public void RefreshInventory()
    {
        Group.SetActive(true);

        GameManager.OnInventoryUpdated -= RefreshInventory;

        // All containers and overlays are destroyed and recreated on every refresh, page turns
        // included.
        cardList.ForEach(c => { Destroy(c.gameObject); });
        cardList.Clear();

        equipOverlays.ForEach(o => { Destroy(o.gameObject); });
        equipOverlays.Clear();

        float size;
        // The grid spans this object's rect width. With 3 columns and 3 units of spacing, a
        // 600-wide rect gives cells of 600/3 - 3 = 197.
        size = GetComponent<RectTransform>().rect.width;

        int x = 0;
        int columns = 3;
        float space = 3f;
        float gridSize = (size / columns) - space;

        int rows = Mathf.CeilToInt((float)GameManager.ins.AllCards.Count / (float)columns);

        for (int i = 0; i < GameManager.ins.AllCards.Count; i++)
        {
            CardData cardData = GameManager.ins.AllCards[i];
            // Cards that cannot be acquired get no container, so they never count toward paging.
            if (!cardData.CanBeAquired)
                continue;

            // With the deck filter on, only cards that have a positive amount in the current deck
            // are listed.
            if (filterDeck)
            {
                CardEntry deckEntry = GameManager.ins.Inventory.CurrentDeck.Find(dc => dc.cardID == cardData.CardID);
                if (deckEntry == null || deckEntry.amount <= 0)
                    continue;
            }

            CardContainer c = Instantiate(CardPrefab, CardAnchor, false);
            c.SetData(cardData, null, 0, 0, false);
            // x runs 0..5 within a page: slots 0-2 form the top row at CardPosY, and slots 3-5
            // form a row CardPosGap lower. For example, with width 600 and the default values, x =
            // 4 is column 1: 4.5 - 300 + 197 + 98.5 = 0, at y = -30 - 200 = -230.
            Vector3 targetPos = new Vector3(space * 1.5f - (size / 2f) + gridSize * (x - (x >= columns ? columns : 0)) + (gridSize / 2f), CardPosY - (x >= columns ? CardPosGap : 0), 0);

            c.transform.localScale = Vector3.one * CardScale;
            c.transform.localPosition = targetPos;

            string cardID = cardData.CardID;

            c.ToggleGlow(GameManager.ins.Inventory.CurrentDeck.Find(card => card.cardID == cardData.CardID) != null);

            cardList.Add(c);

            UICardEquipOverlay overlay = Instantiate(EquipOverlayPrefab, CardAnchor, false);
            // The overlay is reparented with its world position kept, and then its localPosition
            // is set, so it sits at a fixed offset in the card's scaled local space.
            overlay.transform.SetParent(c.transform, true);
            overlay.transform.localPosition = new Vector3(0.1f, -0.5f);
            // The overlay calls back EquipCard or UnequipCard(string) with the card ID captured
            // for this card.
            overlay.SetData(cardID, (id) => { EquipCard(id); }, (id) => { UnequipCard(id); });
            equipOverlays.Add(overlay);

            // x wraps at cardsPerPage, so every page reuses the same six slots; which cards are
            // visible is decided after the loop.
            x++;
            if (x >= cardsPerPage)
                x -= cardsPerPage;
        }

        // The division is integer before the cast; e.g. 13 cards gives (13 - 1)/6 = 2, so pages
        // 0..2 are reachable, and 12 cards give pages 0..1.
        maxPages = Mathf.CeilToInt((float)((cardList.Count - 1) / (columns * 2)));

        // A shorter list, for example after turning on the deck filter, can leave pageIndex past
        // the last page, so it is pulled back here. With no cards, (0 - 1)/6 truncates to 0, so
        // maxPages is 0.
        if (pageIndex > maxPages)
        {
            pageIndex = maxPages;
        }

        // Only the current page's containers are activated: page 1 shows list indices 6..11.
        cardList.ForEach(c => { c.gameObject.SetActive(false); });

        for (int i = 0; i < cardsPerPage; i++)
        {
            int cardIndex = i + (pageIndex * cardsPerPage);

            if (cardList.Count > cardIndex)
            {
                cardList[cardIndex].gameObject.SetActive(true);
            }
        }

        foreach (UICardEquipOverlay ov in equipOverlays)
        {
            ov.Refresh();
        }

        // The glow is recomputed so that it needs a positive deck amount, replacing the earlier
        // toggle, which only checked that an entry exists.
        foreach (CardContainer card in cardList)
        {
            CardEntry deckEntry = GameManager.ins.Inventory.CurrentDeck.Find(c => c.cardID == card.Card.CardID);

            card.ToggleGlow(deckEntry != null && deckEntry.amount > 0);
        }

        // A deck is valid at 20 to 30 cards. Save is enabled only inside that range, and the rare
        // and uncommon counters are written as 0 of 6.
        TextDeckSize.text = string.Format("Deck Size\n{0}/{1}", GameManager.ins.Inventory.DeckCardsTotal(), 30);
        TextAmountRare.text = string.Format("Rare\n{0}/{1}", 0, 6);
        TextAmountUncommon.text = string.Format("Uncommon\n{0}/{1}", 0, 6);

        TextDeckSize.color = GameManager.ins.Inventory.DeckCardsTotal() <= 30 ? Color.white : Color.red;
        TextMinimum.color = GameManager.ins.Inventory.DeckCardsTotal() >= 20 ? Color.white : Color.red;
        ButtonSave.interactable = GameManager.ins.Inventory.DeckCardsTotal() >= 20 && GameManager.ins.Inventory.DeckCardsTotal() <= 30;

        ButtonViewDeckLabel.text = filterDeck ? "View All" : "View Deck";

        UpdateEquipmentButtons();
        UpdateButtons();
    }

    public void UpdateEquipmentButtons()
    {
        foreach (UIEquipment eq in equipmentList)
        {
            Toggle toggle = eq.GetComponent<Toggle>();

            // At most three pieces of equipment can be active. Unchecked toggles lock once
            // ActiveEquipmentCount reaches 3, while checked ones stay usable so they can be
            // switched off.
            toggle.interactable = toggle.isOn || GameManager.ins.Inventory.ActiveEquipmentCount() < 3;
        }
    }

    /// <summary>
    /// Adds one copy to the deck; it is refused when the card is not owned, the deck already holds
    /// every owned copy, or the deck already holds 30.
    /// </summary>
    public void EquipCard(string cardID)
    {
        // The owned amount caps how many copies of this card the deck may hold.
        CardEntry invCard = GameManager.ins.Inventory.Cards.Find(c => c.cardID == cardID);

        //If we aren't allowed to equip a card, return
        if (invCard == null || invCard.amount <= 0 || GameManager.ins.Inventory.DeckCardsTotal() >= 30)
            return;

        CardEntry card = GameManager.ins.Inventory.CurrentDeck.Find(c => c.cardID == cardID);

        //If this card doesn't exist, create a new card entry for them
        if (card != null)
        {
            if (card.amount >= invCard.amount)
                return;

            card.amount++;
        }
        else
        {
            // A new deck entry starts at one copy and copies the owned card's level.
            CardEntry newCard = new CardEntry
            {
                cardID = invCard.cardID,
                amount = 1,
                level = invCard.level,
            };

            GameManager.ins.Inventory.CurrentDeck.Add(newCard);
        }
       
        RefreshInventory();
    }

    /// <summary>
    /// Removes one copy and drops the deck entry once its amount reaches 0, then rebuilds the view.
    /// </summary>
    public void UnequipCard(string cardID)
    {
        CardEntry invCard = GameManager.ins.Inventory.Cards.Find(c => c.cardID == cardID);
        CardEntry card = GameManager.ins.Inventory.CurrentDeck.Find(c => c.cardID == cardID);

        card.amount--;
        if(card.amount <= 0)
        {
            GameManager.ins.Inventory.CurrentDeck.Remove(card);
        }

        RefreshInventory();
    }

    /// <summary>
    /// This variant finds the entry by its position in CurrentDeck, and it leaves the deck
    /// unchanged when the amount is already 0 or less.
    /// </summary>
    public void UnequipCard(int cardIndex)
    {
        CardEntry card = GameManager.ins.Inventory.CurrentDeck[cardIndex];

        if (card == null || card.amount <= 0)
            return;

        card.amount--;        
        if (card.amount <= 0)
        {
            GameManager.ins.Inventory.CurrentDeck.Remove(card);
        }

        RefreshInventory();
    }

    void UpdateButtons()
    {
        // Next is disabled on the last reachable page, and Previous is disabled on page 0.
        ButtonPrevious.interactable = pageIndex > 0;
        ButtonNext.interactable = pageIndex < maxPages;
    }

    /// <summary>
    /// Each page change rebuilds the whole view, and paging stops at maxPages going forward and at
    /// 0 going back.
    /// </summary>
    public void NextPage()
    {
        if (pageIndex < maxPages)
        {
            pageIndex++;
            RefreshInventory();
        }
    }

    public void PreviousPage()
    {
        if (pageIndex > 0)
        {
            pageIndex--;
            RefreshInventory();
        }
    }
}
