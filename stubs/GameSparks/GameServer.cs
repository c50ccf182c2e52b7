// Stand-in for the game's server behind the GameSparks SDK: one account held in memory, loaded from
// account.json, answering the client's requests and pushing messages to it. Events are handlers in
// tables keyed by event name; each feature registers its own in its GameServer.*.cs file.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Api.Messages;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// The account: the data file as loaded, changed in place by the events for the rest of the run.
        /// </summary>
        public static GSData State { get; private set; }

        /// <summary>
        /// Every random pick of the server (dice, chest items); a test may replace it with a seeded one.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// LogEventRequest handlers by event key: they get the request (attributes at its top level) and
        /// return the answer's scriptData, or throw GameServerException to answer with an error.
        /// </summary>
        internal static readonly Dictionary<string, Func<GSData, Dictionary<string, object>>> Events = new Dictionary<string, Func<GSData, Dictionary<string, object>>>();

        /// <summary>
        /// LogChallengeEventRequest handlers by event key, as Events; the request also holds
        /// "challengeInstanceId".
        /// </summary>
        internal static readonly Dictionary<string, Func<GSData, Dictionary<string, object>>> ChallengeEvents = new Dictionary<string, Func<GSData, Dictionary<string, object>>>();

        static GameServer()
        {
            Reset();
        }

        /// <summary>
        /// Reloads the data file, drops every change and ends the client's session.
        /// </summary>
        public static void Reset()
        {
            using (Stream stream = typeof(GameServer).Assembly.GetManifestResourceStream("GameSparks.account.json"))
            using (var reader = new StreamReader(stream))
            {
                State = new GSData(Json.Parse(reader.ReadToEnd()));
            }
            GS.Reset();

            Events.Clear();
            ChallengeEvents.Clear();
            RegisterAccountEvents();
            RegisterEquipmentEvents();
            RegisterShopEvents();
            RegisterQuestEvents();
            RegisterItemGameEvents();
            RegisterMatchEvents();
        }

        /// <summary>
        /// Implemented by the match's own file: adds its handlers and clears its state.
        /// </summary>
        static partial void RegisterMatchEvents();

        /// <summary>
        /// Sends a message to the client: data carries "@class" (".ChallengeStartedMessage",
        /// ".ChallengeTurnTakenMessage", ".ChallengeWonMessage", ".ChallengeLostMessage",
        /// ".MatchNotFoundMessage"); it reaches that type's Listener on a later frame, after delay seconds.
        /// </summary>
        internal static void Push(Dictionary<string, object> message, float delay = 0f)
        {
            string json = Json.Write(message);
            UnityEngine.Player.Schedule(() =>
            {
                if (GS.Authenticated)
                    GSMessage.Receive(new GSData(Json.Parse(json)));
            }, delay);
        }

        /// <summary>
        /// Answers one request, JSON text in and out, as over the network.
        /// </summary>
        internal static string Handle(string requestJson)
        {
            var request = new GSData(Json.Parse(requestJson));
            string requestClass = request.GetString("@class");
            string where = requestClass;
            try
            {
                switch (requestClass)
                {
                    case ".DeviceAuthenticationRequest":
                        return Json.Write(Authenticate("device"));
                    case ".FacebookConnectRequest":
                        return Json.Write(Authenticate("facebook"));
                    case ".GooglePlayConnectRequest":
                        return Json.Write(Authenticate("googlePlay"));
                }

                if (!GS.Authenticated)
                {
                    where = "authentication";
                    throw new GameServerException("NOTAUTHORIZED");
                }

                switch (requestClass)
                {
                    case ".ChangeUserDetailsRequest":
                        return Json.Write(ChangeUserDetails(request));
                    case ".LogEventRequest":
                    case ".LogChallengeEventRequest":
                        where = request.GetString("eventKey") ?? "eventKey";
                        var table = requestClass == ".LogEventRequest" ? Events : ChallengeEvents;
                        Func<GSData, Dictionary<string, object>> handler;
                        if (!table.TryGetValue(where, out handler))
                            throw new GameServerException("unknown_event");
                        Dictionary<string, object> scriptData = handler(request);
                        return Json.Write(Obj("@class", requestClass.Replace("Request", "Response"),
                            "scriptData", scriptData ?? Obj()));
                    case ".LeaderboardDataRequest":
                    case ".AroundMeLeaderboardRequest":
                        where = "leaderboardShortCode";
                        return Json.Write(Leaderboard(request, requestClass == ".AroundMeLeaderboardRequest"));
                }
                throw new GameServerException("unknown_request");
            }
            catch (GameServerException e)
            {
                return Json.Write(Obj("@class", (requestClass ?? "").Replace("Request", "Response"),
                    "error", Obj(where ?? "request", e.Message)));
            }
        }

        /// <summary>
        /// A new JSON object from key, value pairs.
        /// </summary>
        internal static Dictionary<string, object> Obj(params object[] keysAndValues)
        {
            var obj = new Dictionary<string, object>();
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                obj[(string)keysAndValues[i]] = keysAndValues[i + 1];
            return obj;
        }

        /// <summary>
        /// A deep copy of state data, to hand out in an answer.
        /// </summary>
        internal static object Copy(object value)
        {
            var wrapped = Json.Copy(Obj("v", value is GSData g ? g.BaseData : value));
            return wrapped["v"];
        }

        internal static GSData Stats
        {
            get { return State.GetGSData("playerStats"); }
        }

        internal static string PlayerId
        {
            get { return State.GetString("userId"); }
        }

        /// <summary>
        /// The owned equipment entries {id, tier, level, isEquipped, refID}, live.
        /// </summary>
        internal static IList<object> Inventory
        {
            get { return (IList<object>)State.GetGSData("inventory").BaseData["equipment"]; }
        }

        internal static GSData FindOwned(int refID)
        {
            foreach (object o in Inventory)
            {
                var entry = new GSData((IDictionary<string, object>)o);
                if (entry.GetInt("refID") == refID)
                    return entry;
            }
            return null;
        }

        internal static void Set(GSData data, string key, object value)
        {
            data.BaseData[key] = value;
        }

        /// <summary>
        /// An attribute as an int: a JSON number, or a number written as text.
        /// </summary>
        internal static int? IntArg(GSData request, string key)
        {
            int parsed;
            if (request.GetInt(key) is int i)
                return i;
            return int.TryParse(request.GetString(key), out parsed) ? (int?)parsed : null;
        }

        internal static bool BoolArg(GSData request, string key)
        {
            return request.GetBoolean(key) ?? request.GetString(key) == "true";
        }

        /// <summary>
        /// An attribute as an object: a JSON object, or one written as text.
        /// </summary>
        internal static GSData ObjArg(GSData request, string key)
        {
            GSData data = request.GetGSData(key);
            string json = request.GetString(key);
            if (data == null && !string.IsNullOrEmpty(json))
                data = new GSData(Json.Parse(json));
            return data;
        }
    }

    /// <summary>
    /// Thrown by an event handler to answer with an error (the message is the error code).
    /// </summary>
    internal class GameServerException : Exception
    {
        public GameServerException(string code) : base(code)
        {
        }
    }
}
