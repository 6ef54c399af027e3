using System;
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    public event Action TrackerBecameReady;
    public event Action<string> ConversionDataReceived;
    public event Action<string> ConversionDataReceiveError;
    public event Action<string> DataValidationFinished;
    public event Action<string> DataValidationFinishedWithError;
    public event Action<string> AppOpenAttributionSucceeded;
    public event Action<string> AppOpenAttributionFailed;
    public event Action InAppBillingSucceeded;
    public event Action<string> InAppBillingFailed;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        TrackerBecameReady.SafeInvoke();
    }

    // These methods are called by iOS objective-c code as a result of 
    // IOS SDK methods defined in 
    // AppsFlyerTrackerCallbacks.mm
    public void didReceiveConversionData(string conversionData)
    {
        ConversionDataReceived.SafeInvoke(conversionData);
    }
    public void didReceiveConversionDataWithError(string error)
    {
        ConversionDataReceiveError.SafeInvoke(error);
    }
    public void didFinishValidateReceipt(string validateResult)
    {
        DataValidationFinished.SafeInvoke(validateResult);
    }
    public void didFinishValidateReceiptWithError(string error)
    {
        DataValidationFinishedWithError.SafeInvoke(error);
    }
    public void onAppOpenAttribution(string validateResult)
    {
        AppOpenAttributionSucceeded.SafeInvoke(validateResult);
    }
    public void onAppOpenAttributionFailure(string error)
    {
        AppOpenAttributionFailed.SafeInvoke(error);
    }

    // These methods are called by plugin from AppsFlyer Android SDK
    public void onInAppBillingSuccess()
    {
        InAppBillingSucceeded.SafeInvoke();
    }
    public void onInAppBillingFailure(string error)
    {
        InAppBillingFailed.SafeInvoke(error);
    }
}
