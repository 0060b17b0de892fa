/*
 * Drives the game between menu and run. Start aligns layers, initializes ads, shows the menu and
 * asks for consent a frame later. StartGame waits behind the loading screen for the downloaded
 * config, then shows the run and the HUD. GameOver records and submits the score and offers one
 * revive per run by reward video; otherwise EndRun hides the run and returns to the menu, going
 * through an interstitial first when the ad object calls for one. Each frame the first active back
 * button is handed to the input base before its Update runs.
 */
using System;
using System.Collections;
using UnityEngine;
using CloudOnce;

public class LeftOnlyGame : LeftOnlyGameInput
{
    public MainMenu mainMenu;
    public HUD hud;
    public ScreenBase gameOverScreen;
    public LoadingScreen loadingScreen;
    public PurchaseResultPopup purchaseResultPopup;
    public Player player;
    public Background background;
    public GameObject arena;
    public ButtonScript[] backButtons;

    public delegate void LoadTodayBestScoreDelegate(bool success, string name, int score);

    static LeftOnlyGame instance;

    /// <summary>
    /// Found once by type and then cached; a destroyed instance compares equal to null under
    /// Unity's operator, so it is searched for again.
    /// </summary>
    public static LeftOnlyGame Get
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<LeftOnlyGame>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Set when a revive is spent and cleared by StartGame, so GameOver offers at most one revive
    /// per run.
    /// </summary>
    bool revived;

    void Start()
    {
        LayerAlignScript.AlignAll();
        AdObject.Get.InitLibraries();
        mainMenu.Show();
        StartCoroutine(AskGDPR());
    }

    /// <summary>
    /// Waits a frame, so MainMenu.Start, which closes the popup, has run before the question opens it.
    /// </summary>
    IEnumerator AskGDPR()
    {
        yield return null;

        if (GDPR.IsSubject() && !Profile.Get.GDPRAsked)
        {
            mainMenu.ShowGDPR();
        }
    }

    public override void Update()
    {
        // Reset every frame so it is null when no listed button is active; otherwise the first
        // active one in array order wins.
        BackButton = null;
        foreach (var button in backButtons)
        {
            if (button.gameObject.activeInHierarchy)
            {
                BackButton = button;
                break;
            }
        }

        base.Update();
    }

    void ShowRun(bool show)
    {
        arena.SetActive(show);
        player.gameObject.SetActive(show);
        player.exit.gameObject.SetActive(show);
        player.trail.gameObject.SetActive(show);
        player.obstacle.Layer.gameObject.SetActive(show);
        player.particle.Layer.gameObject.SetActive(show);
        player.tutorialLine.gameObject.SetActive(show);
        player.tutorialText.gameObject.SetActive(show);
    }

    /// <summary>
    /// Reports the highest best_score entry dated today; when not signed in, or when no entry is
    /// from today, the callback gets false, null and 0. Example: entries 50 today, 80 yesterday and
    /// 70 today give true with 70.
    /// </summary>
    public void LoadTodayBestScore(LoadTodayBestScoreDelegate callback)
    {
        if (!Cloud.IsSignedIn)
        {
            callback(false, null, 0);
            return;
        }

        Cloud.Leaderboards.LoadScores("best_score", delegate (LeaderboardEntry[] entries)
        {
            LeaderboardEntry best = null;
            foreach (var entry in entries)
            {
                if (entry.date.Date == DateTime.Today && (best == null || entry.value > best.value))
                {
                    best = entry;
                }
            }

            if (best != null)
            {
                callback(true, best.userName, (int)best.value);
            }
            else
            {
                callback(false, null, 0);
            }
        });
    }

    public void StartGame()
    {
        ShowLoading();
        Network.Get.DownloadConfig(delegate (Network.Config config)
        {
            revived = false;
            ShowRun(true);
            // The pause screen's leave ends a run with the player still disabled.
            player.enabled = true;
            background.Init(config.particles);
            // Level 0 starts outside, from the player's scene position.
            player.Init(false, arena, config);
            hud.Show(player);
            HideLoading();
            mainMenu.Hide();
        });
    }

    public void GameOver(int score, int level)
    {
        Profile.Get.GameOver(score);

        if (Cloud.IsSignedIn)
        {
            Cloud.Leaderboards.SubmitScore("best_score", score, null);
        }

        // A second death in the same run, or no video ready, ends the run at once.
        if (!revived && AdObject.Get.IsRewardVideoAvailable())
        {
            gameOverScreen.Show();
        }
        else
        {
            EndRun();
        }
    }

    public void OnRevive()
    {
        // Marked before the video plays, so even an unwatched video uses up the run's revive.
        revived = true;
        gameOverScreen.Hide();
        AdObject.Get.PlayRewardVideo(delegate (bool rewarded)
        {
            if (rewarded)
            {
                player.Revive();
            }
            else
            {
                EndRun();
            }
        });
    }

    public void OnEndRun()
    {
        // Reached from the no-thanks button with the game-over screen open, and from the pause
        // screen's leave with that screen already closed.
        if (gameOverScreen.gameObject.activeSelf)
        {
            gameOverScreen.Hide();
        }

        EndRun();
    }

    void EndRun()
    {
        hud.Hide();
        ShowRun(false);

        if (AdObject.Get.ShouldShowAd && AdObject.Get.IsInterstitialAvailable())
        {
            // The menu comes back only in the interstitial's callback, whatever its result, and
            // the profile counts the ad there.
            AdObject.Get.ShowInterstitial(delegate (bool rewarded)
            {
                Profile.Get.AdShown();
                mainMenu.Show();
            });
        }
        else
        {
            mainMenu.Show();
        }
    }

    public void ShowLoading()
    {
        loadingScreen.Show();
    }

    public void HideLoading()
    {
        loadingScreen.Hide();
    }

    public void ShowPurchaseSuccess()
    {
        purchaseResultPopup.ShowPurchaseSuccess();
    }

    public void ShowPurchaseFailed()
    {
        purchaseResultPopup.ShowPurchaseFailed();
    }
}
