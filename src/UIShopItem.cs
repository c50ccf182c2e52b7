/*
 * Handles one shop entry. SetData fills the text and icon from a server entry. Activate branches
 * on ItemType: DAILY and TREASURES buy a chest with gems and queue its rewards on UIRewardPanel,
 * GEMS at index 0 plays a rewarded ad, and higher indexes buy an in-app product. The ad path
 * spreads across Activate, WaitForAds and CleanupAds, which share the gameMuted, gotRewarded and
 * closedAd flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;
using GameSparks.Api.Responses;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;

public class UIShopItem : MonoBehaviour
{
    public TextMeshProUGUI TextTitle;
    public TextMeshProUGUI TextSubTitle;
    public TextMeshProUGUI TextPrice;
    public TextMeshProUGUI TextAmount;
    public Image PreviewImage;
    public UIShop.ShopTypes ItemType;
    public Button BuyButton;
    public GameObject GemFanfare;

    private GSData data;
    private int index;
    private string id;
    private int cost;

    /// <summary>
    /// True only when this item switched music off for an ad, so CleanupAds knows to switch it back
    /// on.
    /// </summary>
    private bool gameMuted;
    /// <summary>
    /// Set by the ad's OnReward handler and read once the ad closes to decide whether gems are
    /// claimed.
    /// </summary>
    private bool gotRewarded;
    private bool closedAd;
    /// <summary>
    /// Read as adjustKeys[index - 1] for the purchase items that follow the ad item.
    /// </summary>
    string[] adjustKeys = new string[]{"ADJUST_EVENT_TOKEN_IAP_1","ADJUST_EVENT_TOKEN_IAP_2","ADJUST_EVENT_TOKEN_IAP_3","ADJUST_EVENT_TOKEN_IAP_4","ADJUST_EVENT_TOKEN_IAP_5"};

    public void SetData(GSData data, int index)
    {
        this.index = index;
        this.data = data;
		id = data.GetString("chestID");
		// A missing cost reads as 0.
		cost = data.GetInt("cost") ?? 0;

        TextTitle.text = data.GetString("name");
        // An empty or missing chestIcon leaves no sprite. Otherwise the sprite is looked up by
        // name in GameDB.ins.ChestIcons, and the lookup gives null when nothing matches.
        PreviewImage.sprite = string.IsNullOrEmpty(data.GetString("chestIcon")) ? 
			null : GameDB.ins.ChestIcons.Find(i => i.name == data.GetString("chestIcon"));
        TextPrice.text = string.Format("{0}", cost);
		if (TextSubTitle != null)
		{
			TextSubTitle.text = data.GetString("subtitle");
		}
		// Chest purchases take cost out of Currency1 in Activate, so their price shows the gems
		// sprite.
		if (ItemType != UIShop.ShopTypes.GEMS)
		{
			TextPrice.text += " <size=+0><sprite name=gems></size>";
		}

		if (TextAmount != null)
		{
			int amount = data.GetInt("amount") ?? 0;
			// A missing amount or an amount of 0 hides the label.
			if (amount == 0)
			{
				TextAmount.enabled = false;
			}
			else
			{
				TextAmount.text = amount.ToString();
				TextAmount.enabled = true;
			}
		}
    }

	public void TriggerAvailabilityCheck()
	{
		// Stops any earlier polling loop so that repeated calls do not stack coroutines.
		StopAllCoroutines();
		StartCoroutine(CheckForAvailability());
	}

	IEnumerator CheckForAvailability()
	{
		// Polls every frame while the object is active, keeping the button and the price label in
		// step with ad availability.
		while (true)
		{
			BuyButton.interactable = Singleton<AdmobManager>.Ins.IsAdAvailable;
			TextPrice.text = !Singleton<AdmobManager>.Ins.IsAdAvailable ? "Ad Loading" : "View Ad";
			yield return null;
		}
	}

    /// <summary>
    /// The GEMS branch goes by the index argument: 0 is the ad, and n of 1 or more buys
    /// IAPStoreIDs[n - 1].
    /// </summary>
    public void Activate(int index)
    {
		switch (ItemType)
		{
			case UIShop.ShopTypes.DAILY:
			case UIShop.ShopTypes.TREASURES:
			Singleton<GameSparksManager>.Ins.BuyItem(ItemType.ToString().ToLower(), id, 1, (response) => {
					string err = response.ScriptData?.GetString("error");

					// Any error stops the purchase before gems are deducted; only
					// "not_enough_gems" shows a dialog.
					if (response.HasErrors || !string.IsNullOrEmpty(err))
					{
						if (err == "not_enough_gems")
						{
							DialogBox.ins.ShowDialog(string.Empty, "Not enough gems!", true, false, "Okay", "Cancel");
						}
						return;
					}
					GameManager.ins.MainMenuTop.SetActive(false);
					GameManager.ins.RewardScreen.SetActive(true);

					if (response.ScriptData != null)
					{
						List<GSData> rewards = response.ScriptData.GetGSDataList("rewards");
						if (rewards != null)
						{
							foreach (GSData item in rewards)
							{
								UIRewardPanel.ins.QueueReward(new RewardData
								{
									Amount = item.GetInt("amount") ?? 1,
									Type = item.GetString("type").ConvertStringToEnum<RewardData.RewardTypes>(),
									Meta = item.GetGSData("meta")
								}, null, null);
							}
						}
					}
						
					// The local gem balance is reduced only after a successful response.
					GameDB.ins.Currency1 -= cost;
					AdjustManager.SendEvent((id == "chest1") ? "ADJUST_EVENT_TOKEN_CHEST_1" : "ADJUST_EVENT_TOKEN_CHEST_2", string.Empty);
					PanelManager.ins.ShowPanel("[Panel] Main");
					UIRewardPanel.ins.gameObject.SetActive(true);
					// Registered before DisplayRewards so that it is in place when the queue
					// empties; UIRewardPanel clears it after running it.
					UIRewardPanel.ins.OnFinishedQueue += () => {
						PanelManager.ins.ShowPanel("[Panel] IAPShop");
						GameManager.ins.MainMenuTop.SetActive(true);
						GameManager.ins.RewardScreen.SetActive(false);
						UIRewardPanel.ins.gameObject.SetActive(false);
						GameManager.ins.RefreshInventory();
						GameManager.ins.CheckQuests();
					};
					// Picks the chest animation: "chest1" uses 2 and any other id uses 3.
					UIRewardPanel.ins.DisplayRewards(true, true, (id == "chest1") ? 2 : 3);
				});
				break;

			case UIShop.ShopTypes.GEMS:
				if (index == 0)//ad
				{
					// On a device the real ad plays. In the editor the reward log event is sent
					// directly, with no ad.
					if (!Application.isEditor)
					{
						if (Singleton<AdmobManager>.Ins.IsAdAvailable)
						{
							BuyButton.interactable = false;
							UILoading.ins.Show(0f, UILoading.LoadingScreenTypes.LOADING);
							// Handlers are attached on each tap; CleanupAds later calls
							// CleanUpEvents on AdmobManager.
							Singleton<AdmobManager>.Ins.OnReward += ((reward) => {
								gotRewarded = true;
								Debug.Log("Ads triggeed OnReward event!");
							});
							if (AudioPlayer.ins.IsMusicEnabled)
							{
								gameMuted = true;
								AudioPlayer.ins.ToggleMusic();
							}
							Singleton<AdmobManager>.Ins.OnAdClosed += () => { closedAd = true; };

							// Started before DisplayAd so the close flag is watched from the
							// moment the ad opens.
							StartCoroutine(WaitForAds());

							Singleton<AdmobManager>.Ins.DisplayAd();
						}
						else
						{
							// No ad is ready, so one is requested; the availability loop enables
							// the button once it loads.
							Singleton<AdmobManager>.Ins.PreloadAd();
						}	
					}
					else
					{
						Singleton<GameSparksManager>.Ins.SendLogEvent("RewardAd", null, (response) => {
                        if (!response.HasErrors)
                        {
                            GameObject obj = Instantiate(GemFanfare, transform);
                            obj.transform.localPosition = new Vector3(0f, 0f, -5f);

                            obj.GetComponent<Animator>().Play("gemFanfare1");
                            GameDB.ins.Currency1 += response.ScriptData.GetInt("reward") ?? 0;
                        }
                        else
                        {
                            Debug.LogWarning(response.Errors);
                        }
							CleanupAds();
						});
					}
				}
				else //iap
				{
					UILoading.ins.Show();
					Singleton<IAPManager>.Ins.PurchaseProduct(IAPManager.IAPStoreIDs[index - 1], (args) => {
						Debug.Log(args.purchasedProduct.receipt);
						Singleton<GameSparksManager>.Ins.PurchaseProduct(args.purchasedProduct, (response) => {
							if (!response.HasErrors)
							{
								GameObject obj = Instantiate(GemFanfare, transform);
								obj.transform.localPosition = new Vector3(0f, 0f, -5f);

								// Picks the fanfare by position: index 1 plays gemFanfare2, index
								// 2 plays gemFanfare3, and so on.
								obj.GetComponent<Animator>().Play("gemFanfare" + (index+1));
								AdjustManager.SendEvent(adjustKeys[index -1], (double)Singleton<IAPManager>.Ins.GetProductPriceAsNumber(IAPManager.IAPStoreIDs[index - 1]), args.purchasedProduct.transactionID, Singleton<IAPManager>.Ins.GetProductCurrencyString(IAPManager.IAPStoreIDs[index - 1]));
							}
							else 
							{
								Debug.LogError(response.Errors.JSON);
							}

							// Loading is hidden whether the server check succeeded or failed.
							UILoading.ins.Hide();
						});
					});
				}
				break;

			default:
				break;
		}
    }

	IEnumerator WaitForAds()
	{
		// Checks once per frame until the OnAdClosed handler sets closedAd.
		while (!closedAd)
		{
			yield return null;
		}
		Singleton<AdmobManager>.Ins.PreloadAd();

		CleanupAds();

		// Gems are requested only if OnReward fired before the close, and the server response
		// decides the amount.
		if (gotRewarded)
		{
			Singleton<GameSparksManager>.Ins.SendLogEvent("RewardAd", null, (response) => {
				if (!response.HasErrors)
				{
					GameObject obj = Instantiate(GemFanfare, transform);
					obj.transform.localPosition = new Vector3(0f, 0f, -5f);

					obj.GetComponent<Animator>().Play("gemFanfare1");
					AdjustManager.SendEvent("ADJUST_EVENT_TOKEN_REWARDED_AD", "Rewarded Video Viewed");
					GameDB.ins.Currency1 += response.ScriptData.GetInt("reward") ?? 0;
				}
				else
				{
					Debug.LogWarning(response.Errors);
				}
			});
			gotRewarded = false;
		}

		// Reset so the next ad starts from a clean state.
		closedAd = false;
	}

	private void CleanupAds()
	{
		Debug.Log("Cleaning out all ad events");
		Singleton<AdmobManager>.Ins.CleanUpEvents();
		UILoading.ins.Hide();

		if(gameMuted)
		{
			AudioPlayer.ins.ToggleMusic();
			gameMuted = false;
		}
	}
}
