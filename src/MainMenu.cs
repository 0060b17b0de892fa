/*
 * Runs the main menu screen. Show hides the today's-best panel, asks the game for today's best
 * score, and fills in the personal best from the profile; the panel reappears through
 * ShowTodayBest only if that load reports success with a nonzero score. The button handlers play a
 * click sound and then hand off to the game, the cloud leaderboard or the ads popup. Restoring a
 * purchase shows a loading indicator, and both the success and failure callbacks hide it again.
 */
using UnityEngine;

public class MainMenu : ScreenBase
{
    public LeftOnlyGame leftOnlyGame;
    public Fla.TextInstance bestScore;
    public Fla.SymbolInstance todaysBestScore;
    public DisableAdsPopup disableAdsPopup;

    // Use this for initialization
    void Start()
    {
        disableAdsPopup.gameObject.SetActive(false);
    }

    public void ShowGDPR()
    {
        disableAdsPopup.ShowGDPR();
    }

    public void ShowTodayBest(string name, int score)
    {
        // A zero score leaves the panel hidden, as Show left it.
        if (score == 0)
            return;
        todaysBestScore.transform.parent.gameObject.SetActive(true);
        todaysBestScore.Play();
        todaysBestScore.SetText("text_todays", string.Format("{0}: {1}", name, score));
        todaysBestScore.Update();
    }

    public override void Show()
    {
        todaysBestScore.transform.parent.gameObject.SetActive(false);
        // The panel is hidden first, so a failed or zero-score load leaves nothing from an earlier
        // showing on screen.
        leftOnlyGame.LoadTodayBestScore(delegate (bool succes, string name, int score)
        {
            if(succes)
            {
                ShowTodayBest(name, score);
            }
        });
        base.Show();
        bestScore.Text = string.Format("{0}", Profile.Get.PersonalBestScore);
        disableAdsPopup.gameObject.SetActive(false);
    }

    public void OnStartGame()
    {
        SoundPlayer.soundPlayer.PlaySound("menu_click1");
        LeftOnlyGame.Get.StartGame();
    }

    public void OnLeaderboard()
    {
        SoundPlayer.soundPlayer.PlaySound("menu_click1");

        // When not signed in, the tap only starts sign-in with no callback, so the player must tap
        // again to see the overlay.
        if(CloudOnce.Cloud.IsSignedIn)
        {
            CloudOnce.Cloud.Leaderboards.ShowOverlay(string.Empty);
        }
        else
        {
            CloudOnce.Cloud.SignIn(true, null);
        }
    }

    public void OnDisableAds()
    {
        Tracking.OpenRemoveAds();

        SoundPlayer.soundPlayer.PlaySound("menu_click1");

        disableAdsPopup.ShowDisableAds();
    }

    public void OnRestorePurchase()
    {
        leftOnlyGame.ShowLoading();
        // The restored pack is not checked, so restoring any pack turns ads off; the failure path
        // also hides the loading indicator so it cannot stay up.
        InappObject.Get.RestorePurchase((InappObject.Packs pack) =>
        {
            Profile.Get.AdsDisabled = true;
            leftOnlyGame.HideLoading();
            LeftOnlyGame.Get.ShowPurchaseSuccess();
        }, () =>
        {
            leftOnlyGame.HideLoading();
            LeftOnlyGame.Get.ShowPurchaseFailed();
        });
    }

    public void OnGDPR()
    {
        disableAdsPopup.ShowGDPR();
    }
}
