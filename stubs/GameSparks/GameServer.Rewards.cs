// Stand-in for the game's server: currencies, experience, rank points and the granting of rewards.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// The playerStats key of a currency type as the client names it ("gems", "craftingMat1"..3).
        /// </summary>
        static string CurrencyKey(string type)
        {
            switch ((type ?? "").ToLowerInvariant())
            {
                case "gems": return "currency1";
                case "craftingmat1": return "craftingMat1";
                case "craftingmat2": return "craftingMat2";
                case "craftingmat3": return "craftingMat3";
            }
            throw new GameServerException("unknown_currency");
        }

        internal static int Currency(string type)
        {
            return Stats.GetInt(CurrencyKey(type)) ?? 0;
        }

        internal static void AddCurrency(string type, long amount)
        {
            Set(Stats, CurrencyKey(type), (long)Currency(type) + amount);
        }

        /// <summary>
        /// Grants each reward and answers what was granted in the client's reward format:
        /// {type: "gems"|"exp"|"rp", amount} or {type: "item", amount: 1, meta: {id, tier, level, refID}}.
        /// A reward is {type, amount} for gems, exp and rp; {type: "item", id} or {type: "item", itemType,
        /// itemID (set id, pets with a 4-character prefix), tier, level} (a random fitting catalogue item
        /// where not all are given); {type: "chest", itemID: a daily chest's chestID} for that chest's rewards.
        /// </summary>
        internal static List<object> Grant(IEnumerable<GSData> rewards)
        {
            var granted = new List<object>();
            foreach (GSData reward in rewards)
            {
                int amount = reward.GetInt("amount") ?? 1;
                string type = (reward.GetString("type") ?? "").ToLowerInvariant();
                switch (type)
                {
                    case "gems":
                        AddCurrency("gems", amount);
                        granted.Add(Obj("type", type, "amount", (long)amount));
                        break;
                    case "exp":
                        AddExp(amount);
                        granted.Add(Obj("type", type, "amount", (long)amount));
                        break;
                    case "rp":
                        AddRP(amount);
                        granted.Add(Obj("type", type, "amount", (long)amount));
                        break;
                    case "item":
                        for (int i = 0; i < amount; i++)
                        {
                            GSData item = PickItem(reward);
                            Dictionary<string, object> entry = GiveItem(item.GetString("id"), reward.GetInt("tier") ?? 0, reward.GetInt("level") ?? 1);
                            granted.Add(Obj("type", "item", "amount", 1L, "meta", Obj(
                                "id", entry["id"], "tier", entry["tier"], "level", entry["level"], "refID", entry["refID"])));
                        }
                        break;
                    case "chest":
                        GSData chest = FindShopEntry("daily", reward.GetString("itemID"));
                        if (chest == null)
                            throw new GameServerException("unknown_chest");
                        for (int i = 0; i < amount; i++)
                            granted.AddRange(Grant(chest.GetGSDataList("rewards")));
                        break;
                    default:
                        throw new GameServerException("unknown_reward");
                }
            }
            return granted;
        }

        /// <summary>
        /// The catalogue item a reward names, or a random one of those that fit it.
        /// </summary>
        static GSData PickItem(GSData reward)
        {
            string type = reward.GetString("itemType");
            string setID = reward.GetString("itemID");
            if (setID != null && type == "pet" && setID.Length >= 4)
                setID = setID.Substring(4);
            List<GSData> fitting = State.GetGSDataList("equipment").FindAll(e =>
                (reward.GetString("id") == null || e.GetString("id") == reward.GetString("id"))
                && (type == null || e.GetString("type") == type)
                && (string.IsNullOrEmpty(setID) || e.GetString("setID") == setID));
            if (fitting.Count == 0)
                throw new GameServerException("unknown_item");
            return fitting[Random.Next(fitting.Count)];
        }

        /// <summary>
        /// A new inventory entry, not worn, with the next free refID.
        /// </summary>
        internal static Dictionary<string, object> GiveItem(string id, int tier, int level)
        {
            long refID = 0;
            foreach (object o in Inventory)
                refID = Math.Max(refID, new GSData((IDictionary<string, object>)o).GetLong("refID") ?? 0);
            var entry = Obj("id", id, "tier", (long)tier, "level", (long)level, "isEquipped", false, "refID", refID + 1);
            Inventory.Add(entry);
            return entry;
        }

        /// <summary>
        /// Experience needed for a level, as the client counts it:
        /// maxEXPPerLevel + maxEXPPerLevel * (level - 1) * maxEXPPerLevelMod.
        /// </summary>
        static int ExpForLevel(int level)
        {
            GSData metadata = State.GetGSData("metadata");
            float perLevel = metadata.GetFloat("maxEXPPerLevel") ?? 1f;
            float mod = metadata.GetFloat("maxEXPPerLevelMod") ?? 1f;
            return (int)Math.Round(perLevel + perLevel * (level - 1) * mod);
        }

        internal static void AddExp(int amount)
        {
            int maxLevel = State.GetGSData("metadata").GetInt("maxLevel") ?? 1;
            int level = Stats.GetInt("level") ?? 1;
            int curExp = (Stats.GetInt("curExp") ?? 0) + amount;
            while (level < maxLevel && curExp >= ExpForLevel(level))
            {
                curExp -= ExpForLevel(level);
                level++;
            }
            Set(Stats, "level", (long)level);
            Set(Stats, "curExp", (long)curExp);
            Set(Stats, "maxExp", (long)ExpForLevel(level));
            Set(Stats, "totalExp", (long)(Stats.GetInt("totalExp") ?? 0) + amount);
        }

        /// <summary>
        /// Rank points never go below 0; rank = totalRP / rpPerRank + 1 up to maxRank, maxRP = rank * rpPerRank.
        /// </summary>
        internal static void AddRP(int amount)
        {
            GSData metadata = State.GetGSData("metadata");
            int perRank = metadata.GetInt("rpPerRank") ?? 1;
            int totalRP = Math.Max(0, (Stats.GetInt("totalRP") ?? 0) + amount);
            int rank = Math.Min(metadata.GetInt("maxRank") ?? 1, totalRP / perRank + 1);
            Set(Stats, "totalRP", (long)totalRP);
            Set(Stats, "rank", (long)rank);
            Set(Stats, "maxRP", (long)(rank * perRank));
        }
    }
}
