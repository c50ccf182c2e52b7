// Stand-in for the game's server: scrapping and upgrading equipment.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        static void RegisterEquipmentEvents()
        {
            Events["SellItem"] = r =>
            {
                int refID = IntArg(r, "itemRefID") ?? -1;
                List<object> resources = Sell(new List<int> { refID });
                Progress("SellItem");
                return Obj("resources", resources);
            };
            Events["SellItemsBulk"] = r =>
            {
                GSData refIDs = ObjArg(r, "refIDs");
                List<int> ids = refIDs != null ? refIDs.GetIntList("ids") : null;
                if (ids == null || ids.Count == 0)
                    throw new GameServerException("no_items");
                List<object> resources = Sell(ids);
                Progress("SellItem", ids.Count);
                return Obj("resources", resources);
            };
            Events["UpgradeItem"] = UpgradeItem;
        }

        /// <summary>
        /// Removes the items (all or none: each must be owned and not worn) and pays out the data's
        /// scrapResources for each item's tier: craftingMat1..3 amounts, answered in that order.
        /// </summary>
        static List<object> Sell(List<int> refIDs)
        {
            var entries = new List<GSData>();
            foreach (int refID in refIDs)
            {
                GSData owned = FindOwned(refID);
                if (owned == null || entries.Exists(e => e.GetInt("refID") == refID))
                    throw new GameServerException("item_not_found");
                if (owned.GetBoolean("isEquipped") ?? false)
                    throw new GameServerException("item_equipped");
                entries.Add(owned);
            }

            var total = new long[3];
            foreach (GSData entry in entries)
            {
                List<int> values = ScrapValues(entry.GetInt("tier") ?? 0);
                for (int i = 0; i < total.Length && i < values.Count; i++)
                    total[i] += values[i];
                Inventory.Remove(entry.BaseData);
            }
            var resources = new List<object>();
            for (int i = 0; i < total.Length; i++)
            {
                AddCurrency("craftingMat" + (i + 1), total[i]);
                resources.Add(total[i]);
            }
            return resources;
        }

        static List<int> ScrapValues(int tier)
        {
            var perTier = (IList<object>)State.BaseData["scrapResources"];
            tier = System.Math.Max(0, System.Math.Min(tier, perTier.Count - 1));
            return new GSData(Obj("v", perTier[tier])).GetIntList("v");
        }

        /// <summary>
        /// Level + 1 for the metadata's upgradeCosts of the item's tier (tier 0 pays "tier1"); refused
        /// at maxLevel or when a currency is short. Answers the cost taken as upgradeCost.
        /// </summary>
        static Dictionary<string, object> UpgradeItem(GSData request)
        {
            GSData owned = FindOwned(IntArg(request, "refID") ?? -1);
            if (owned == null)
                throw new GameServerException("item_not_found");
            GSData metadata = State.GetGSData("metadata");
            int level = owned.GetInt("level") ?? 1;
            if (level >= (metadata.GetInt("maxLevel") ?? 1))
                throw new GameServerException("max_level");

            List<GSData> cost = metadata.GetGSData("upgradeCosts").GetGSDataList("tier" + ((owned.GetInt("tier") ?? 0) + 1)) ?? new List<GSData>();
            foreach (GSData c in cost)
            {
                if (Currency(c.GetString("type")) < (c.GetInt("amount") ?? 0))
                    throw new GameServerException("not_enough_resources");
            }
            foreach (GSData c in cost)
                AddCurrency(c.GetString("type"), -(c.GetInt("amount") ?? 0));

            Set(owned, "level", (long)(level + 1));
            Progress("UpgradeItem");
            var taken = new List<object>();
            cost.ForEach(c => taken.Add(Copy(c)));
            return Obj("upgradeCost", taken);
        }
    }
}
