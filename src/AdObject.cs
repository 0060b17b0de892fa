/*
 * Picks one of four ad network components on the same GameObject (Vungle, Unity Ads, Chartboost,
 * Google) to show an interstitial or a rewarded video. InitLibraries must run before
 * ShowInterstitial does anything. The order in which networks are tried depends on whether
 * Profile.Get.Group is even or odd. Chartboost is never used for GDPR subjects. Each successful
 * show path pauses music through AdStarted before calling the network. The public wrappers resume
 * music through AdFinished before passing the result on to the caller's delegate.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class AdObject : MonoBehaviour
{
    /// <summary>
    /// Callback passed down to each network component. Each network decides what rewarded means,
    /// and the fallback paths here pass false when no network had an ad.
    /// </summary>
    public delegate void AdFinishedDelegate(bool rewarded);

    private bool isInitialized = false;
    /// <summary>
    /// Cached scene instance that backs Get.
    /// </summary>
    private static AdObject instance;

    public bool IsInitialized
    {
        get
        {
            return isInitialized;
        }
    }

    /// <summary>
    /// Looks the instance up lazily. If no AdObject is found, this returns null and searches again
    /// on the next access.
    /// </summary>
    public static AdObject Get
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AdObject>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Every component must be on this GameObject, because a missing one makes GetComponent return
    /// null and the Init call throw. isInitialized is set only after all Init calls return.
    /// </summary>
    public void InitLibraries()
    {
        GetComponent<VungleObject>().Init();
        GetComponent<UnityAdObject>().Init();

        if (!GDPR.IsSubject())
        {
            GetComponent<ChartboostObject>().Init();
        }

        GetComponent<GoogleAdObject>().Init();

        isInitialized = true;
    }
    
    /// <summary>
    /// Ors the networks together, so once one reports true the later availability checks are
    /// skipped.
    /// </summary>
    public bool IsRewardVideoAvailable()
    {
        bool available = false;

        available = available || GetComponent<VungleObject>().IsRewardVideoAvailable();
        available = available || GetComponent<UnityAdObject>().IsRewardVideoAvailable();

        if (!GDPR.IsSubject())
        {
            available = available || GetComponent<ChartboostObject>().IsRewardVideoAvailable();
        }

        available = available || GetComponent<GoogleAdObject>().IsRewardVideoAvailable();

        return available;
    }

    /// <summary>
    /// Uses the Android ordering on every platform, which matches the path taken by
    /// ShowInterstitial.
    /// </summary>
    public bool IsInterstitialAvailable()
    {
        return IsInterstitialAvailable_Android();
    }

    /// <summary>
    /// Queries the same networks as the Android variant in a different order. The result is the
    /// same; only which checks actually run can differ.
    /// </summary>
    public bool IsInterstitialAvailable_iOS()
    {
        bool available = false;

        available = available || GetComponent<UnityAdObject>().IsInterstitialAvailable();
        available = available || GetComponent<GoogleAdObject>().IsInterstitialAvailable();
        
        if (!GDPR.IsSubject())
        {
            available = available || GetComponent<ChartboostObject>().IsInterstitialAvailable();
        }
    
        return available;
    }

    public bool IsInterstitialAvailable_Android()
    {
        bool available = false;

        available = available || GetComponent<GoogleAdObject>().IsInterstitialAvailable();
        available = available || GetComponent<UnityAdObject>().IsInterstitialAvailable();

        if (!GDPR.IsSubject())
        {
            available = available || GetComponent<ChartboostObject>().IsInterstitialAvailable();
        }

        return available;
    }

    /// <summary>
    /// Runs only just before a network's Show call, never on the fallback that reports false.
    /// </summary>
    void AdStarted()
    {
        SoundPlayer.soundPlayer.PauseMusic();
    }

    /// <summary>
    /// Music is resumed before the caller's delegate runs, so the delegate sees the music already
    /// playing again.
    /// </summary>
    void AdFinished(bool rewarded, AdFinishedDelegate adFinishedDelegate)
    {
        SoundPlayer.soundPlayer.ResumeMusic();

        adFinishedDelegate(rewarded);
    }

    /// <summary>
    /// Returns without ever calling the delegate if InitLibraries has not run. The lambda wraps the
    /// caller's delegate so music resumes whichever network ends up showing the ad.
    /// </summary>
    public void ShowInterstitial(AdFinishedDelegate adFinishedDelegate)
    {
        if (isInitialized)
        {
            ShowInterstitial_Android((bool rewarded) =>
            {
                AdFinished(rewarded, adFinishedDelegate);
            });
        }
    }

    /// <summary>
    /// For an even Group the order is Google first, then Unity alone for GDPR subjects, otherwise
    /// Chartboost and then Unity. For an odd Group the order is Unity, Google, then Chartboost for
    /// non-subjects. Example: Group 3 with Unity not ready and Google ready shows Google.
    /// </summary>
    public void ShowInterstitial_Android(AdFinishedDelegate adFinishedDelegate)
    {
        // In C#, a negative odd Group gives -1 here rather than 1, and it still takes the odd
        // branch.
        if (Profile.Get.Group % 2 == 0)
        {
            if (GetComponent<GoogleAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GDPR.IsSubject())
            {
                if (GetComponent<UnityAdObject>().IsInterstitialAvailable())
                {
                    AdStarted();

                    GetComponent<UnityAdObject>().ShowInterstitial(adFinishedDelegate);
                }
                else
                {
                    // No network is ready, so the result false is reported at once without pausing
                    // the music.
                    adFinishedDelegate(false);
                }
            }
            else if (GetComponent<ChartboostObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GetComponent<UnityAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
        else
        {
            if (GetComponent<UnityAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GetComponent<GoogleAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (!GDPR.IsSubject() && GetComponent<ChartboostObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().ShowInterstitial(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
    }

    /// <summary>
    /// Same idea with Chartboost tried first for an even Group. Nothing in this class calls this
    /// method.
    /// </summary>
    public void ShowInterstitial_iOS(AdFinishedDelegate adFinishedDelegate)
    {
        if(Profile.Get.Group % 2 == 0)
        {
            if (!GDPR.IsSubject() && GetComponent<ChartboostObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GetComponent<UnityAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GetComponent<GoogleAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
        else
        {
            if(GetComponent<UnityAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (!GDPR.IsSubject() && GetComponent<ChartboostObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().ShowInterstitial(adFinishedDelegate);
            }
            else if (GetComponent<GoogleAdObject>().IsInterstitialAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().ShowInterstitial(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
    }

    /// <summary>
    /// For an even Group the order is Vungle, Unity, Chartboost (non-subjects only), Google. For an
    /// odd Group Unity and Vungle swap places. If none is ready, the delegate gets false at once.
    /// </summary>
    void PlayRewarded(AdFinishedDelegate adFinishedDelegate)
    {
        if (Profile.Get.Group % 2 == 0)
        {
            if (GetComponent<VungleObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<VungleObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (GetComponent<UnityAdObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (!GDPR.IsSubject() && GetComponent<ChartboostObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (GetComponent<GoogleAdObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
        else
        {
            if (GetComponent<UnityAdObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<UnityAdObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (GetComponent<VungleObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<VungleObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (!GDPR.IsSubject() && GetComponent<ChartboostObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<ChartboostObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else if (GetComponent<GoogleAdObject>().IsRewardVideoAvailable())
            {
                AdStarted();

                GetComponent<GoogleAdObject>().PlayRewardVideo(adFinishedDelegate);
            }
            else
            {
                adFinishedDelegate(false);
            }
        }
    }

    /// <summary>
    /// Unlike ShowInterstitial, this does not check isInitialized. The wrapper resumes music before
    /// the caller is told the result.
    /// </summary>
    public void PlayRewardVideo(AdFinishedDelegate adFinishedDelegate)
    {
        PlayRewarded((bool rewarded) =>
        {
            AdFinished(rewarded, adFinishedDelegate);
        });
    }

    /// <summary>
    /// Vungle and Google always receive the setting. Unity receives it only for GDPR subjects, and
    /// Chartboost only for everyone else.
    /// </summary>
    public void PersonalizedAdsEnabled()
    {
        GetComponent<VungleObject>().PersonalizedAdsEnabled();

        if (GDPR.IsSubject())
        {
            GetComponent<UnityAdObject>().PersonalizedAdsEnabled();
        }
        else
        {
            GetComponent<ChartboostObject>().PersonalizedAdsEnabled();
        }

        GetComponent<GoogleAdObject>().PersonalizedAdsEnabled();
    }

    /// <summary>
    /// Same routing as PersonalizedAdsEnabled, sending the disabled setting instead.
    /// </summary>
    public void PersonalizedAdsDisabled()
    {
        GetComponent<VungleObject>().PersonalizedAdsDisabled();

        if (GDPR.IsSubject())
        {
            GetComponent<UnityAdObject>().PersonalizedAdsDisabled();
        }
        else
        {
            GetComponent<ChartboostObject>().PersonalizedAdsDisabled();
        }

        GetComponent<GoogleAdObject>().PersonalizedAdsDisabled();
    }

	/// <summary>
	/// True when ads are not disabled and LastAdTime plus two minutes is strictly earlier than the
	/// current UTC time. Example: LastAdTime 10:00 and now 10:03 gives true, while at exactly 10:02
	/// CompareTo returns 0 and gives false. This getter does not update LastAdTime.
	/// </summary>
	public bool ShouldShowAd
	{
		get
		{
			bool shouldShow = false;

			if(!Profile.Get.AdsDisabled && Profile.Get.LastAdTime.AddMinutes(2).CompareTo(DateTime.UtcNow) < 0)
			{	
				shouldShow = true;
			}

			return shouldShow;
		}
	}
}
