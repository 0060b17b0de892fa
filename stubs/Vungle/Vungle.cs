// Stand-in for the Vungle SDK's Unity plugin: every placement is ready once init has run (the SDK caches the next
// ad itself); playAd logs the ad and on a later frame raises onAdFinishedEvent with a completed view.
// Consent is logged. Stand-in only: Vungle.SetNoFill(true) leaves the network with no ad until SetNoFill(false).
using System;
using UnityEngine;

public class AdFinishedEventArgs : EventArgs
{
    public bool IsCompletedView;
}

public static class Vungle
{
    public enum Consent { Accepted, Denied }

    static bool initialized;
    static bool noFill;

    public static event Action<string, AdFinishedEventArgs> onAdFinishedEvent;

    public static void SetNoFill(bool value) { noFill = value; }

    public static void init(string appId)
    {
        initialized = true;
        Console.WriteLine("[ads] vungle init " + appId);
    }

    public static bool isAdvertAvailable(string placementId)
    {
        return initialized && !noFill;
    }

    public static void playAd(string placementId)
    {
        bool available = isAdvertAvailable(placementId);
        Console.WriteLine("[ads] vungle play " + placementId + (available ? "" : " (not available)"));
        EngineLoop.Post(() =>
        {
            if (onAdFinishedEvent != null)
                onAdFinishedEvent(placementId, new AdFinishedEventArgs { IsCompletedView = available });
        });
    }

    public static void updateConsentStatus(Consent consent)
    {
        Console.WriteLine("[ads] vungle consent " + consent);
    }
}
