/*
 * Builds one shop section from a server entry. On the first SetData it spawns one UIShopItem per
 * item in "entries" under ShopItemAnchor, tagging each with this module's ShopType and its
 * position. Later calls keep those items and only resize the RectTransform to fit rows of three.
 * Disabling the object stops any running coroutines, including the StoreTimer countdown, which
 * refreshes the subtitle each second and reopens the IAP shop panel once the end time passes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using GameSparks.Core;
using TMPro;

[RequireComponent(typeof(LayoutElement))]
public class ShopModuleBase : MonoBehaviour
{
	public UIShopItem ShopItemPrefab;
	public UIShop.ShopTypes ShopType;

	public TextMeshProUGUI TextTitle;
	public TextMeshProUGUI TextSubtitle;
	public Image ImageTitle;
	public Transform ShopItemAnchor;

	protected List<UIShopItem> shopItems = new List<UIShopItem>();

	void OnDisable()
	{
		StopAllCoroutines();	
	}

	public virtual void SetData(GSData data)
	{
		if(shopItems.Count == 0)
		{
			int i = 0;
			foreach(GSData o in data.GetGSDataList("entries"))
			{
				UIShopItem instantiatedItem = Instantiate(ShopItemPrefab, ShopItemAnchor);

				instantiatedItem.ItemType = ShopType;
				instantiatedItem.SetData(o, i);
				shopItems.Add(instantiatedItem);
				i++;
			}
		}

		RectTransform rect = GetComponent<RectTransform>();
		Vector2 size = rect.sizeDelta;
		// Integer division already floors the row count. For example, 7 items give (7 - 1) / 3 = 2
		// extra rows, so the height is 165 + 240 = 405. With 0 items, (0 - 1) / 3 is 0 in C#, so
		// the height stays 165.
		int rowCount = Mathf.FloorToInt((shopItems.Count -1) / 3);
		size.y = 165 + 120 * rowCount;
		rect.sizeDelta = size;
	}

	IEnumerator StoreTimer(DateTime endTime)
	{
		TimeSpan ts;
		do
		{
			TextSubtitle.text = "New Deals in: " + Helper.FormatTime((float)(endTime - DateTime.Now).TotalSeconds);
			yield return new WaitForSeconds(1f);
			ts = endTime - DateTime.Now;
		}
		while (ts.TotalSeconds > 0);

		PanelManager.ins.ShowPanel("[Panel] IAPShop");
	}
}
