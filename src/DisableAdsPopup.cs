/*
 * Shows one popup with two pages, picked by the page symbol's first frame: the ad-removal offer,
 * which displays the pack's store price, and the consent question. Buying hides the popup and
 * shows the loading screen until the purchase reports back. Success marks ads disabled in the
 * profile, and either outcome hides loading and opens the matching result popup. Each consent
 * answer is stored in the profile and passed on to AdObject before the popup hides.
 */
using UnityEngine;

public class DisableAdsPopup : ScreenBase
{
    public Fla.SymbolInstance popupSymbol;
    public Fla.TextInstance priceText;

    protected override string GetAnimName()
    {
        return "start";
    }

    /// <summary>
    /// Frame 0 of the popup is the ad removal offer and frame 1 the consent question.
    /// </summary>
    public void ShowDisableAds()
    {
        popupSymbol.FirstFrame = 0f;
        priceText.Text = InappObject.Get.GetPrice(InappObject.Packs.remove_ads);
        Show();
    }

    public void ShowGDPR()
    {
        popupSymbol.FirstFrame = 1f;
        Show();
    }

    public void OnBuy()
    {
        Hide();
        LeftOnlyGame.Get.ShowLoading();
        InappObject.Get.BuyPack("remove_ads", (InappObject.Packs pack) =>
        {
            Profile.Get.AdsDisabled = true;
            LeftOnlyGame.Get.HideLoading();
            LeftOnlyGame.Get.ShowPurchaseSuccess();
        }, () =>
        {
            LeftOnlyGame.Get.HideLoading();
            LeftOnlyGame.Get.ShowPurchaseFailed();
        });
    }

    public void OnClose()
    {
        Hide();
    }

    public void OnConsentYes()
    {
        Profile.Get.GDPRConsent = true;
        AdObject.Get.PersonalizedAdsEnabled();
        Hide();
    }

    public void OnConsentNo()
    {
        Profile.Get.GDPRConsent = false;
        AdObject.Get.PersonalizedAdsDisabled();
        Hide();
    }
}
