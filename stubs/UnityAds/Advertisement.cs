// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): every placement is ready once Initialize has run;
// Show logs the ad and on a later frame reports it watched to the end (ShowResult.Finished).
// Stand-in only: Advertisement.SetNoFill(true) leaves the network with no ad until SetNoFill(false).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public class MetaData
    {
        public string category;
        public Dictionary<string, object> values = new Dictionary<string, object>();

        public MetaData(string category) { this.category = category; }

        public void Set(string key, object value) { values[key] = value; }
    }

    public static class Advertisement
    {
        static bool initialized;
        static bool noFill;

        public static void SetNoFill(bool value) { noFill = value; }

        public static void Initialize(string gameId)
        {
            initialized = true;
            Console.WriteLine("[ads] unity initialize " + gameId);
        }

        public static bool IsReady(string placementId)
        {
            return initialized && !noFill;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
            Console.WriteLine("[ads] unity show " + placementId + (result == ShowResult.Finished ? "" : " (not ready)"));
            EngineLoop.Post(() =>
            {
                Console.WriteLine("[ads] unity " + placementId + " " + result);
                if (showOptions != null && showOptions.resultCallback != null)
                    showOptions.resultCallback(result);
            });
        }

        public static void SetMetaData(MetaData metaData)
        {
            Console.WriteLine("[ads] unity metadata " + metaData.category + ": "
                + string.Join(", ", metaData.values.Select(v => v.Key + "=" + v.Value).ToArray()));
        }
    }
}
