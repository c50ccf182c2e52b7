// Stand-in for the GameSparks client SDK: messages the server pushes, each handed to its type's Listener.
using System;
using GameSparks.Core;

namespace GameSparks.Api.Messages
{
    public abstract class GSMessage : GSTypedResponse
    {
        protected GSMessage(GSData data) : base(data)
        {
        }

        internal abstract void Deliver();

        /// <summary>
        /// Builds the message named by the data's "@class" and hands it to that type's Listener.
        /// </summary>
        internal static void Receive(GSData data)
        {
            GSMessage message = null;
            switch (data.GetString("@class"))
            {
                case ".ChallengeStartedMessage": message = new ChallengeStartedMessage(data); break;
                case ".ChallengeTurnTakenMessage": message = new ChallengeTurnTakenMessage(data); break;
                case ".ChallengeWonMessage": message = new ChallengeWonMessage(data); break;
                case ".ChallengeLostMessage": message = new ChallengeLostMessage(data); break;
                case ".MatchNotFoundMessage": message = new MatchNotFoundMessage(data); break;
            }
            if (message == null)
                throw new ArgumentException("Unknown message class " + data.GetString("@class"));
            message.Deliver();
        }
    }

    public class ChallengeStartedMessage : GSMessage
    {
        public static Action<ChallengeStartedMessage> Listener;

        public ChallengeStartedMessage(GSData data) : base(data)
        {
        }

        internal override void Deliver()
        {
            if (Listener != null)
                Listener(this);
        }
    }

    public class ChallengeTurnTakenMessage : GSMessage
    {
        public static Action<ChallengeTurnTakenMessage> Listener;

        public ChallengeTurnTakenMessage(GSData data) : base(data)
        {
        }

        internal override void Deliver()
        {
            if (Listener != null)
                Listener(this);
        }
    }

    public class ChallengeWonMessage : GSMessage
    {
        public static Action<ChallengeWonMessage> Listener;

        public ChallengeWonMessage(GSData data) : base(data)
        {
        }

        internal override void Deliver()
        {
            if (Listener != null)
                Listener(this);
        }
    }

    public class ChallengeLostMessage : GSMessage
    {
        public static Action<ChallengeLostMessage> Listener;

        public ChallengeLostMessage(GSData data) : base(data)
        {
        }

        internal override void Deliver()
        {
            if (Listener != null)
                Listener(this);
        }
    }

    public class MatchNotFoundMessage : GSMessage
    {
        public static Action<MatchNotFoundMessage> Listener;

        public MatchNotFoundMessage(GSData data) : base(data)
        {
        }

        internal override void Deliver()
        {
            if (Listener != null)
                Listener(this);
        }
    }
}
