using System;
using System.Collections.Generic;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Interfaces;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification.Interfaces;

namespace MideRel.Billing.Interfaces
{
    // In-app purchases over a store engine: the product list, purchases, their verification and consumption.
    public interface IBillingManager
    {
        event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;
        event Action<PurchaseProgressEventArgs> ProductProgressUpdatedEvent;

        IVerifier Verifier { get; set; }
        bool IsBillingInitialized { get; }
        List<StoreProductDetails> AvailableProducts { get; }

        void Initialize(IVerifier verifier, Action<InitializationCompleteEventArgs> initCompleteCallback, IBillingEngine billingEngine, IPrePurchaseHandler purchaseHandler = null, float initTimeoutSecs = 5);
        void Uninitialize();
        void UpdateProductList(List<string> productIds, List<string> nonconsumableProductIds = null);
        void PurchaseProduct(PurchaseRequest purchaseRequest);
        void RestorePurchasedProducts();
    }
}
