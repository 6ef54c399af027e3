using System;
using System.Collections.Generic;

namespace MideRel.Appsflyer
{
    // AppsFlyer for the game: initialize once, then ask for conversion data and track events.
    public interface IAppsflyerManager
    {
        bool IsInitialized { get; }

        string AppsflyerId { get; }

        void Initialize();

        void SendConversionDataRequest();

        void ProcessConversionData(Action<AppsflyerConversionData> callback);

        void TrackRichEvent(string eventName, Dictionary<string, string> eventData = null);

        void TrackEvent(string eventName, string eventValue);
    }
}
