// Stand-in for the game's server: sign-in, profile, catalogue, inventory, look, tutorial and the
// plain acknowledgements.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api
{
    public static partial class GameServer
    {
        /// <summary>
        /// Every sign-in reaches the one account; each source answers with its own display name.
        /// </summary>
        static Dictionary<string, object> Authenticate(string source)
        {
            string displayName = State.GetGSData("displayNames").GetString(source);
            return Obj("@class", ".AuthenticationResponse",
                "userId", PlayerId,
                "displayName", displayName);
        }

        static Dictionary<string, object> ChangeUserDetails(GSData request)
        {
            string displayName = request.GetString("displayName");
            if (displayName != null)
                Set(State, "displayName", displayName);
            return Obj("@class", ".ChangeUserDetailsResponse");
        }

        static void RegisterAccountEvents()
        {
            Events["CheckVersion"] = CheckVersion;
            Events["GetPlayerInfo"] = r => Obj(
                "playerStats", Copy(Stats),
                "eyeID", State.GetInt("eyeID"),
                "skinID", State.GetInt("skinID"),
                "itemStats", Copy(State.GetGSData("itemStats")),
                "metadata", Copy(State.GetGSData("metadata")));
            Events["GetAllCards"] = r => Obj(
                "cards", Copy(State.BaseData["cards"]),
                "equipment", Copy(State.BaseData["equipment"]));
            Events["GetInventory"] = r => Obj("inventory", Copy(State.GetGSData("inventory")));
            Events["SaveInventory"] = SaveInventory;
            Events["SaveSkinAndEyes"] = r =>
            {
                Set(State, "eyeID", (long)(IntArg(r, "eyeID") ?? State.GetInt("eyeID").Value));
                Set(State, "skinID", (long)(IntArg(r, "skinID") ?? State.GetInt("skinID").Value));
                return null;
            };
            Events["ProceedTutorial"] = r => null;
            Events["FinishTutorial"] = r =>
            {
                Set(Stats, "isTutorial", false);
                return null;
            };
            Events["ResetTutorial"] = r =>
            {
                Set(Stats, "isTutorial", true);
                return null;
            };
            Events["CheckGameCenterName"] = r => null;
            Events["SendEmote"] = r => null;
        }

        /// <summary>
        /// An optional "version" attribute older than the data's minVersion is refused.
        /// </summary>
        static Dictionary<string, object> CheckVersion(GSData request)
        {
            string version = request.GetString("version");
            Version client, minimum;
            if (version != null && Version.TryParse(version, out client) && Version.TryParse(State.GetString("minVersion"), out minimum) && client < minimum)
                throw new GameServerException("outdated_version");
            return Obj("minVersion", State.GetString("minVersion"));
        }

        /// <summary>
        /// Takes the worn state from the sent inventory ("deck": its Equipment entries by refID);
        /// ownership, tiers and levels stay the server's.
        /// </summary>
        static Dictionary<string, object> SaveInventory(GSData request)
        {
            GSData deck = ObjArg(request, "deck");
            if (deck == null)
                throw new GameServerException("missing_deck");
            List<GSData> sent = deck.GetGSDataList("Equipment") ?? deck.GetGSDataList("equipment") ?? new List<GSData>();
            foreach (GSData entry in sent)
            {
                GSData owned = FindOwned(entry.GetInt("refID") ?? -1);
                if (owned != null && entry.GetBoolean("isEquipped").HasValue)
                    Set(owned, "isEquipped", entry.GetBoolean("isEquipped").Value);
            }
            return null;
        }
    }
}
