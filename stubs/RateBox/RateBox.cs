// Stand-in for PaperPlaneTools' RateBox plug-in: the "rate this app" prompt, put up as a log line
// that the host prints.
using UnityEngine;

namespace PaperPlaneTools
{
    public class RateBox
    {
        static RateBox instance;

        public static RateBox Instance { get { return instance ?? (instance = new RateBox()); } }

        public void Show()
        {
            Debug.Log("Rate prompt: Enjoying the game? Please take a moment to rate it in the store. [Rate] [Later] [Never]");
        }
    }
}
