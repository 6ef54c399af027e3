using MideRel.Analytics;
using MideRel.Analytics.Configuration;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    // Makes the analytics manager from the analytics configuration: events go, Mixpanel-like, to the events and
    // people (profile) addresses it names (the events address for both when it names no people address), under its token. No events
    // address means no analytics manager.
    public static class CobraAnalyticsManagerInitialiser
    {
        public static CobraAnalyticsManager InstantiateAnalyticsManager(AnalyticsManagerConfiguration configuration)
        {
            if (configuration == null || string.IsNullOrEmpty(configuration.EventsUrl))
            {
                Debug.LogError("Analytics configuration names no events address");
                return null;
            }

            var peopleUrl = string.IsNullOrEmpty(configuration.PeopleUrl) ? configuration.EventsUrl : configuration.PeopleUrl;
            var serializer = new GardevelAnalyticsSerializer();
            serializer.SetSettings(configuration.Token, configuration.EventsUrl, peopleUrl);
            return new CobraAnalyticsManager(serializer);
        }
    }
}
