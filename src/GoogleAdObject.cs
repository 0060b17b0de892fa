/*
 * Wraps Google Mobile Ads. Init starts the SDK with the Android app ID and preloads one
 * interstitial and the shared rewarded video. A single adFinishedDelegate field holds the caller
 * of the current show. Ad events call it once and then clear it, so a later event for the same
 * show does nothing. After each close, a new ad is loaded.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class GoogleAdObject : MonoBehaviour 
{
    private InterstitialAd interstitial;
    private AdObject.AdFinishedDelegate adFinishedDelegate;
	private RewardBasedVideoAd rewardBasedVideo;

	public string IOSAppID;
    public string AndroidAppID;

    public string IOSInterstitialADUnitID;
    public string AndroidInterstitialADUnitID;

    public string IOSRewardVideoADUnitID;
    public string AndroidRewardVideoADUnitID;

	/// <summary>
	/// Adds the npa=1 extra, which asks for non-personalised ads, whenever Profile has no GDPR
	/// consent. Consent is read each time a request is built.
	/// </summary>
	private AdRequest GetAdRequest()
    {
        AdRequest.Builder builder = new AdRequest.Builder();

        if (!Profile.Get.GDPRConsent)
        {
            builder.AddExtra("npa", "1");
        }

        return builder.Build();
    }

    /// <summary>
    /// Returns the Android IDs on every platform. The iOS fields are not read in this class.
    /// </summary>
    private string InterstitialADUnitID
    {
        get
        {
            return AndroidInterstitialADUnitID;
        }
    }

    private string RewardVideoADUnitID
    {
        get
        {
            return AndroidRewardVideoADUnitID;
        }
    }

    private string AppID
    {
        get
        {
            return AndroidAppID;
        }
    }

    /// <summary>
    /// Must run before ShowInterstitial, PlayRewardVideo or the Personalized methods, all of which
    /// dereference the ad objects created here.
    /// </summary>
    public void Init()
    {
        MobileAds.Initialize(AppID);

        RequestInterstitial(InterstitialADUnitID);
        RequestRewardVideo(RewardVideoADUnitID);
    }

    private void RequestRewardVideo(string adUnitID)
    {
		// The rewarded ad is a shared SDK instance, so handlers are attached to that single
		// object.
		rewardBasedVideo = RewardBasedVideoAd.Instance;

		AdRequest request = GetAdRequest();

		// Load the rewarded video ad with the request.
		this.rewardBasedVideo.LoadAd(request, adUnitID);

        // Called when the ad is rewarded.
        this.rewardBasedVideo.OnAdRewarded += (object sender, Reward args) =>
        {
            // Whichever of the rewarded or closed events runs first consumes the delegate. The
            // other then finds it null.
            if (adFinishedDelegate != null)
            {
                adFinishedDelegate(true);
                adFinishedDelegate = null;
            }
        };
    
		// Called when the ad is closed.
		this.rewardBasedVideo.OnAdClosed += (object sender, EventArgs args) =>
		{
			if (adFinishedDelegate != null)
			{
				adFinishedDelegate(false);
				adFinishedDelegate = null;
			}
			// Reloads after every close, rewarded or not, so a later availability check can turn
			// true again.
			this.rewardBasedVideo.LoadAd(GetAdRequest(), adUnitID);
		};
	}

    private void RequestInterstitial(string adUnitID)
    {
        // Each close builds a fresh InterstitialAd with its own close handler. The reference to
        // the shown one is replaced.
        this.interstitial = new InterstitialAd(adUnitID);

		// Called when the ad is closed.
		this.interstitial.OnAdClosed += (object sender, EventArgs args) =>
		{
			if (adFinishedDelegate != null)
			{
				// A closed interstitial is reported as true, not false.
				adFinishedDelegate(true);
				adFinishedDelegate = null;
			}
			RequestInterstitial(adUnitID);
		};


        AdRequest request = GetAdRequest();

        this.interstitial.LoadAd(request);
    }

	/// <summary>
	/// Logs every query as a warning, then returns whether a rewarded ad is loaded. Before Init
	/// this is false.
	/// </summary>
	public bool IsRewardVideoAvailable()
	{
		if (rewardBasedVideo != null)
		{
            Debug.LogWarningFormat("GoogleAdObject IsRewardVideoAvailable {0}", rewardBasedVideo.IsLoaded());
			return rewardBasedVideo.IsLoaded();
		}

        Debug.LogWarningFormat("GoogleAdObject IsRewardVideoAvailable {0}", false);
        return false;
	}

    public bool IsInterstitialAvailable()
    {
        if (interstitial != null)
        {
            Debug.LogWarningFormat("GoogleAdObject IsInterstitialAvailable {0}", interstitial.IsLoaded());
            return interstitial.IsLoaded();
        }

        Debug.LogWarningFormat("GoogleAdObject IsInterstitialAvailable {0}", false);
        return false;
    }

    /// <summary>
    /// Stores the delegate for the close handler to consume. A second call before the close event
    /// overwrites the first delegate.
    /// </summary>
    public void ShowInterstitial(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        this.adFinishedDelegate = adFinishedDelegate;
        interstitial.Show();
    }

    public void PlayRewardVideo(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        this.adFinishedDelegate = adFinishedDelegate;
        rewardBasedVideo.Show();
    }

    /// <summary>
    /// Reloads both ads with a request built from the current Profile consent, so the consent must
    /// already be updated for the new request to differ.
    /// </summary>
    public void PersonalizedAdsEnabled()
    {
        interstitial.LoadAd(GetAdRequest());
        rewardBasedVideo.LoadAd(GetAdRequest(), RewardVideoADUnitID);
    }

    /// <summary>
    /// The body is identical to PersonalizedAdsEnabled; the npa extra comes only from Profile
    /// consent.
    /// </summary>
    public void PersonalizedAdsDisabled()
    {
        interstitial.LoadAd(GetAdRequest());
        rewardBasedVideo.LoadAd(GetAdRequest(), RewardVideoADUnitID);
    }
}
