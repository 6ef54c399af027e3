// Plain stand-in for the AppsFlyer Unity SDK's AppsFlyer class (the attribution service is not reachable here): it
// keeps in memory what it is sent (keys, settings, events). Conversion data never arrives on its own: a test raises
// it with TestRaiseConversionData / TestRaiseConversionDataError, which call the callback object's named method as
// the SDK does (the GameObject named in loadConversionData).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    private static string _appsFlyerId;

    public static string TestDevKey { get; private set; }
    public static string TestAppId { get; private set; }
    public static bool TestIsDebug { get; private set; }
    public static bool TestCollectIMEI { get; private set; } = true;
    public static bool TestCollectAndroidID { get; private set; } = true;
    public static string[] TestConversionDataCallback { get; private set; }
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TestTrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void setAppsFlyerKey(string key) => TestDevKey = key;
    public static void setAppID(string appId) => TestAppId = appId;
    public static void setIsDebug(bool shouldEnable) => TestIsDebug = shouldEnable;
    public static void setCollectIMEI(bool shouldCollect) => TestCollectIMEI = shouldCollect;
    public static void setCollectAndroidID(bool shouldCollect) => TestCollectAndroidID = shouldCollect;

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        TestConversionDataCallback = new[] { callbackObject, callbackMethod, callbackFailedMethod };
    }

    public static string getAppsFlyerId()
    {
        return _appsFlyerId ??= DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "-" + new System.Random().Next(1000000, int.MaxValue);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        TestTrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>())));
    }

    public static void trackEvent(string eventName, string eventValue)
    {
        TestTrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string> { { "af_event_value", eventValue } }));
    }

    public static bool TestRaiseConversionData(string conversionDataJson) => RaiseCallback(1, conversionDataJson);

    public static bool TestRaiseConversionDataError(string error) => RaiseCallback(2, error);

    private static bool RaiseCallback(int which, string argument)
    {
        if (TestConversionDataCallback == null) return false;
        bool called = false;
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.gameObject.name == TestConversionDataCallback[0]))
        {
            var method = behaviour.GetType().GetMethod(TestConversionDataCallback[which], new[] { typeof(string) });
            if (method == null) continue;
            method.Invoke(behaviour, new object[] { argument });
            called = true;
        }
        return called;
    }

    public static void TestReset()
    {
        TestDevKey = TestAppId = null;
        TestIsDebug = false;
        TestCollectIMEI = TestCollectAndroidID = true;
        TestConversionDataCallback = null;
        TestTrackedEvents.Clear();
    }
}
