// Stand-in for the game's server: the item mini-game (two dice against a tier's thresholds).
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// The running item game: altar tier (1..6), the item type of each altar, whether the last roll
        /// won, whether a roll was made at this tier, and the prize waiting to be accepted.
        /// </summary>
        class ItemGame
        {
            public int Tier = 1;
            public List<object> ItemTypes = new List<object>();
            public bool LastWon;
            public bool Rolled;
            public Dictionary<string, object> Prize;
        }

        static ItemGame itemGame;

        static void RegisterItemGameEvents()
        {
            itemGame = null;
            Events["ItemGameInit"] = r => ItemGameInit();
            Events["ItemGameRoll"] = ItemGameRoll;
            Events["ItemGameAccept"] = r =>
            {
                if (itemGame == null || itemGame.Prize == null)
                    throw new GameServerException("no_prize");
                var prize = new GSData(itemGame.Prize);
                GiveItem(prize.GetString("id"), prize.GetInt("tier") ?? 0, prize.GetInt("level") ?? 1);
                itemGame = null;
                return null;
            };
        }

        static GSData ItemGameData
        {
            get { return State.GetGSData("itemGame"); }
        }

        static GSData Thresholds(int tier)
        {
            return ItemGameData.GetGSDataList("tiers")[tier - 1];
        }

        /// <summary>
        /// A new game at tier 1, each altar's item type picked at random from the data's itemTypes.
        /// </summary>
        static Dictionary<string, object> ItemGameInit()
        {
            itemGame = new ItemGame();
            List<string> types = ItemGameData.GetStringList("itemTypes");
            int altars = ItemGameData.GetGSDataList("tiers").Count;
            for (int i = 0; i < altars; i++)
                itemGame.ItemTypes.Add(types[Random.Next(types.Count)]);
            return Obj(
                "currentTier", 1L,
                "currentThresholdMin", (long)(Thresholds(1).GetInt("min") ?? 0),
                "currentThresholdMax", (long)(Thresholds(1).GetInt("max") ?? 0),
                "rolledItemTypes", new List<object>(itemGame.ItemTypes),
                "costPerGame", (long)(ItemGameData.GetInt("costPerGame") ?? 0));
        }

        /// <summary>
        /// After a win the game moves to the next altar. The first roll at an altar is free; a roll
        /// after a loss costs costPerGame gems unless adRoll. Two dice 1..6 win when
        /// min &lt;= sum &lt;= max; a win holds the altar's prize (a random catalogue item of its type, tier
        /// = altar - 1) until it is accepted or the next roll. The tutorial's rolls always win.
        /// </summary>
        static Dictionary<string, object> ItemGameRoll(GSData request)
        {
            if (itemGame == null)
                return Obj("error", "no_game");
            int altars = ItemGameData.GetGSDataList("tiers").Count;
            if (itemGame.LastWon)
            {
                if (itemGame.Tier >= altars)
                    return Obj("error", "game_finished");
                itemGame.Tier++;
                itemGame.Rolled = false;
            }

            int paid = 0;
            if (itemGame.Rolled && !BoolArg(request, "adRoll"))
            {
                paid = ItemGameData.GetInt("costPerGame") ?? 0;
                if (Currency("gems") < paid)
                    return Obj("error", "not_enough_gems");
                AddCurrency("gems", -paid);
            }
            itemGame.Rolled = true;

            int min = Thresholds(itemGame.Tier).GetInt("min") ?? 0;
            int max = Thresholds(itemGame.Tier).GetInt("max") ?? 0;
            bool tutorial = (Stats.GetBoolean("isTutorial") ?? false) && min <= max && min <= 12 && max >= 2;
            int roll1, roll2;
            do
            {
                roll1 = Random.Next(1, 7);
                roll2 = Random.Next(1, 7);
            }
            while (tutorial && (roll1 + roll2 < min || roll1 + roll2 > max));

            itemGame.LastWon = min <= roll1 + roll2 && roll1 + roll2 <= max;
            itemGame.Prize = null;
            var answer = Obj(
                "paidAmount", (long)paid,
                "roll1", (long)roll1,
                "roll2", (long)roll2,
                "currentThresholdMin", (long)min,
                "currentThresholdMax", (long)max,
                "currentTier", (long)itemGame.Tier);
            if (itemGame.LastWon)
            {
                GSData item = PickItem(new GSData(Obj("itemType", itemGame.ItemTypes[itemGame.Tier - 1])));
                itemGame.Prize = Obj("id", item.GetString("id"), "tier", (long)(itemGame.Tier - 1), "level", 1L);
                answer["wonPrize"] = Copy(itemGame.Prize);
            }
            return answer;
        }
    }
}
