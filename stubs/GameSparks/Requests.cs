// Stand-in for the GameSparks client SDK: the request types the client sends.
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    /// <summary>
    /// Signs in with this device's account.
    /// </summary>
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base(".DeviceAuthenticationRequest", d => new AuthenticationResponse(d))
        {
        }
    }

    /// <summary>
    /// Signs in through Facebook; no social SDK here, the server stand-in answers the sign-in itself.
    /// </summary>
    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base(".FacebookConnectRequest", d => new AuthenticationResponse(d))
        {
        }
    }

    /// <summary>
    /// Signs in through Google Play; no social SDK here, the server stand-in answers the sign-in itself.
    /// </summary>
    public class GooglePlayConnectRequest : GSTypedRequest<GooglePlayConnectRequest, AuthenticationResponse>
    {
        public GooglePlayConnectRequest() : base(".GooglePlayConnectRequest", d => new AuthenticationResponse(d))
        {
        }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        public ChangeUserDetailsRequest() : base(".ChangeUserDetailsRequest", d => new ChangeUserDetailsResponse(d))
        {
        }

        public ChangeUserDetailsRequest SetDisplayName(string displayName)
        {
            request.AddString("displayName", displayName);
            return this;
        }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base(".LogEventRequest", d => new LogEventResponse(d))
        {
        }

        public LogEventRequest SetEventKey(string eventKey)
        {
            request.AddString("eventKey", eventKey);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, string value)
        {
            request.AddString(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, long value)
        {
            request.AddNumber(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, double value)
        {
            request.AddNumber(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, bool value)
        {
            request.AddBoolean(key, value);
            return this;
        }

        public LogEventRequest SetEventAttribute(string key, GSData value)
        {
            request.AddObject(key, value);
            return this;
        }
    }

    public class LogChallengeEventRequest : GSTypedRequest<LogChallengeEventRequest, LogChallengeEventResponse>
    {
        public LogChallengeEventRequest() : base(".LogChallengeEventRequest", d => new LogChallengeEventResponse(d))
        {
        }

        public LogChallengeEventRequest SetEventKey(string eventKey)
        {
            request.AddString("eventKey", eventKey);
            return this;
        }

        public LogChallengeEventRequest SetChallengeInstanceId(string challengeInstanceId)
        {
            request.AddString("challengeInstanceId", challengeInstanceId);
            return this;
        }

        public LogChallengeEventRequest SetEventAttribute(string key, string value)
        {
            request.AddString(key, value);
            return this;
        }

        public LogChallengeEventRequest SetEventAttribute(string key, long value)
        {
            request.AddNumber(key, value);
            return this;
        }

        public LogChallengeEventRequest SetEventAttribute(string key, double value)
        {
            request.AddNumber(key, value);
            return this;
        }

        public LogChallengeEventRequest SetEventAttribute(string key, bool value)
        {
            request.AddBoolean(key, value);
            return this;
        }

        public LogChallengeEventRequest SetEventAttribute(string key, GSData value)
        {
            request.AddObject(key, value);
            return this;
        }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest() : base(".LeaderboardDataRequest", d => new LeaderboardDataResponse(d))
        {
        }

        public LeaderboardDataRequest SetEntryCount(long entryCount)
        {
            request.AddNumber("entryCount", entryCount);
            return this;
        }

        public LeaderboardDataRequest SetLeaderboardShortCode(string leaderboardShortCode)
        {
            request.AddString("leaderboardShortCode", leaderboardShortCode);
            return this;
        }

        public LeaderboardDataRequest SetOffset(long offset)
        {
            request.AddNumber("offset", offset);
            return this;
        }
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest() : base(".AroundMeLeaderboardRequest", d => new AroundMeLeaderboardResponse(d))
        {
        }

        public AroundMeLeaderboardRequest SetEntryCount(long entryCount)
        {
            request.AddNumber("entryCount", entryCount);
            return this;
        }

        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string leaderboardShortCode)
        {
            request.AddString("leaderboardShortCode", leaderboardShortCode);
            return this;
        }
    }
}
