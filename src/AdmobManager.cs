using System;
using UnityEngine;
using GoogleMobileAds.Api;
using System.Resources;

public class AdmobManager : Singleton<AdmobManager>
{

    public bool IsDebug;
    RewardBasedVideoAd rewardBasedVideo;
    string appId;

    /// <summary>
    /// This is false before Initialize and while no ad is loaded.
    /// </summary>
    public bool IsAdAvailable
    {
        get {
            return rewardBasedVideo != null && rewardBasedVideo.IsLoaded();
        }
    }

    public Action<bool> OnLoaded;
    public Action<Reward> OnReward;
    public Action OnAdClosed;
    public Action OnAdOpened;

    bool isInitialized = false;

    /// <summary>
    /// Only the first call does anything. Handlers are attached before the first load so its result
    /// is reported.
    /// </summary>
    public void Initialize(bool accepted)
    {
        if (!isInitialized)
        {
            if (IsDebug) appId = "ca-app-pub-3940256099942544/5224354917";
            else appId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

            MobileAds.Initialize(appId);
            rewardBasedVideo = RewardBasedVideoAd.Instance;
            rewardBasedVideo.OnAdLoaded += RewardBasedVideo_OnAdLoaded;
            rewardBasedVideo.OnAdFailedToLoad += RewardBasedVideo_OnAdFailedToLoad;
            rewardBasedVideo.OnAdRewarded += RewardBasedVideo_OnAdRewarded;
            rewardBasedVideo.OnAdClosed += RewardBasedVideo_OnAdClosed;
            rewardBasedVideo.OnAdOpening += RewardBasedVideo_OnAdOpening;
            PreloadAd();

            isInitialized = true;
        }
    }

    /// <summary>
    /// Loads only when no ad is ready, so repeated calls do not stack requests. Initialize must
    /// have run first.
    /// </summary>
    public void PreloadAd() {
        if (!IsAdAvailable)
        {
            AdRequest request = new AdRequest.Builder().Build();
            rewardBasedVideo.LoadAd(request, appId);
        }
    }

    private void RewardBasedVideo_OnAdOpening(object sender, EventArgs e)
    {
        if (OnAdOpened != null) OnAdOpened();
    }

    private void RewardBasedVideo_OnAdClosed(object sender, EventArgs e)
    {
        // Subscribers hear about the close before the next ad is requested.
        if (OnAdClosed != null) OnAdClosed();
        PreloadAd(); //Load an ad after the current one is closed.
    }

    private void RewardBasedVideo_OnAdRewarded(object sender, Reward e)
    {
        MonoBehaviour.print("Original OnReward is being called!");
        if (OnReward != null) OnReward(e);
    }

    /// <summary>
    /// A failure only reports false. Another load starts only when PreloadAd is called again.
    /// </summary>
    private void RewardBasedVideo_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        if (OnLoaded != null) OnLoaded(false);
    }

    private void RewardBasedVideo_OnAdLoaded(object sender, EventArgs e)
    {
        if (OnLoaded != null) OnLoaded(true);
    }

    /// <summary>
    /// Returns false without showing anything when no ad is loaded, also before Initialize.
    /// </summary>
    public bool DisplayAd()
    {
        if (IsAdAvailable)
        {
            rewardBasedVideo.Show();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes every subscriber, including ones added by other callers.
    /// </summary>
    public void CleanUpEvents()
    {
        OnLoaded = null;
        OnAdClosed = null;
        OnAdOpened = null;
        OnReward = null;
    }
}
