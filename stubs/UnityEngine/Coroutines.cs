// Stand-in for the Unity engine: coroutine handles and yield instructions (WaitForSeconds,
// WaitForSecondsRealtime, CustomYieldInstruction) and WWW, a real HTTP GET through HttpClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal bool done, stopped;
        internal int resumeFrame;
        internal double waitUntil;
        internal Coroutine waitingFor;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits while keepWaiting is true; checked once a frame with the coroutines.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Real time is the player's game time here.</summary>
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;
        public WaitForSecondsRealtime(float time) { until = Engine.time + time - Engine.Epsilon; }
        public override bool keepWaiting => Engine.time < until;
    }

    /// <summary>Starts a GET at construction; keepWaiting until it has finished. On success error is null and
    /// text the body; otherwise error is the failure ("404 Not Found", or the network error's message).
    /// HttpClient follows the http_proxy/https_proxy environment variables.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        internal static int running;
        readonly Task<string[]> request;

        public WWW(string url)
        {
            request = Get(url);
        }

        static async Task<string[]> Get(string url)
        {
            Interlocked.Increment(ref running);
            try
            {
                using (var response = await client.GetAsync(url).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    int code = (int)response.StatusCode;
                    return new[] { body, code >= 200 && code < 300 ? null : code + " " + response.ReasonPhrase };
                }
            }
            catch (Exception e)
            {
                return new[] { "", e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message };
            }
            finally { Interlocked.Decrement(ref running); }
        }

        public override bool keepWaiting => !request.IsCompleted;
        public string text => request.IsCompleted ? request.Result[0] : "";
        public string error => request.IsCompleted ? request.Result[1] : null;
    }
}
