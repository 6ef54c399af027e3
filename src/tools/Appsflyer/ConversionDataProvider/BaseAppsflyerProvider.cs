/*
 * Shared base for providers that call the static AppsFlyer SDK. Register attaches private handlers
 * to an AppsFlyerTrackerCallbacks object's events. Those handlers wrap either the raw data string
 * or the error string in an AppsflyerConversionData and raise ResponseReceived. Subclasses supply
 * only RequestConversionData, while id lookup and event tracking are passed straight to the SDK.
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
    public abstract class BaseAppsflyerProvider : IAppsFlyerProvider
    {
        #region C'tor

        protected readonly bool IsDebug;
        protected readonly string AppflyerAppName;
        protected readonly string AppsflyerDeveloperKey;

        public BaseAppsflyerProvider(bool isDebug, string appflyerAppName, string appsflyerDeveloperKey)
        {
            IsDebug = isDebug;
            AppflyerAppName = appflyerAppName;
            AppsflyerDeveloperKey = appsflyerDeveloperKey;
        }

        #endregion C'tor

        #region Public Methods

        public event Action<AppsflyerConversionData> ResponseReceived;

        public abstract void RequestConversionData();

        /// <summary>
        /// Unregister has to get the same object to detach these handlers.
        /// </summary>
        public void Register(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        {
            appsflyerTrackerCallbacks.ConversionDataReceived += OnReceiveConversionData;
            appsflyerTrackerCallbacks.ConversionDataReceiveError += OnReceiveConversionDataError;
        }

        public void Unregister(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        {
            appsflyerTrackerCallbacks.ConversionDataReceived -= OnReceiveConversionData;
            appsflyerTrackerCallbacks.ConversionDataReceiveError -= OnReceiveConversionDataError;
        }

        public string GetAppsFlyerId()
        {
            return AppsFlyer.getAppsFlyerId();
        }

        public void TrackRichEvent(string eventName, Dictionary<string, string> eventData = null)
        {
            // A null map is replaced with an empty dictionary before it is passed to the SDK.
            if (eventData == null)
            {
                eventData = new Dictionary<string, string>();
            }
            AppsFlyer.trackRichEvent(eventName, eventData);
        }

        public void TrackEvent(string eventName, string eventValue)
        {
            AppsFlyer.trackEvent(eventName, eventValue);
        }

        #endregion Public Methods

        #region Private Methods

        private void OnReceiveConversionData(string rawConversionData)
        {
            // With no subscribers the response is dropped, not stored anywhere.
            if (ResponseReceived == null) return;

            // On success Error is null, so callers can tell outcomes apart by which of the two
            // fields is set.
            AppsflyerConversionData conversionData = new AppsflyerConversionData
            {
                RawConversionData = rawConversionData,
                Error = null
            };

            ResponseReceived(conversionData);
        }

        private void OnReceiveConversionDataError(string error)
        {
            if (ResponseReceived == null) return;

            // On failure RawConversionData is null and Error holds the SDK's message.
            AppsflyerConversionData conversionData = new AppsflyerConversionData
            {
                RawConversionData = null,
                Error = error
            };

            ResponseReceived(conversionData);
        }

        #endregion Private Methods
    }
}
