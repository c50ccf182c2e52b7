// Stand-in for the GameSparks client SDK: the typed request base. A request goes to the in-process
// game-server stand-in as JSON text and its answer comes back, as JSON text, on a later frame.
using System;
using GameSparks.Api;

namespace GameSparks.Core
{
    public abstract class GSTypedRequest<RequestType, ResponseType> where ResponseType : GSTypedResponse
    {
        const float Latency = 0.1f;

        protected readonly GSRequestData request = new GSRequestData();
        private readonly Func<GSData, ResponseType> makeResponse;

        protected GSTypedRequest(string requestClass, Func<GSData, ResponseType> makeResponse)
        {
            request.AddString("@class", requestClass);
            this.makeResponse = makeResponse;
        }

        /// <summary>
        /// The answer comes back after Latency seconds of game time, as over a network.
        /// </summary>
        public void Send(Action<ResponseType> callback)
        {
            string json = request.JSON;
            UnityEngine.Player.Schedule(() =>
            {
                string answer = GameServer.Handle(json);
                ResponseType response = makeResponse(new GSData(Json.Parse(answer)));

                var authentication = response as GameSparks.Api.Responses.AuthenticationResponse;
                if (authentication != null && !authentication.HasErrors)
                    GS.StartSession(authentication.UserId);

                if (callback != null)
                    callback(response);
            }, Latency);
        }
    }
}
