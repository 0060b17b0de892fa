/*
 * Unity Ads wrapper that uses placement "video" for interstitials and "rewardedVideo" for rewarded
 * ads. Init also sets GDPR consent metadata, but only for GDPR subjects. PlayVideo reports
 * rewarded as true only when the result is Finished.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdObject : MonoBehaviour 
{
	/// <summary>
	/// Consent metadata is set right after initialising, taking its value from Profile.
	/// </summary>
	public void Init()
	{
		Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

        if(GDPR.IsSubject())
        {
            if(Profile.Get.GDPRConsent)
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
		return Advertisement.IsReady("rewardedVideo");
	}

    public bool IsInterstitialAvailable()
    {
        return Advertisement.IsReady("video");
    }

    public void ShowInterstitial(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        PlayVideo("video", adFinishedDelegate);
    }

    public void PlayRewardVideo(AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        PlayVideo("rewardedVideo", adFinishedDelegate);
    }

    void PlayVideo(string id, AdObject.AdFinishedDelegate adFinishedDelegate)
    {
        ShowOptions options = new ShowOptions();
        // Skipped and Failed both become false. The delegate runs only when the SDK delivers a
        // result.
        options.resultCallback = (ShowResult obj) =>
        {
            bool rewarded = obj == ShowResult.Finished;

			adFinishedDelegate(rewarded);
        };
        Advertisement.Show(id, options);
    }

    public void PersonalizedAdsEnabled()
    {
        // Sets consent to "true" in the "gdpr" metadata.
        MetaData gdprMetaData = new MetaData("gdpr");
        gdprMetaData.Set("consent", "true");

        Advertisement.SetMetaData(gdprMetaData);
    }

    public void PersonalizedAdsDisabled()
    {
        // Sets consent to "false" in the same metadata, replacing any earlier value.
        MetaData gdprMetaData = new MetaData("gdpr");
        gdprMetaData.Set("consent", "false");

        Advertisement.SetMetaData(gdprMetaData);
    }
}
