/*
 * Fills a fixed set of pre-placed chest items from the entries in order, without spawning or
 * resizing; entries beyond Chests.Length are skipped.
 */
using GameSparks.Core;

public class UIShopModuleDaily : ShopModuleBase
{
	public UIShopItem[] Chests;

	private int index;

	public override void SetData(GSData data)
	{
		index = 0;
		foreach (GSData o in data.GetGSDataList("entries"))
		{
			if (index < 0 || index >= Chests.Length)
			{
				continue;
			}

			UIShopItem c = Chests[index];

			c.ItemType = ShopType;
			c.SetData(o, index);
			shopItems.Add(c);
			index++;
		}
	}
}
