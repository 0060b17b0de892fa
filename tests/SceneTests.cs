/*
 * Drives the real scene that Scene.Build makes from the assets, feeding input as
 * EngineLoop.Command lines such as key and mouse presses, pause and resume. The ConfigServer
 * fixture is started once for the class, and Launch passes its port to the scene through
 * environment variables. Launch resets the loop, rebuilds the scene and takes fresh game and
 * player references. A fresh launch gets a new prefs file, while fresh: false restarts on the same
 * one, so tests can check what survives a restart. The helpers build up from frames to taps,
 * steering, orbiting and dying, and some private state is read or set by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ChartboostSDK;
using CloudOnce;
using Fla;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Each job played through the start program's scene, by taps and keys as a player would.
public class SceneTests : IClassFixture<ConfigServer>
{
    readonly ConfigServer server;
    /// <summary>
    /// Kept between Launch calls so a restart with fresh: false reuses the saved prefs.
    /// </summary>
    string prefs;
    LeftOnlyGame game;
    Player player;

    public SceneTests(ConfigServer server)
    {
        this.server = server;
    }

    // A fresh install, or with fresh false a restart on the same saved prefs; height sets a taller screen.
    void Launch(bool fresh = true, string country = "US", string height = null)
    {
        // Only a fresh install resets AndroidSide and the ad fill, so a restart keeps whatever
        // purchases and fill flags were set.
        if (fresh)
        {
            prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            AndroidSide.Reset();
            Advertisement.SetNoFill(false);
            MobileAds.SetNoFill(false);
            Vungle.SetNoFill(false);
            Chartboost.SetNoFill(false);
        }
        Environment.SetEnvironmentVariable("PREFS_FILE", prefs);
        Environment.SetEnvironmentVariable("COUNTRY_CODE", country);
        // A null height removes the variable, so the default screen size applies.
        Environment.SetEnvironmentVariable("SCREEN_HEIGHT", height);
        Environment.SetEnvironmentVariable("CONFIG_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("CONFIG_PORT", server.Port.ToString());
        EngineLoop.Reset();
        Scene.Build(Scene.AssetsDir());
        // A rebuild makes new objects, so game and player must be fetched again after every
        // Launch.
        game = LeftOnlyGame.Get;
        player = game.player;
        Frames(10);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            EngineLoop.Step();
    }

    // Runs frames until done; a frame passes between tries, and the config server answers in real time.
    static void Until(Func<bool> done)
    {
        for (var clock = Stopwatch.StartNew(); !done(); EngineLoop.Step())
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
    }

    static void Command(string line)
    {
        Assert.True(EngineLoop.Command(line));
    }

    static void Key(string key, bool quits = false)
    {
        Frames(8);
        Command("key down " + key);
        Frames(1);
        // Key up is refused once the program has quit, so quits: true expects the command to fail.
        Assert.Equal(!quits, EngineLoop.Command("key up " + key));
        Frames(2);
    }

    static void Tap(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        // Screen points are rounded to whole pixels and formatted with the invariant culture so
        // the decimal point never becomes a comma.
        string at = string.Format(CultureInfo.InvariantCulture, "{0:F0} {1:F0}", p.x, p.y);
        Command("mouse down " + at);
        Frames(1);
        Command("mouse up " + at);
        Frames(1);
    }

    // Taps the middle of the active button of that symbol, found from its rendered bounds once intros have played.
    static void Tap(string button)
    {
        Frames(8);
        Tap(Button(button).GetComponent<Renderer>().bounds.center);
    }

    static ButtonScript Button(string name)
    {
        return UnityEngine.Object.FindObjectsOfType<ButtonScript>().First(b => b.name == name);
    }

    // The settings panel's rows, told apart by local y.
    void TapSettingsRow(float y)
    {
        // Settings is opened only if it is closed, because tapping the settings button again would
        // close it.
        if (!Active(Handler))
        {
            Tap("sym_btn_settings.xml");
        }
        Frames(10);
        // The row offsets are in the handler's local space: the tests tap -120 and 17 for music
        // and sound, 157 for restore and 297 for consent.
        Tap(Handler.transform.TransformPoint(new Vector3(0f, y, 0f)));
    }

    SettingButtonHandler Handler
    {
        // Passing true includes inactive children, so the handler is found even while the panel is
        // closed.
        get { return game.mainMenu.GetComponentsInChildren<SettingButtonHandler>(true)[0]; }
    }

    static bool Active(Component c)
    {
        return c.gameObject.activeInHierarchy;
    }

    DisableAdsPopup Popup
    {
        get { return game.mainMenu.disableAdsPopup; }
    }

    PauseScreen PauseScreen
    {
        get { return game.hud.pauseScreen; }
    }

    static AudioSource Music
    {
        // Reads SoundPlayer's private musicSource field, which can be null, so MusicPlaying checks
        // for null first.
        get { return (AudioSource)typeof(SoundPlayer).GetField("musicSource", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SoundPlayer.soundPlayer); }
    }

    static bool MusicPlaying()
    {
        return Music != null && Music.isPlaying;
    }

    // The text a field shows when its symbol is drawn as one mesh (SetText changes the symbol's data).
    static string TextOf(SymbolInstance symbol, string name)
    {
        return symbol.symbol.layers.SelectMany(l => l.frames).SelectMany(f => f.objects).First(o => o.instancename == name).text;
    }

    void StartRun()
    {
        Tap("sym_btn_play.xml");
        // The run counts as started only once the player is active, the loading screen is gone,
        // the menu object itself is off and the player's intro animation has ended.
        Until(() => Active(player) && !Active(game.loadingScreen) && !game.mainMenu.gameObject.activeSelf && !player.animating);
    }

    // Steers by the Space key alone: held while the wanted direction lies left of the dot's heading.
    void Steer(Vector3 wanted)
    {
        Vector3 heading = player.transform.rotation * Vector3.up;
        // The 2D cross product of heading and wanted is positive when wanted lies anticlockwise:
        // with heading (0,1) and wanted (-1,0) it is 1, so Space is held; with wanted (1,0) it is
        // -1, so Space is released. The band of 0.02 times the length keeps a nearly straight
        // course from switching every frame.
        Command(heading.x * wanted.y - heading.y * wanted.x > 0.02f * wanted.magnitude ? "key down Space" : "key up Space");
        EngineLoop.Step();
    }

    // Anticlockwise around the arena's middle on a circle of that radius, clear of the portal and the obstacles.
    void Orbit(int frames, float radius = 2f)
    {
        for (int i = 0; i < frames; i++)
        {
            Vector3 p = player.transform.position;
            // The tangent plus a pull back toward the circle: at p=(3,0) and radius 2 the tangent
            // is (0,1) and the pull is -(1,0)*1*1.5, giving (-1.5,1), which turns the dot inward
            // as it goes round.
            Steer(new Vector3(-p.y, p.x, 0f).normalized - p.normalized * (p.magnitude - radius) * 1.5f);
        }
    }

    // Holds the turn until the dot runs into its own trail, then waits for the game-over offer.
    Vector3 DieOnTrail()
    {
        Command("key down Space");
        // A disabled renderer is the sign of death, so the position is read at that moment.
        Until(() => !player.GetComponent<Renderer>().enabled);
        Vector3 at = player.transform.position;
        Command("key up Space");
        Until(() => Active(game.gameOverScreen));
        return at;
    }

    void EndRunToMenu()
    {
        Tap("sym_btn_nothanks.xml");
        // The menu must also have finished animating before the next tap lands.
        Until(() => Active(game.mainMenu) && !Active(game.hud) && !game.mainMenu.Animating);
    }

    [Fact]
    public void PlayStartsARunWhoseScoreGrows()
    {
        Launch();
        StartRun();
        Assert.True(Active(game.hud) && Active(player) && game.arena.activeInHierarchy);
        Orbit(60);
        int score = int.Parse(game.hud.scoreText.text);
        Orbit(30);

        Assert.True(score > 0);
        Assert.True(int.Parse(game.hud.scoreText.text) > score);
        // Every renderer's sortingOrder must fit a 16-bit value.
        Assert.All(UnityEngine.Object.FindObjectsOfType<Renderer>(), r => Assert.InRange(r.sortingOrder, short.MinValue, short.MaxValue));

        // Every triangle of the portal, its round shapes' quads too, faces the same way.
        Mesh portal = player.exit.GetComponent<MeshFilter>().sharedMesh;
        // Reads the portal mesh's private submeshes list and joins all its index arrays into one
        // triangle list.
        int[] t = ((List<int[]>)typeof(Mesh).GetField("submeshes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(portal)).SelectMany(s => s).ToArray();
        Vector3[] v = portal.vertices;
        // For each triangle, the z of the cross product of its two edges from the first vertex
        // gives its winding; all of them must be negative.
        Assert.All(Enumerable.Range(0, t.Length / 3), i => Assert.True(Vector3.Cross(v[t[3 * i + 1]] - v[t[3 * i]], v[t[3 * i + 2]] - v[t[3 * i]]).z < 0));
    }

    [Fact]
    public void ReachingTheOpenPortalStartsLevelTwoWithNoTrail()
    {
        Launch();
        StartRun();
        int target = player.TargetScore, openedAt = -1;
        Until(() =>
        {
            // Records the score at the frame when the exit first becomes enabled, which must equal
            // the target score.
            if (openedAt < 0 && player.exit.enabled)
                openedAt = player.Score;
            if (player.exit.enabled)
                Steer(player.exit.transform.position - player.transform.position);
            else
                Orbit(1);
            return TextOf(player.levelSymbol, "LEVEL 01") == "LEVEL 2";
        });
        // Steer may have left Space held down.
        Command("key up Space");

        Assert.Equal(target, openedAt);
        Assert.True(player.transform.position.magnitude < 1f, "level 2 starts inside");
        Assert.InRange(player.exit.transform.position.magnitude, 4.3f, 4.5f);
        Assert.False(player.trail.GetComponent<EdgeCollider2D>().enabled);
        Assert.Empty(player.trail.GetComponent<MeshFilter>().sharedMesh.vertices);

        // A level of 3 obstacles, which fit, gets all 3 every time.
        var three = new Network.Config { levels = new[] { new Network.Level { score = 8, obstacle = 3 } } };
        for (int i = 0; i < 300; i++)
        {
            player.Init(false, game.arena, three);
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Obstacle>().Length);
        }

        // A level with more obstacles than the arena holds places those that fit, 3 apart.
        var crowded = new Network.Config { levels = new[] { new Network.Level { score = 8, obstacle = 40 } } };
        // Placing 40 obstacles must end within 10 seconds even though they cannot all fit.
        Assert.True(Task.Run(() => player.Init(false, game.arena, crowded)).Wait(10000));
        var placed = UnityEngine.Object.FindObjectsOfType<Obstacle>().Select(o => o.transform.position).ToList();
        Assert.InRange(placed.Count, 2, 39);
        // Each position has only itself within 3 units, so every pair is at least 3 apart.
        Assert.All(placed, p => Assert.Single(placed, q => (q - p).magnitude < 3f));
    }

    [Fact]
    public void DeathReturnsToTheMenuWithTheNewBestStillThereAfterARestart()
    {
        Launch();
        StartRun();
        Vector3 start = player.transform.position;
        Vector3 died = DieOnTrail();
        int score = player.Score;
        EndRunToMenu();

        // The trail loop closes near where the run began, and over 1 unit from the middle rules
        // out a death at the portal.
        Assert.True((died - start).magnitude < 1f, "died on the trail near " + died);
        Assert.True(died.magnitude > 1f, "not at the portal");
        Assert.True(score > 0);
        Assert.Equal(score.ToString(), game.mainMenu.bestScore.text);
        Launch(fresh: false);
        Assert.Equal(score.ToString(), game.mainMenu.bestScore.text);
    }

    [Fact]
    public void BackgroundHoldsTheConfigsParticleGroupsAndTheyDrift()
    {
        Launch();
        StartRun();
        // Reads the particle groups straight from the assets' config.json to compare with what the
        // background built.
        var groups = JsonUtility.FromJson<Network.Config>(File.ReadAllText(Path.Combine(Scene.AssetsDir(), "config.json"))).particles;
        var bitmaps = game.background.GetComponentsInChildren<BitmapInstance>();
        var before = bitmaps.Select(b => b.transform.localPosition).ToArray();
        Frames(1);

        // Four bitmaps per particle group.
        Assert.Equal(4 * groups.Length, bitmaps.Length);
        for (int i = 0; i < groups.Length; i++)
            Assert.All(bitmaps.Where(b => b.name.StartsWith(game.background.particles[i].name)), b => Assert.InRange(b.transform.localScale.x, groups[i].sizeMin, groups[i].sizeMax));
        // Every bitmap has moved after a single frame.
        Assert.All(Enumerable.Range(0, bitmaps.Length), i => Assert.NotEqual(before[i], bitmaps[i].transform.localPosition));
    }

    [Fact]
    public void EdgeLayersKeepTheirGapsToTheScreenEdgesOnATallerScreen()
    {
        Func<float[]> gaps = () => new[] {
            Screen.height - Camera.main.WorldToScreenPoint(game.mainMenu.transform.Find("title/ONE WAY").GetComponent<Renderer>().bounds.max).y,
            Camera.main.WorldToScreenPoint(Button("sym_btn_settings.xml").GetComponent<Renderer>().bounds.min).y };
        Launch();
        float[] design = gaps();
        Launch(height: "1624");

        // Gaps within half a pixel of the default screen count as kept.
        Assert.Equal(design, gaps(), (a, b) => Math.Abs(a - b) < 0.5f);
        Tap("sym_btn_settings.xml");
        Until(() => Active(Handler));
    }

    [Fact]
    public void RewardedVideoOnTheGameOverScreenRevivesTheDot()
    {
        Launch();
        StartRun();
        DieOnTrail();
        int score = player.Score;

        Tap("sym_btn_revive.xml");
        // The music stops while the rewarded video plays.
        Assert.False(MusicPlaying());
        SoundPlayer.soundPlayer.PlaySoundLoop("hit_wall");
        Until(() => player.GetComponent<Renderer>().enabled && !player.animating);
        Orbit(30);

        Assert.False(Active(game.gameOverScreen));
        Assert.True(Active(game.hud) && MusicPlaying());
        // The looping hit_wall sound started above must not have taken over the music source after
        // the revive.
        Assert.Same(SoundPlayer.soundPlayer.music, Music.clip);
        Assert.True(player.Score > score);
    }

    [Fact]
    public void InterstitialShowsAfterARunWhenOneIsDue()
    {
        Launch();
        var localData = typeof(Profile).GetField("localData", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Profile.Get);
        // Sets the private lastAdTime to three minutes ago so that an interstitial is due at the
        // end of the run.
        localData.GetType().GetField("lastAdTime").SetValue(localData, DateTime.UtcNow.AddMinutes(-3).Ticks);
        StartRun();
        DieOnTrail();
        Assert.True(AdObject.Get.ShouldShowAd);

        EndRunToMenu();

        Assert.False(AdObject.Get.ShouldShowAd);
        // Showing the interstitial reset the ad time to within the last minute.
        Assert.True(Profile.Get.LastAdTime > DateTime.UtcNow.AddMinutes(-1));
    }

    [Fact]
    public void PauseAndResumeByButtonByLeavingTheAppAndByTheBackKey()
    {
        Launch();
        StartRun();

        Tap("sym_btn_pause.xml");
        Assert.True(Active(PauseScreen) && !player.enabled);
        Vector3 at = player.transform.position;
        Frames(20);
        // The dot does not move while paused.
        Assert.Equal(at, player.transform.position);
        Tap("sym_btn_resume.xml");
        Until(() => !Active(PauseScreen));
        Assert.True(player.enabled);

        // Pause then resume imitates leaving the app and coming back; the pause screen must then
        // be up.
        Command("pause");
        Command("resume");
        Frames(10);
        Assert.True(Active(PauseScreen) && !player.enabled);
        // During play the back key resumes from the pause screen and pauses again when it is
        // closed.
        Key("Escape");
        Until(() => !Active(PauseScreen));
        Assert.True(player.enabled);

        Key("Escape");
        Assert.True(Active(PauseScreen) && !player.enabled);
        Tap("sym_btn_leave.xml");
        Until(() => Active(game.mainMenu) && !Active(game.hud) && !Active(player));

        // Over the game-over screen the back key closes the pause screen on top first.
        StartRun();
        DieOnTrail();
        Command("pause");
        Command("resume");
        Key("Escape");
        Until(() => !Active(PauseScreen));
        Assert.True(Active(game.gameOverScreen));
        Key("Escape");
        Until(() => Active(game.mainMenu) && !Active(game.hud) && !game.mainMenu.Animating);
        Assert.False(Active(PauseScreen));

        // On the main menu it ends the program.
        Key("Escape", quits: true);
    }

    [Fact]
    public void SettingsTurnMusicAndSoundOffAndTheyStayOffAfterARestart()
    {
        Launch();
        Assert.True(MusicPlaying());

        TapSettingsRow(-120f);
        TapSettingsRow(17f);

        Assert.False(Profile.Get.Music || Profile.Get.Sound || MusicPlaying());
        Func<float[]> icons = () => Handler.GetComponent<SymbolInstance>().symbol.layers[0].frames[0].objects.Select(o => o.firstFrame).ToArray();
        // Frame 1 is the icon frame both rows show once they are off, and reopening after a
        // restart must show the same.
        Assert.Equal(new[] { 1f, 1f }, icons());
        Tap("sym_btn_settings.xml");
        Until(() => !Active(Handler));
        Launch(fresh: false);
        Assert.False(Profile.Get.Music || Profile.Get.Sound || MusicPlaying());
        Tap("sym_btn_settings.xml");
        Assert.Equal(new[] { 1f, 1f }, icons());
    }

    [Fact]
    public void RemoveAdsGrowsInOffersThePriceAndAnUnpaidBuyFailsWhileAPaidOneDisablesAds()
    {
        Launch();
        Tap("sym_btn_removeads.xml");
        Assert.True(Active(Popup));
        // Read right after the tap, the scale is still between its start and its full size while
        // the popup grows in.
        Assert.InRange(Popup.popupSymbol.transform.localScale.x, 0.21f, 0.99f);
        Assert.Equal("$1.99", Popup.priceText.text);
        Key("Escape");
        Until(() => !Active(Popup));
        Tap("sym_btn_removeads.xml");
        Tap("sym_btn_close.xml");
        Until(() => !Active(Popup));

        Tap("sym_btn_removeads.xml");
        Tap("sym_btn_buy.xml");
        // A buy with purchasesPaid still unset after the reset fails: the result popup shows frame
        // 1 and ads stay on; once paid, it shows frame 0 and ads are disabled.
        Assert.True(Active(game.loadingScreen));
        Until(() => Active(game.purchaseResultPopup) && !Active(game.loadingScreen));
        Assert.Equal(1f, game.purchaseResultPopup.popupSymbol.FirstFrame);
        Assert.False(Profile.Get.AdsDisabled);
        Tap("sym_btn_ok.xml");
        Until(() => !Active(game.purchaseResultPopup));

        AndroidSide.purchasesPaid = true;
        Tap("sym_btn_removeads.xml");
        Tap("sym_btn_buy.xml");
        Until(() => Active(game.purchaseResultPopup) && !Active(game.loadingScreen));
        Assert.Equal(0f, game.purchaseResultPopup.popupSymbol.FirstFrame);
        Assert.True(Profile.Get.AdsDisabled);
    }

    [Fact]
    public void RestorePurchaseInTheSettingsWithNothingBoughtShowsTheFailedPopup()
    {
        Launch();

        TapSettingsRow(157f);

        Assert.True(Active(game.loadingScreen));
        Until(() => Active(game.purchaseResultPopup) && !Active(game.loadingScreen));
        // With nothing bought, the restore ends on the same failure frame as an unpaid buy.
        Assert.Equal(1f, game.purchaseResultPopup.popupSymbol.FirstFrame);
        Assert.False(Profile.Get.AdsDisabled);
        Key("Escape");
        Until(() => !Active(game.purchaseResultPopup));
    }

    [Fact]
    public void ConsentIsAskedAtLaunchInAConsentCountryAndTheAnswerIsKept()
    {
        Launch(country: "DE");
        Assert.True(Active(Popup));
        // In DE the popup opens at launch on frame 1, the consent question.
        Assert.Equal(1f, Popup.popupSymbol.FirstFrame);

        Tap("sym_btn_yes.xml");
        Until(() => !Active(Popup));
        Assert.True(Profile.Get.GDPRAsked && Profile.Get.GDPRConsent);

        Launch(fresh: false, country: "DE");
        // The answer is saved, so a restart does not ask again, though the settings row can still
        // reopen the question.
        Assert.False(Active(Popup));
        TapSettingsRow(297f);
        Assert.True(Active(Popup));
        Tap("sym_btn_no.xml");
        Until(() => !Active(Popup));
        Assert.False(Profile.Get.GDPRConsent);
    }

    [Fact]
    public void LeaderboardSignsInThenShowsTheOverlayAndTheMenuShowsTodaysBestAfterARun()
    {
        Launch();
        // Signed out with empty leaderboards, as on a new device.
        typeof(Cloud).GetField("playerName", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ((System.Collections.IDictionary)typeof(Cloud.Leaderboards).GetField("boards", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();

        Tap("sym_btn_leaderboard.xml");
        // The first tap only signs in; the second, with the console captured, must open the
        // overlay.
        Assert.True(Cloud.IsSignedIn);
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Tap("sym_btn_leaderboard.xml");
        }
        finally
        {
            // Restored in finally so a failing tap does not leave the console redirected.
            Console.SetOut(console);
        }
        Assert.Contains("leaderboard overlay", log.ToString());

        StartRun();
        DieOnTrail();
        int score = player.Score;
        EndRunToMenu();
        Until(() => Active(game.mainMenu.todaysBestScore));
        // Today's best reads as the player's display name, a colon and the score of the run just
        // ended.
        Assert.Equal(Cloud.PlayerDisplayName + ": " + score, TextOf(game.mainMenu.todaysBestScore, "text_todays"));
    }
}
