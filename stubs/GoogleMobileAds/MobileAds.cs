// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): an ad is loaded by LoadAd and used up by Show;
// Show logs the ad and on a later frame reports it watched to the end (OnAdRewarded, then OnAdClosed).
// Request extras are logged. Stand-in only: MobileAds.SetNoFill(true) makes every load fail (no ad) until
// SetNoFill(false).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        internal static bool noFill;

        public static void SetNoFill(bool value) { noFill = value; }

        public static void Initialize(string appId)
        {
            Console.WriteLine("[ads] admob initialize " + appId);
        }

        internal static bool Load(string kind, AdRequest request, string adUnitId)
        {
            Console.WriteLine("[ads] admob load " + kind + " " + adUnitId + " extras {"
                + string.Join(", ", request.Extras.Select(e => e.Key + "=" + e.Value).ToArray()) + "}"
                + (noFill ? " no fill" : ""));
            return !noFill;
        }
    }

    public class AdRequest
    {
        public Dictionary<string, string> Extras { get; private set; }

        AdRequest(Dictionary<string, string> extras) { Extras = extras; }

        public class Builder
        {
            Dictionary<string, string> extras = new Dictionary<string, string>();

            public Builder AddExtra(string key, string value)
            {
                extras[key] = value;
                return this;
            }

            public AdRequest Build() { return new AdRequest(new Dictionary<string, string>(extras)); }
        }
    }

    /// <summary>
    /// Carries nothing here, unlike the SDK's Reward, which has Type and Amount.
    /// </summary>
    public class Reward : EventArgs
    {
    }

    public class InterstitialAd
    {
        string adUnitId;
        bool loaded;

        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

        /// <summary>
        /// Loading is synchronous and reports only through loaded, unlike the SDK, which loads
        /// asynchronously and raises load events.
        /// </summary>
        public void LoadAd(AdRequest request) { loaded = MobileAds.Load("interstitial", request, adUnitId); }

        public bool IsLoaded() { return loaded && !MobileAds.noFill; }

        public void Show()
        {
            if (!IsLoaded())
                return;
            loaded = false;
            Console.WriteLine("[ads] admob show interstitial " + adUnitId);
            EngineLoop.Post(() =>
            {
                if (OnAdClosed != null)
                    OnAdClosed(this, EventArgs.Empty);
            });
        }
    }

    public class RewardBasedVideoAd
    {
        static readonly RewardBasedVideoAd instance = new RewardBasedVideoAd();
        string adUnitId;
        bool loaded;

        public static RewardBasedVideoAd Instance { get { return instance; } }

        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        RewardBasedVideoAd() { }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            this.adUnitId = adUnitId;
            loaded = MobileAds.Load("reward video", request, adUnitId);
        }

        public bool IsLoaded() { return loaded && !MobileAds.noFill; }

        public void Show()
        {
            if (!IsLoaded())
                return;
            loaded = false;
            Console.WriteLine("[ads] admob show reward video " + adUnitId);
            EngineLoop.Post(() =>
            {
                if (OnAdRewarded != null)
                    OnAdRewarded(this, new Reward());
                if (OnAdClosed != null)
                    OnAdClosed(this, EventArgs.Empty);
            });
        }
    }
}
