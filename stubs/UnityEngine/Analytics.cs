// Stand-in for the Unity engine: Analytics.CustomEvent, logged to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, null);
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? string.Empty
                : " " + string.Join(", ", eventData.Select(pair => pair.Key + "=" + Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture)));
            Console.WriteLine("Analytics: " + customEventName + data);
            // This stub only prints the event and always returns Ok, whereas Unity sends the event
            // to its analytics service.
            return AnalyticsResult.Ok;
        }
    }
}
