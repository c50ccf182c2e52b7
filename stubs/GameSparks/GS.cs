// Stand-in for the GameSparks client SDK: GS, the session of this client with the server.
using System;

namespace GameSparks.Core
{
    public static class GS
    {
        /// <summary>
        /// Raised with the user id once an authentication request has succeeded.
        /// </summary>
        public static Action<string> GameSparksAuthenticated;

        public static bool Authenticated { get; private set; }

        /// <summary>
        /// Ends the session; requests other than authentication are refused until the next one.
        /// </summary>
        public static void Reset()
        {
            Authenticated = false;
        }

        internal static void StartSession(string userId)
        {
            Authenticated = true;
            if (GameSparksAuthenticated != null)
                GameSparksAuthenticated(userId);
        }
    }
}
