// Stand-in for the GameSparks client SDK: the response types the server's answers are read through.
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data)
        {
        }

        public string UserId
        {
            get { return BaseData.GetString("userId"); }
        }

        public string DisplayName
        {
            get { return BaseData.GetString("displayName"); }
        }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        public ChangeUserDetailsResponse(GSData data) : base(data)
        {
        }
    }

    public class LogEventResponse : GSTypedResponse
    {
        public LogEventResponse(GSData data) : base(data)
        {
        }
    }

    public class LogChallengeEventResponse : GSTypedResponse
    {
        public LogChallengeEventResponse(GSData data) : base(data)
        {
        }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public LeaderboardDataResponse(GSData data) : base(data)
        {
        }

        public GSEnumerable<_LeaderboardData> Data
        {
            get { return new GSEnumerable<_LeaderboardData>(Entries(BaseData).ConvertAll(d => new _LeaderboardData(d))); }
        }

        public class _LeaderboardData : GSTypedResponse
        {
            public _LeaderboardData(GSData data) : base(data)
            {
            }

            public long? Rank
            {
                get { return BaseData.GetLong("rank"); }
            }

            public string UserId
            {
                get { return BaseData.GetString("userId"); }
            }

            public string UserName
            {
                get { return BaseData.GetString("userName"); }
            }
        }

        internal static List<GSData> Entries(GSData data)
        {
            return data.GetGSDataList("data") ?? new List<GSData>();
        }
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public AroundMeLeaderboardResponse(GSData data) : base(data)
        {
        }

        public GSEnumerable<_LeaderboardData> Data
        {
            get { return new GSEnumerable<_LeaderboardData>(LeaderboardDataResponse.Entries(BaseData).ConvertAll(d => new _LeaderboardData(d))); }
        }

        public class _LeaderboardData : LeaderboardDataResponse._LeaderboardData
        {
            public _LeaderboardData(GSData data) : base(data)
            {
            }
        }
    }
}
