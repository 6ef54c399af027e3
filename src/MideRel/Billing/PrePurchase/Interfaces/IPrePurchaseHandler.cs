using System;
using MideRel.Billing.BillingEventArgs;

namespace MideRel.Billing.PrePurchase.Interfaces
{
    // A step run before a purchase is sent to the store; it completes with the data the purchase then carries.
    public interface IPrePurchaseHandler
    {
        void StartPrePurchaseFlow(Action<PrePurchaseCompletedEventArgs> prePurchaseCompletedCallback);
    }
}
