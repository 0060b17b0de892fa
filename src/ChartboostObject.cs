using UnityEngine;
using ChartboostSDK;

/// <summary>
/// Holds the one pending delegate shared by the interstitial and the reward video; the SDK events
/// report it once.
/// </summary>
public class ChartboostObject : MonoBehaviour 
{
    private AdObject.AdFinishedDelegate adFinishedDelegate;
    private bool initialized = false;

    public string AppID;
    public string AppSignature;

    public void Init()
    {
        Chartboost.CreateWithAppId(AppID, AppSignature);

        if (initialized)
        {
            return;
        }

        // A completed video is rewarded; a dismiss without completion reports false.
        Chartboost.didCompleteRewardedVideo += (CBLocation location, int reward) =>
        {
            AdFinished(true);
        };

        Chartboost.didDismissRewardedVideo += (CBLocation location) =>
        {
            AdFinished(false);
        };

        // An interstitial close counts as rewarded true, as in GoogleAdObject.
        Chartboost.didDismissInterstitial += (CBLocation location) =>
        {
            AdFinished(true);
        };

        initialized = true;
    }

    void AdFinished(bool rewarded)
    {
        if (adFinishedDelegate != null)
        {
            AdObject.AdFinishedDelegate finished = adFinishedDelegate;
            adFinishedDelegate = null;

            finished(rewarded);
        }
    }

    public bool IsRewardVideoAvailable()
    {
        return Chartboost.hasRewardedVideo(CBLocation.Default);
    }

    public bool IsInterstitialAvailable()
    {
        return Chartboost.hasInterstitial(CBLocation.Default);
    }

    public void ShowInterstitial(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        this.adFinishedDelegate = adFinishedDelegate;
        Chartboost.showInterstitial(CBLocation.Default);
    }

    public void PlayRewardVideo(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        this.adFinishedDelegate = adFinishedDelegate;
        Chartboost.showRewardedVideo(CBLocation.Default);
    }

    public void PersonalizedAdsEnabled()
    {
        Chartboost.setPIDataUseConsent(CBPIDataUseConsent.YesBehavioral);
    }

    public void PersonalizedAdsDisabled()
    {
        Chartboost.setPIDataUseConsent(CBPIDataUseConsent.NoBehavioral);
    }
}
