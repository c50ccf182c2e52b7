/*
 * Wires up the gem items already placed under ShopItemAnchor rather than reading entries. The
 * first UIShopItem child becomes the ad item, showing View Ad and polling for availability. Each
 * later child shows the store price of the next IAPStoreIDs entry. Children without a UIShopItem
 * are skipped and do not advance the index.
 */
using GameSparks.Core;
using GoogleMobileAds.Api;
using UnityEngine;

public class UIShopModuleGems : ShopModuleBase
{
	public override void SetData(GSData data)
	{
		// -1 marks the ad item, so the second item reads IAPStoreIDs[0], which matches the index -
		// 1 that Activate uses.
		int shopItemIndex = -1;
		for (int i = 0; i < ShopItemAnchor.transform.childCount; i++)
		{
			Transform child = ShopItemAnchor.transform.GetChild(i);
			UIShopItem item = child.GetComponent<UIShopItem>();

			if (item == null)
			{
				Debug.LogWarning("Couldnt find shop item", child);
				continue;
			}

			shopItems.Add(item);

			if (shopItemIndex != -1)
			{
				string price = Singleton<IAPManager>.Ins.GetProductPrice(IAPManager.IAPStoreIDs[shopItemIndex]);
				item.TextPrice.text = price;
			}
			else
			{
				item.TextPrice.text = "View Ad";
			}

			if (shopItemIndex == -1)
			{
				item.TriggerAvailabilityCheck();
			}

			shopItemIndex++;
		}
	}
}
