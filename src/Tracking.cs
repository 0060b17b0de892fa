/*
 * Reports the open_remove_ads custom event to Unity Analytics.
 */
using UnityEngine.Analytics;

public static class Tracking
{
    public static void OpenRemoveAds()
    {
        Analytics.CustomEvent("open_remove_ads");
    }
}
