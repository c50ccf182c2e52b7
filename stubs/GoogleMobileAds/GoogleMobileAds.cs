// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): a rewarded video that "loads" on a
// later frame and, when shown, opens, rewards and closes on the following frames. Nothing is fetched
// or displayed.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        internal static string AppId;

        public static void Initialize(string appId) { AppId = appId; }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    /// <summary>For tests: the ads stand-in as at app start.</summary>
    public static class AdsStandIn
    {
        /// <summary>Drops the SDK's state (initialization, the loaded ad, loads under way, every event handler).</summary>
        public static void Reset()
        {
            MobileAds.AppId = null;
            RewardBasedVideoAd.instance = null;
        }
    }

    public class RewardBasedVideoAd
    {
        internal static RewardBasedVideoAd instance;
        bool loaded;

        public static RewardBasedVideoAd Instance { get { return instance ?? (instance = new RewardBasedVideoAd()); } }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        RewardBasedVideoAd() { }

        /// <summary>The ad arrives on a later frame; a load while one is ready changes nothing.</summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            Player.Schedule(() =>
            {
                if (instance != this) return;
                if (MobileAds.AppId == null)
                {
                    if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, new AdFailedToLoadEventArgs { Message = "Mobile Ads SDK not initialized" });
                    return;
                }
                if (loaded) return;
                loaded = true;
                if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded() { return loaded; }

        /// <summary>Uses up the loaded ad: opening, then rewarded, then closed, each on a later frame.</summary>
        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Player.Schedule(() =>
            {
                if (instance != this) return;
                if (OnAdOpening != null) OnAdOpening(this, EventArgs.Empty);
                Player.Schedule(() =>
                {
                    if (OnAdRewarded != null) OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
                    Player.Schedule(() => { if (OnAdClosed != null) OnAdClosed(this, EventArgs.Empty); });
                });
            });
        }
    }
}
