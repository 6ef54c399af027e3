using System;
using System.Collections.Generic;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Data;
using MideRel.Billing.ProductObject;

namespace MideRel.Billing.Engines.Interfaces
{
    // One store's purchasing service, as the billing manager drives it.
    public interface IBillingEngine
    {
        event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;
        event Action<PurchaseProgressEventArgs> PurchaseProgressEvent;

        void Initialize(Action<InitializationCompleteEventArgs> initCompleteCallback);
        void Uninitialize();
        void UpdateProductsList(List<string> productIds);
        void PurchaseProduct(PurchaseRequest purchaseRequest, AbstructPrePurchaseData prePurchaseData);
        void ConsumeProduct(TransactionProduct transactionProduct);
        void RestorePurchasedProducts();
    }
}
