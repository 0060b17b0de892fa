/*
 * Build routes Android Java calls first, then makes the camera and the FLA loader, filling the
 * loader from fla.json and blank placeholder art before activating it. It then adds the service
 * objects, opens the stage and the nested symbols the scripts need, and attaches and wires the
 * screen, button and gameplay scripts. Last, it hides everything but the menu. Every path lookup
 * throws when the FLA data lacks it, so a renamed symbol stops Build with the path and parent in
 * the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fla;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Builds what the game's scene holds: the camera, the FLA loader with its data, the stage built from
/// the symbols with the scripts on it, and the services the scripts find by type.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Walks up from the program's base directory to the first folder holding Game.slnx and returns
    /// its Assets subfolder; reaching the root without finding one throws.
    /// </summary>
    public static string AssetsDir()
    {
        DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
        {
            dir = dir.Parent;
        }
        if (dir == null)
        {
            throw new DirectoryNotFoundException("No Game.slnx above " + AppDomain.CurrentDomain.BaseDirectory);
        }
        return Path.Combine(dir.FullName, "Assets");
    }

    public static GameObject Build(string assetsDir)
    {
        // Set before any script is created, so every Android Java call made by the objects below
        // goes to AndroidSide.Call.
        AndroidJavaClass.Handler = AndroidSide.Call;

        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        // Half height of the view in world units; the loader's position below reuses it.
        camera.orthographicSize = 9.94f;
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);

        // The loader sits at the design's top left (a 750 x 1334 view) and wakes with its data filled in.
        GameObject loaderObject = new GameObject("FLALoader");
        loaderObject.SetActive(false);
        FLALoader loader = loaderObject.AddComponent<FLALoader>();
        // Fills the loader's serialized fields, among them bitmaps and loadedSymbols, which
        // Placeholders reads, so this read must come first.
        JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(assetsDir, "fla.json")), loader);
        Placeholders(loader);
        // The left edge is the half height times the 750/1334 aspect, 9.94 × 750 / 1334 ≈ 5.59, so
        // x ≈ -5.59 and y = 9.94.
        loaderObject.transform.position = new Vector3(-9.94f * 750f / 1334f, 9.94f, 0f);
        loaderObject.SetActive(true);

        new GameObject("Profile").AddComponent<Profile>();

        SoundPlayer soundPlayer = new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
        soundPlayer.music = Clip("music");
        // The order of these names fixes each clip's index in audioClips.
        string[] clips = { "menu_click1", "fade_in_menu", "fade_out_menu", "level_start", "level_completed", "hit_wall", "door_open" };
        soundPlayer.audioClips = new AudioClip[clips.Length];
        for (int i = 0; i < clips.Length; i++)
        {
            soundPlayer.audioClips[i] = Clip(clips[i]);
        }

        GameObject ads = new GameObject("AdObject");
        ads.AddComponent<AdObject>();
        ads.AddComponent<UnityAdObject>();
        GoogleAdObject google = ads.AddComponent<GoogleAdObject>();
        // The same fixed IDs serve iOS and Android.
        google.IOSAppID = google.AndroidAppID = "google-app-id";
        google.IOSInterstitialADUnitID = google.AndroidInterstitialADUnitID = "google-interstitial-unit";
        google.IOSRewardVideoADUnitID = google.AndroidRewardVideoADUnitID = "google-reward-video-unit";
        VungleObject vungle = ads.AddComponent<VungleObject>();
        vungle.AppID = "vungle-app-id";
        vungle.RewardVideoPlacementID = "vungle-reward-video-placement";
        ChartboostObject chartboost = ads.AddComponent<ChartboostObject>();
        chartboost.AppID = "chartboost-app-id";
        chartboost.AppSignature = "chartboost-app-signature";

        new GameObject("InappObject").AddComponent<InappObject>();

        Network network = new GameObject("Network").AddComponent<Network>();
        string host = Environment.GetEnvironmentVariable("CONFIG_HOST");
        string port = Environment.GetEnvironmentVariable("CONFIG_PORT");
        // CONFIG_HOST and CONFIG_PORT override the config server. When unset or empty, the local
        // loopback host and port 3000 are used, and a non-numeric port makes int.Parse throw.
        network.Host = string.IsNullOrEmpty(host) ? "127.0.0.1" : host;
        network.Port = string.IsNullOrEmpty(port) ? 3000 : int.Parse(port);

        // The stage and the symbols whose children the scripts use are opened, as the scene saved them.
        GameObject stageObject = loader.FindSymbol("game.xml").Create(loader, true, string.Empty);
        stageObject.name = "Stage";
        // Each nested path is looked up under an object an earlier Open returned, such as settings
        // under menu and pages under removeAds, so these lines keep their order.
        GameObject menu = Open(stageObject, "menu/sym_menu.xml");
        GameObject settings = Open(menu, "settings/sym_settings.xml");
        GameObject hudObject = Open(stageObject, "hud/sym_hud.xml");
        GameObject pause = Open(stageObject, "pause/sym_pause.xml");
        GameObject gameOver = Open(stageObject, "gameover/sym_gameover.xml");
        GameObject loading = Open(stageObject, "loading/sym_loading.xml");
        GameObject result = Open(stageObject, "result/sym_result.xml");
        GameObject removeAds = Open(stageObject, "removeads/sym_removeads.xml");
        GameObject pages = Open(removeAds, "popup/sym_removeads_pages.xml");
        GameObject obstacleObject = Open(stageObject, "obstacles/sym_obstacle.xml");
        GameObject backgroundObject = Open(Open(stageObject, "background/sym_bgholder.xml"), "bg/sym_background.xml");
        SymbolInstance stageSymbol = stageObject.GetComponent<SymbolInstance>();
        stageSymbol.update = true;
        stageSymbol.Update();

        Stage stage = stageObject.AddComponent<Stage>();
        // Sits on the stage object, where LeftOnlyGame.Get finds it by type.
        LeftOnlyGame game = stageObject.AddComponent<LeftOnlyGame>();
        game.stage = stage;
        stageObject.AddComponent<LayerSorter>().sortEnabled = true;

        MainMenu mainMenu = menu.AddComponent<MainMenu>();
        HUD hud = hudObject.AddComponent<HUD>();
        PauseScreen pauseScreen = pause.AddComponent<PauseScreen>();
        ScreenBase gameOverScreen = gameOver.AddComponent<ScreenBase>();
        LoadingScreen loadingScreen = loading.AddComponent<LoadingScreen>();
        PurchaseResultPopup purchaseResult = result.AddComponent<PurchaseResultPopup>();
        DisableAdsPopup disableAds = removeAds.AddComponent<DisableAdsPopup>();

        mainMenu.leftOnlyGame = game;
        mainMenu.bestScore = Find(menu, "best/text_best").GetComponent<TextInstance>();
        mainMenu.todaysBestScore = Find(menu, "todays/sym_todays.xml").GetComponent<SymbolInstance>();
        mainMenu.disableAdsPopup = disableAds;
        hud.scoreText = Find(hudObject, "score/text_score").GetComponent<TextInstance>();
        hud.pauseScreen = pauseScreen;
        purchaseResult.popupSymbol = Find(result, "message/sym_result_msg.xml").GetComponent<SymbolInstance>();
        disableAds.popupSymbol = pages.GetComponent<SymbolInstance>();
        disableAds.priceText = Find(pages, "texts/text_price").GetComponent<TextInstance>();

        // Each button's release calls the named method on its target; the buttons returned here
        // fill backButtons further down.
        Button(menu, "play/sym_btn_play.xml", mainMenu, "OnStartGame");
        Button(menu, "leaderboard/sym_btn_leaderboard.xml", mainMenu, "OnLeaderboard");
        Button(menu, "removeads/sym_btn_removeads.xml", mainMenu, "OnDisableAds");
        ButtonScript pauseButton = Button(hudObject, "pause/sym_btn_pause.xml", hud, "OnPause");
        ButtonScript resumeButton = Button(pause, "resume/sym_btn_resume.xml", pauseScreen, "OnResume");
        Button(pause, "leave/sym_btn_leave.xml", pauseScreen, "OnLeave");
        Button(gameOver, "revive/sym_btn_revive.xml", game, "OnRevive");
        ButtonScript noThanksButton = Button(gameOver, "nothanks/sym_btn_nothanks.xml", game, "OnEndRun");
        ButtonScript okButton = Button(result, "ok/sym_btn_ok.xml", purchaseResult, "OnOk");
        Button(pages, "buttons/sym_btn_buy.xml", disableAds, "OnBuy");
        ButtonScript closeButton = Button(pages, "buttons/sym_btn_close.xml", disableAds, "OnClose");
        Button(pages, "buttons/sym_btn_yes.xml", disableAds, "OnConsentYes");
        ButtonScript noButton = Button(pages, "buttons/sym_btn_no.xml", disableAds, "OnConsentNo");
        // Each popup's bginput symbol gets a BackgroundInput whose release event has no listeners.
        foreach (GameObject popup in new[] { pause, gameOver, loading, result, removeAds })
        {
            Find(popup, "bginput/sym_bginput.xml").AddComponent<BackgroundInput>().onRelease = new UnityEvent();
        }

        // The layers that hang on a screen edge, moved there by LayerAlignScript.AlignAll at start.
        Align(Find(hudObject, "pause"), LayerAlignScript.VerticalAlign.Top, LayerAlignScript.HorizontalAlign.Right);
        Align(Find(hudObject, "score"), LayerAlignScript.VerticalAlign.Top, LayerAlignScript.HorizontalAlign.DoNotAlign);
        Align(Find(hudObject, "level"), LayerAlignScript.VerticalAlign.Top, LayerAlignScript.HorizontalAlign.DoNotAlign);
        Align(Find(menu, "title"), LayerAlignScript.VerticalAlign.Top, LayerAlignScript.HorizontalAlign.DoNotAlign);
        Align(Find(menu, "settings"), LayerAlignScript.VerticalAlign.Botton, LayerAlignScript.HorizontalAlign.Left);

        SettingsButton settingsButton = settings.AddComponent<SettingsButton>();
        SettingButtonHandler handler = Find(settings, "panel/sym_settings_panel.xml").AddComponent<SettingButtonHandler>();
        handler.onRelease = new UnityEvent();
        handler.onRestore = new UnityEvent();
        // The settings panel's restore and consent entries call MainMenu's handlers.
        handler.onRestore.AddPersistentListener(mainMenu, "OnRestorePurchase");
        handler.onGDPR = new UnityEvent();
        handler.onGDPR.AddPersistentListener(mainMenu, "OnGDPR");
        settingsButton.settingButtonHandler = handler;
        Button(settings, "gear/sym_btn_settings.xml", settingsButton, "OnOpenClose");

        GameObject arena = Find(stageObject, "arena/sym_arena.xml");
        arena.AddComponent<EdgeCollider2D>();
        PoligonColliderGenerator wall = arena.AddComponent<PoligonColliderGenerator>();
        // Collider radii in world units: wall 0.45, exit 0.6, obstacle 0.55, dot 0.25.
        wall.radius = 0.45f;
        wall.generate = true;

        GameObject exitObject = Find(stageObject, "exit/sym_exit.xml");
        Exit exit = exitObject.AddComponent<Exit>();
        // The exit's circle collider is fetched, not added, so the exit object must already carry
        // one when this line runs.
        exitObject.GetComponent<CircleCollider2D>().radius = 0.6f;
        exit.exitParticle = Find(stageObject, "particles/sym_exitparticle.xml").GetComponent<SymbolInstance>();

        obstacleObject.AddComponent<CircleCollider2D>().radius = 0.55f;
        obstacleObject.AddComponent<Obstacle>().anim = Find(obstacleObject, "anim/sym_obstacle_anim.xml").GetComponent<SymbolInstance>();

        GameObject dot = Find(stageObject, "player/sym_dot.xml");
        dot.AddComponent<CircleCollider2D>().radius = 0.25f;
        Player player = dot.AddComponent<Player>();

        // A new root object, not a stage child; it follows the dot through target and is shown and
        // hidden with the run.
        GameObject trailObject = new GameObject("trail");
        TrailRendererWith2DCollider trail = trailObject.AddComponent<TrailRendererWith2DCollider>();
        trail.target = dot.transform;
        trail.trailMaterial = Material("Sprites/Default");

        player.exit = exit;
        player.trail = trail;
        player.particle = Find(stageObject, "particles/sym_particle.xml").GetComponent<SymbolInstance>();
        player.obstacle = obstacleObject.GetComponent<SymbolInstance>();
        player.levelSymbol = Find(hudObject, "level/sym_level.xml").GetComponent<SymbolInstance>();
        player.tutorialLine = Find(stageObject, "tutorial/sym_tutorial_line.xml").GetComponent<SymbolInstance>();
        player.tutorialText = Find(stageObject, "tutorial/sym_tutorial_text.xml").GetComponent<SymbolInstance>();

        Background background = backgroundObject.AddComponent<Background>();
        // Taken after the background symbol was opened, so they are every BitmapInstance it then
        // holds.
        background.particles = backgroundObject.GetComponentsInChildren<BitmapInstance>();

        game.mainMenu = mainMenu;
        game.hud = hud;
        game.gameOverScreen = gameOverScreen;
        game.loadingScreen = loadingScreen;
        game.purchaseResultPopup = purchaseResult;
        game.player = player;
        game.background = background;
        game.arena = arena;
        // Order is priority: LeftOnlyGame.Update takes the first active one, so popup buttons come
        // before the HUD's pause button.
        game.backButtons = new[] { okButton, closeButton, noButton, resumeButton, noThanksButton, pauseButton };

        // What the scene starts with hidden: every screen but the menu, and the run.
        foreach (GameObject hidden in new[] { loading, result, removeAds, pause, gameOver, hudObject, arena, dot, exitObject, trailObject,
            player.obstacle.Layer.gameObject, player.particle.Layer.gameObject, player.tutorialLine.gameObject, player.tutorialText.gameObject })
        {
            hidden.SetActive(false);
        }

        return stageObject;
    }

    // The scene's art, blank: the loader's materials, a sprite for each bitmap and a clip for each sound frame.
    static void Placeholders(FLALoader loader)
    {
        loader.shapeMaterial = Material("FLA/shape");
        loader.shapeMaskMaterial = Material("FLA/shapeMask");
        loader.shapeMaskedMaterial = Material("FLA/shapeMasked");
        loader.shapeInverseMaskedMaterial = Material("FLA/shapeInverseMasked");
        loader.shapeMaskNotMaskedMaterial = Material("FLA/shapeMaskNotMasked");
        loader.shapeSphereMaterial = Material("FLA/shapeSphere");
        loader.shapeSphereMaskMaterial = Material("FLA/shapeSphereMask");
        loader.shapeSphereMaskNotMaskedMaterial = Material("FLA/shapeSphereMaskNotMasked");
        loader.stencilClearMaterial = Material("FLA/stencilClear");
        loader.maskedFontShader = Shader.Find("FLA/maskedFont");

        TexturePacker.Atlas atlas = new TexturePacker.Atlas();
        atlas.material = Material("FLA/atlas");
        atlas.maskMaterial = Material("FLA/atlasMask");
        List<UnityEngine.Object> sprites = new List<UnityEngine.Object>();
        // Each distinct name, made of the FLA name, an underscore and the bitmap value, gets one
        // blank 100 × 100 texture and a sprite at one pixel per unit. Repeated values share that
        // sprite.
        foreach (string name in loader.bitmaps.Select(b => loader.FLA + "_" + b.value).Distinct())
        {
            Texture2D texture = new Texture2D(100, 100);
            texture.name = name;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 1);
            sprite.name = name;
            sprites.Add(sprite);
        }
        atlas.allSprites = sprites.ToArray();
        loader.atlases = new List<TexturePacker.Atlas> { atlas };

        // A frame's sound name is the clip name with ".wav" and an optional suffix after it.
        loader.soundEffects = loader.loadedSymbols.SelectMany(s => s.layers).SelectMany(l => l.frames)
            .Where(f => !string.IsNullOrEmpty(f.soundName))
            .Select(f => f.soundName.IndexOf(".wav") != -1 ? f.soundName.Substring(0, f.soundName.IndexOf(".wav")) : f.soundName)
            .Distinct().Select(Clip).ToArray();
    }

    static Material Material(string shader)
    {
        Material material = new Material(Shader.Find(shader));
        material.name = shader;
        return material;
    }

    static AudioClip Clip(string name)
    {
        // 44100 samples, one channel at 44100 Hz, so one second long, not streamed, with no sample
        // data set.
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    static GameObject Find(GameObject parent, string path)
    {
        // Transform.Find takes a slash-separated path of child names and also finds inactive
        // children.
        Transform found = parent.transform.Find(path);
        if (found == null)
        {
            throw new InvalidOperationException("The FLA data has no " + path + " under " + parent.name);
        }
        return found.gameObject;
    }

    static GameObject Open(GameObject parent, string path)
    {
        GameObject go = Find(parent, path);
        SymbolInstance instance = go.GetComponent<SymbolInstance>();
        instance.open = true;
        // Update is called directly, so the opening takes effect during Build and not on the first
        // frame.
        instance.Update();
        return go;
    }

    static void Align(GameObject layer, LayerAlignScript.VerticalAlign vertical, LayerAlignScript.HorizontalAlign horizontal)
    {
        LayerAlignScript align = layer.AddComponent<LayerAlignScript>();
        align.verticalAlign = vertical;
        align.horizontalAlign = horizontal;
    }

    static ButtonScript Button(GameObject parent, string path, UnityEngine.Object target, string method)
    {
        ButtonScript button = Find(parent, path).AddComponent<ButtonScript>();
        // A fresh event, so the listener added next is its only one.
        button.onRelease = new UnityEvent();
        button.onRelease.AddPersistentListener(target, method);
        return button;
    }
}
