/*
 * Provider used when AppsFlyer is turned off: every method does nothing, and GetAppsFlyerId
 * returns null. Subscribing to ResponseReceived throws NotSupportedException, so no handler can be
 * attached and no response is ever raised.
 */
using MideRel.Logs;
using System;
using System.Collections.Generic;

namespace MideRel.Appsflyer.ConversionDataProvider
{
    // Suggested interface method order:
    //	1) Event handlers
    //	2) Public methods
    //  3) Private methods
    public class DisabledAppsflyerProvider : IAppsFlyerProvider
    {
        #region C'tor

        public DisabledAppsflyerProvider()
        {
        }

        #endregion C'tor

        #region Public Methods

        public event Action<AppsflyerConversionData> ResponseReceived
        {
            // Any subscription throws, including the one made by AppsflyerManager.Initialize;
            // removing a handler does nothing.
            add { throw new NotSupportedException(); }
            remove { }
        }

        public void Register(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        { }

        public void Unregister(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks)
        { }

        public string GetAppsFlyerId()
        {
            return null;
        }

        public void RequestConversionData()
        { }

        public void TrackRichEvent(string eventName, Dictionary<string, string> eventData)
        { }

        public void TrackEvent(string eventName, string eventValue)
        { }

        #endregion Public Methods

        #region Private Methods

        #endregion Private Methods
    }
}
