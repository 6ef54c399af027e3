/*
 * Stands in for the SDK so code can run without AppsFlyer. RequestConversionData raises
 * ResponseReceived right away with one of two fixed JSON strings, picked at random. GetAppsFlyerId
 * returns a fresh fake id on each call. The tracking methods only write to JellyLog what would
 * have been sent, and Register and Unregister do nothing.
 */
using MideRel.Logs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MideRel.Appsflyer.ConversionDataProvider
{
    // Suggested interface method order:
    //	1) Event handlers
    //	2) Public methods
    //  3) Private methods
    public class MockAppsflyerProvider : IAppsFlyerProvider
    {
        #region Consts

        private const string FAKE_APPSFLYER_ID_PREFIX = "FakeAppsFlyerId:";

        /// <summary>
        /// This constant WILL also appear on a build when the mock mode is enabled.
        /// It is prepended to every log entry.
        /// </summary>
        private const string LOGGER_PREFIX = "MockAppsflyerDataProvider";

        // Data is static, not important.
        private const string APPSFLYER_FULL_REFERRAL_EXAMPLE =
             "{\"af_message\":\"kakapipi\", \"af_tranid\":\"com.example.sampleapp_8a694a97-a334-49e3-861d-c01718162523\",\"media_source\":\"sample_network_int\",\"campaign\":\"android_us\",\"clickid\":\"u-f82e3c7c-99d5-4dba-87c1-52ac7ea5aac3_500_0.433253001457397822_362\",\"advertising_id\":\"00000000-0000-0000-0000-000000000000\",\"app-id\":\"com.example.sampleapp\",\"install_time\":\"2016-03-07 07:45:36\",\"af_status\":\"Non-organic\"}";

        private const string ORGANIC_APPSFLYER_RESPONSE =
            "{\"af_message\":\"organic install\",\"af_status\":\"Organic\"}";

        #endregion Consts

        #region C'tor

        /// <summary>
        /// The two canned responses GetRandomResponse chooses from.
        /// </summary>
        private readonly string[] _availableResponses =
        {
            APPSFLYER_FULL_REFERRAL_EXAMPLE,
            ORGANIC_APPSFLYER_RESPONSE
        };

        public MockAppsflyerProvider()
        {
        }

        #endregion C'tor

        #region Public Methods

        public event Action<AppsflyerConversionData> ResponseReceived;

        public void Register(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        {
            // Nothing to do here.
        }

        public void Unregister(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        {
            // Nothing to do here.
        }

        public string GetAppsFlyerId()
        {
            // Each call gives a new value, for example the prefix followed by a GUID string.
            return FAKE_APPSFLYER_ID_PREFIX + Guid.NewGuid();
        }

        public void RequestConversionData()
        {
            // Error stays unset, so the mock never reports a failure.
            var data = new AppsflyerConversionData();
            data.RawConversionData = GetRandomResponse();

            // Raised inside this call, so when AppsflyerManager uses this provider the response is
            // handled before SendConversionDataRequest returns.
            ResponseReceived.SafeInvoke(data);
        }

        public void TrackRichEvent(string eventName, Dictionary<string, string> eventData)
        {
            string logEntry = LOGGER_PREFIX + " Would have sent appsflyer rich event: " + eventName;

            if (eventData != null)
            {
                foreach (var kvp in eventData)
                {
                    // Each pair adds a line such as a newline and tab, then "level: 3".
                    logEntry += string.Format("\n\t{0}: {1}", kvp.Key, kvp.Value);
                }
            }

            JellyLog.Log(logEntry);
        }

        //https://support.appsflyer.com/hc/en-us/articles/207032066-In-app-events-Android-#tracking-in-app-events
        public void TrackEvent(string eventName, string eventValue)
        {
            var eventFormat = LOGGER_PREFIX + " Would have sent appsflyer event: {0}, value: {1}";

            // Example: ("purchase", "1") logs the prefix followed by " Would have sent appsflyer
            // event: purchase, value: 1".
            var logEntry = string.Format(eventFormat, eventName, eventValue);

            JellyLog.Log(logEntry);
        }

        #endregion Public Methods

        #region Private Methods

        private string GetRandomResponse()
        {
            // Unity's integer Random.Range excludes the upper bound, so the index is 0 or 1 with
            // two responses.
            var randomIndex = UnityEngine.Random.Range(0, _availableResponses.Length);
            return _availableResponses[randomIndex];
        }

        #endregion Private Methods
    }
}
