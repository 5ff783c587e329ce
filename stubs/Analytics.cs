// Stand-in for UnityEngine.Analytics (Unity's analytics service): nothing leaves the machine; each custom event the
// game sends is recorded in Events, in order.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, InvalidData }

    public static class Analytics
    {
        public static readonly List<string> Events = new List<string>();

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
            lock (Events) Events.Add(customEventName);
            return AnalyticsResult.Ok;
        }
    }
}
