// Stand-in for the game's server: the "TotalRP_LB" leaderboard of the data's players and this account.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// Top entries from offset (entryCount of them), or around the player (entryCount on each side),
        /// each {rank, userId, userName, totalRP}, highest totalRP first.
        /// </summary>
        static Dictionary<string, object> Leaderboard(GSData request, bool aroundMe)
        {
            string shortCode = request.GetString("leaderboardShortCode");
            if (shortCode != "TotalRP_LB")
                throw new GameServerException("unknown_leaderboard");

            var ranking = new List<GSData>();
            foreach (GSData entry in State.GetGSDataList("leaderboard"))
                ranking.Add(new GSData(Obj("userId", entry.GetString("userId"), "userName", entry.GetString("userName"), "totalRP", (long)(entry.GetInt("totalRP") ?? 0))));
            ranking.Add(new GSData(Obj("userId", PlayerId, "userName", State.GetString("displayName"), "totalRP", (long)(Stats.GetInt("totalRP") ?? 0))));
            // A stable sort, so equal totals keep the data's order.
            List<GSData> sorted = new List<GSData>(System.Linq.Enumerable.OrderByDescending(ranking, e => e.GetInt("totalRP") ?? 0));

            int count = IntArg(request, "entryCount") ?? 50;
            int from, to;
            if (aroundMe)
            {
                int me = sorted.FindIndex(e => e.GetString("userId") == PlayerId);
                from = System.Math.Max(0, me - count);
                to = System.Math.Min(sorted.Count, me + count + 1);
            }
            else
            {
                from = System.Math.Max(0, IntArg(request, "offset") ?? 0);
                to = System.Math.Min(sorted.Count, from + count);
            }

            var data = new List<object>();
            for (int i = from; i < to; i++)
            {
                sorted[i].BaseData["rank"] = (long)(i + 1);
                data.Add(sorted[i].BaseData);
            }
            return Obj("@class", aroundMe ? ".AroundMeLeaderboardResponse" : ".LeaderboardDataResponse",
                "leaderboardShortCode", shortCode,
                "data", data);
        }
    }
}
