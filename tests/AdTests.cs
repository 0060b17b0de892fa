/*
 * Checks which ad network AdObject uses and what its callback reports, network by network. Build
 * gives each test its own prefs file and country, sends Android calls to AndroidSide.Call, saves
 * an encrypted profile holding the player's group, and then creates the Profile, SoundPlayer and
 * AdObject objects before calling InitLibraries. NoFill decides which networks have no ad to give,
 * and Logged captures the console lines printed while an ad call and the frames after it run.
 * Because the environment variables and the no-fill flags are process-wide, AssemblyInfo turns off
 * parallel test runs, and Dispose puts everything back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChartboostSDK;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class AdTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for every test, so these hold the values as they were before that
    /// test's Build changed them.
    /// </summary>
    readonly string country = Environment.GetEnvironmentVariable("COUNTRY_CODE");
    readonly string prefs = Environment.GetEnvironmentVariable("PREFS_FILE");

    public void Dispose()
    {
        // The no-fill flags are static, so they are cleared here or the next test in the process
        // would inherit them.
        NoFill(false, false, false, false);
        Environment.SetEnvironmentVariable("COUNTRY_CODE", country);
        // This reads the variable as Build set it, so the per-test temp file is deleted before the
        // old value is restored.
        File.Delete(Environment.GetEnvironmentVariable("PREFS_FILE"));
        Environment.SetEnvironmentVariable("PREFS_FILE", prefs);
    }

    static AdObject Build(int group, string country)
    {
        // A new GUID-named file each time means no saved state carries over from an earlier test.
        Environment.SetEnvironmentVariable("PREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Environment.SetEnvironmentVariable("COUNTRY_CODE", country);
        EngineLoop.Reset();
        AndroidJavaClass.Handler = AndroidSide.Call;
        NoFill(false, false, false, false);
        // The profile is written before Profile is added, so Profile finds this group when it
        // loads; the "random" value is what the tests vary to change the network order.
        PlayerPrefs.SetString("profile", StringCipher.Encrypt("{\"random\":" + group + "}", Profile.Key));
        new GameObject("Profile").AddComponent<Profile>();
        new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
        var go = new GameObject("AdObject");
        go.AddComponent<UnityAdObject>();
        go.AddComponent<GoogleAdObject>();
        go.AddComponent<VungleObject>();
        go.AddComponent<ChartboostObject>();
        var ads = go.AddComponent<AdObject>();
        EngineLoop.Step();
        ads.InitLibraries();
        return ads;
    }

    /// <summary>
    /// A true argument makes that network report no ad; the order is unity, google, vungle,
    /// chartboost.
    /// </summary>
    static void NoFill(bool unity, bool google, bool vungle, bool chartboost)
    {
        Advertisement.SetNoFill(unity);
        MobileAds.SetNoFill(google);
        Vungle.SetNoFill(vungle);
        Chartboost.SetNoFill(chartboost);
    }

    // Runs the action and a few frames, and returns what the ad stand-ins logged meanwhile.
    static string Logged(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
            for (int i = 0; i < 5; i++)
                EngineLoop.Step();
        }
        finally
        {
            // Restoring the console in finally keeps a failing action from leaving all later
            // output captured.
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Theory]
    [InlineData(4, "[ads] vungle play")]
    [InlineData(7, "[ads] unity show rewardedVideo")]
    public void RewardVideoNetworkOrderFollowsGroup(int group, string shown)
    {
        var ads = Build(group, "US");
        var results = new List<bool>();

        string output = Logged(() => ads.PlayRewardVideo(rewarded => results.Add(rewarded)));

        Assert.Contains(shown, output);
        // Exactly one true entry: the callback fires once and reports a reward.
        Assert.Equal(new[] { true }, results);
    }

    [Theory]
    [InlineData("DE", "[ads] unity show video")]
    [InlineData("US", "[ads] chartboost show interstitial")]
    public void InterstitialSkipsChartboostForConsentSubjects(string country, string shown)
    {
        var ads = Build(2, country);
        // With Google out, group 2 in the US reaches Chartboost, while in DE Chartboost is passed
        // over and Unity's video is shown instead.
        MobileAds.SetNoFill(true);
        var results = new List<bool>();

        string output = Logged(() => ads.ShowInterstitial(rewarded => results.Add(rewarded)));

        Assert.Contains(shown, output);
        Assert.Equal(new[] { true }, results);
    }

    [Fact]
    public void ConsentSubjectWithoutUnityOrGoogleAdGetsNoInterstitial()
    {
        var ads = Build(1, "FR");
        // Chartboost is created here so it could serve an ad, yet the asserts expect it unused for
        // an FR player.
        Chartboost.CreateWithAppId("app", "signature");
        NoFill(true, true, false, false);
        var results = new List<bool>();

        string output = Logged(() => ads.ShowInterstitial(rewarded => results.Add(rewarded)));

        Assert.DoesNotContain("chartboost show", output);
        Assert.Equal(new[] { false }, results);
    }

    [Fact]
    public void AdmobLoadsTheNextAdOnceOneCloses()
    {
        var ads = Build(0, "US");
        NoFill(true, false, true, true);

        // The second pass only shows ads if the next interstitial and reward video were loaded
        // after the first ones closed.
        for (int n = 0; n < 2; n++)
        {
            Assert.Contains("admob show interstitial", Logged(() => ads.ShowInterstitial(rewarded => { })));
            Assert.Contains("admob show reward video", Logged(() => ads.PlayRewardVideo(rewarded => { })));
        }
    }

    [Fact]
    public void RewardVideoThroughEachNetworkReportsOnce()
    {
        var ads = Build(0, "US");
        var networks = new[] { "vungle play", "unity show", "chartboost show", "admob show" };

        for (int n = 0; n < networks.Length; n++)
        {
            // Exactly network n is left able to fill: n=0 leaves Vungle, 1 Unity, 2 Chartboost and
            // 3 Google; for example, n=2 gives NoFill(true, true, true, false). The same AdObject
            // is reused, so each pass also shows that it recovers after the previous network.
            NoFill(n != 1, n != 3, n != 0, n != 2);
            var results = new List<bool>();

            string output = Logged(() => ads.PlayRewardVideo(rewarded => results.Add(rewarded)));

            Assert.Contains(networks[n], output);
            Assert.Equal(new[] { true }, results);
        }
    }
}
