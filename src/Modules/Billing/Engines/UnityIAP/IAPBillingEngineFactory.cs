/*
 * Chooses the billing engine for the current deployment platform: the Google IAP engine on
 * Android, the iOS IAP engine on iOS, and the disabled engine on every other platform.
 */
using MideRel.Billing.Engines.DisabledEngine;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Engines.UnityIAP;
using MideRel.Utils;
using UnityEngine;

public class IAPBillingEngineFactory : IBillingEngineFactory
{

    #region IBillingEngineFactory

    public IBillingEngine CreatePlatformBillingEngine()
    {
        switch (TargetPlatformHelper.CurrentDeploymentPlatform)
        {
            case TargetPlatformType.Android:
                return new GoogleIAPBillingEngine();

            case TargetPlatformType.iOS:
                return new IosIAPBillingEngine();

            default:
                return new DisabledBillingEngine();
        }
    }

    #endregion
}
