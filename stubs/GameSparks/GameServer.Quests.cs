// Stand-in for the game's server: quests, their progress, start times and rewards.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// Now in unix milliseconds, the unit of the quests' startTime and restartAfter (as the client's
        /// Helper.FromUnixTime reads it).
        /// </summary>
        static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }

        static void RegisterQuestEvents()
        {
            Events["CheckQuests"] = r => CheckQuests();
        }

        /// <summary>
        /// Counts an action towards every started quest whose "event" names it ("UpgradeItem",
        /// "BuyItem", "SellItem", and whatever else a handler reports, e.g. a match's "WinMatch").
        /// </summary>
        internal static void Progress(string questEvent, int amount = 1)
        {
            foreach (GSData quest in State.GetGSDataList("quests"))
            {
                if (quest.GetString("event") != questEvent || (quest.GetLong("startTime") ?? 0) > Now)
                    continue;
                float maxCount = quest.GetFloat("maxCount") ?? 1f;
                Set(quest, "count", (long)Math.Min(maxCount, (quest.GetFloat("count") ?? 0f) + amount));
            }
        }

        /// <summary>
        /// A finished quest (count at maxCount) grants its rewards once, into questRewards, and starts
        /// again from 0 restartAfter milliseconds later.
        /// </summary>
        static Dictionary<string, object> CheckQuests()
        {
            var questRewards = new List<object>();
            var quests = new List<object>();
            foreach (GSData quest in State.GetGSDataList("quests"))
            {
                bool started = (quest.GetLong("startTime") ?? 0) <= Now;
                if (started && (quest.GetFloat("count") ?? 0f) >= (quest.GetFloat("maxCount") ?? 1f))
                {
                    questRewards.AddRange(Grant(quest.GetGSDataList("reward")));
                    Set(quest, "count", 0L);
                    Set(quest, "startTime", Now + (quest.GetLong("restartAfter") ?? 0));
                }
                quests.Add(Copy(quest));
            }
            return Obj("quests", quests, "questRewards", questRewards);
        }
    }
}
