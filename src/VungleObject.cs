/*
 * Connects the Vungle plugin to one reward-video placement. Init may run more than once: the
 * plugin is initialized every time, the finished handler is attached only on the first call, and
 * the stored consent is sent again whenever GDPR applies. PlayRewardVideo parks the caller's
 * delegate, and the handler clears it before calling it.
 */
using UnityEngine;

/// <summary>
/// Holds the one pending delegate of the reward video; the finished event reports it once.
/// </summary>
public class VungleObject : MonoBehaviour 
{
    private AdObject.AdFinishedDelegate adFinishedDelegate;
    private bool initialized = false;

    public string AppID;
    public string RewardVideoPlacementID;

    public void Init()
    {
        Vungle.init(AppID);

        if (!initialized)
        {
            // Called when the ad is closed; only a completed view counts as rewarded.
            Vungle.onAdFinishedEvent += (string placementID, AdFinishedEventArgs args) =>
            {
                if (placementID == RewardVideoPlacementID && adFinishedDelegate != null)
                {
                    AdObject.AdFinishedDelegate finished = adFinishedDelegate;
                    adFinishedDelegate = null;

                    finished(args.IsCompletedView);
                }
            };

            initialized = true;
        }

        if (GDPR.IsSubject())
        {
            if (Profile.Get.GDPRConsent)
            {
                PersonalizedAdsEnabled();
            }
            else
            {
                PersonalizedAdsDisabled();
            }
        }
    }

    public bool IsRewardVideoAvailable()
    {
        return Vungle.isAdvertAvailable(RewardVideoPlacementID);
    }

    public void PlayRewardVideo(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        // Calling again before the video finishes replaces the pending delegate, so only the
        // latest caller gets the result.
        this.adFinishedDelegate = adFinishedDelegate;
        Vungle.playAd(RewardVideoPlacementID);
    }

    public void PersonalizedAdsEnabled()
    {
        Vungle.updateConsentStatus(Vungle.Consent.Accepted);
    }

    public void PersonalizedAdsDisabled()
    {
        Vungle.updateConsentStatus(Vungle.Consent.Denied);
    }
}
