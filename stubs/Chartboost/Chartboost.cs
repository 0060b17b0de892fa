// Stand-in for the Chartboost SDK's Unity plugin (ChartboostSDK): interstitials and rewarded videos are cached
// for every location once CreateWithAppId has run (the SDK caches the next one itself); show* logs the ad and on a
// later frame raises didCompleteRewardedVideo then didDismissRewardedVideo, or didDismissInterstitial.
// Consent is logged. Stand-in only: Chartboost.SetNoFill(true) leaves the network with no ad until SetNoFill(false).
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        readonly string name;

        CBLocation(string name) { this.name = name; }

        public override string ToString() { return name; }
    }

    public enum CBPIDataUseConsent { NoBehavioral, YesBehavioral }

    public static class Chartboost
    {
        static bool created;
        static bool noFill;

        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;

        public static void SetNoFill(bool value) { noFill = value; }

        public static void CreateWithAppId(string appId, string appSignature)
        {
            created = true;
            Console.WriteLine("[ads] chartboost create " + appId);
        }

        public static bool hasInterstitial(CBLocation location) { return created && !noFill; }

        public static bool hasRewardedVideo(CBLocation location) { return created && !noFill; }

        public static void showInterstitial(CBLocation location)
        {
            if (!hasInterstitial(location))
                return;
            Console.WriteLine("[ads] chartboost show interstitial " + location);
            EngineLoop.Post(() =>
            {
                if (didDismissInterstitial != null)
                    didDismissInterstitial(location);
            });
        }

        public static void showRewardedVideo(CBLocation location)
        {
            if (!hasRewardedVideo(location))
                return;
            Console.WriteLine("[ads] chartboost show rewarded video " + location);
            EngineLoop.Post(() =>
            {
                if (didCompleteRewardedVideo != null)
                    didCompleteRewardedVideo(location, 1);
                if (didDismissRewardedVideo != null)
                    didDismissRewardedVideo(location);
            });
        }

        public static void setPIDataUseConsent(CBPIDataUseConsent consent)
        {
            Console.WriteLine("[ads] chartboost consent " + consent);
        }
    }
}
