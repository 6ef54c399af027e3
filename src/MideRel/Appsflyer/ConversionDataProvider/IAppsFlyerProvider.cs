using System;
using System.Collections.Generic;

namespace MideRel.Appsflyer.ConversionDataProvider
{
    // Talks to the AppsFlyer SDK: conversion (install attribution) data, the device's AppsFlyer id and tracked events.
    public interface IAppsFlyerProvider
    {
        event Action<AppsflyerConversionData> ResponseReceived;

        void Register(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks);

        void Unregister(AppsFlyerTrackerCallbacks appsflyerTrackerCallbacks);

        string GetAppsFlyerId();

        void RequestConversionData();

        void TrackRichEvent(string eventName, Dictionary<string, string> eventData);

        void TrackEvent(string eventName, string eventValue);
    }
}
