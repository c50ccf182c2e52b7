// Stand-in for the game's server: the shops, chests bought with gems, gems for ads and gem packs.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// Receipts already credited in this run; a receipt pays once.
        /// </summary>
        static readonly HashSet<string> redeemedReceipts = new HashSet<string>();

        static void RegisterShopEvents()
        {
            redeemedReceipts.Clear();
            Events["GetShops"] = r => Obj("shops", Copy(State.BaseData["shops"]));
            Events["BuyItem"] = BuyItem;
            Events["RewardAd"] = r =>
            {
                int reward = FindShop("gems").GetInt("adReward") ?? 0;
                AddCurrency("gems", reward);
                return Obj("reward", (long)reward);
            };
            Events["PurchaseProduct"] = PurchaseProduct;
        }

        static GSData FindShop(string type)
        {
            return State.GetGSDataList("shops").Find(s => s.GetString("type") == type);
        }

        /// <summary>
        /// An entry of a shop by its chestID (or productId for gem packs).
        /// </summary>
        internal static GSData FindShopEntry(string shopType, string id)
        {
            GSData shop = FindShop(shopType);
            if (shop == null || id == null)
                return null;
            return shop.GetGSDataList("entries").Find(e => e.GetString("chestID") == id || e.GetString("productId") == id);
        }

        /// <summary>
        /// shopType, id (chestID), amount: cost * amount gems taken and the chest's rewards granted,
        /// answered as rewards; a refusal is answered as scriptData.error.
        /// </summary>
        static Dictionary<string, object> BuyItem(GSData request)
        {
            GSData entry = FindShopEntry(request.GetString("shopType"), request.GetString("id"));
            int amount = IntArg(request, "amount") ?? 1;
            if (entry == null || amount < 1 || entry.GetGSDataList("rewards") == null)
                return Obj("error", "unknown_item");
            int cost = (entry.GetInt("cost") ?? 0) * amount;
            if (Currency("gems") < cost)
                return Obj("error", "not_enough_gems");

            AddCurrency("gems", -cost);
            var rewards = new List<object>();
            for (int i = 0; i < amount; i++)
                rewards.AddRange(Grant(entry.GetGSDataList("rewards")));
            Progress("BuyItem", amount);
            return Obj("rewards", rewards);
        }

        /// <summary>
        /// productId, receipt: the gem pack's gems, only for a receipt the billing stand-in issued and
        /// not yet credited. Answers the gems added as reward.
        /// </summary>
        static Dictionary<string, object> PurchaseProduct(GSData request)
        {
            GSData pack = FindShopEntry("gems", request.GetString("productId"));
            if (pack == null)
                throw new GameServerException("unknown_product");
            string receipt = request.GetString("receipt");
            if (receipt == null || !UnityEngine.Purchasing.StoreStandIn.IssuedReceipts.Contains(receipt) || redeemedReceipts.Contains(receipt))
                throw new GameServerException("invalid_receipt");

            redeemedReceipts.Add(receipt);
            int gems = pack.GetInt("amount") ?? 0;
            AddCurrency("gems", gems);
            return Obj("reward", (long)gems);
        }
    }
}
