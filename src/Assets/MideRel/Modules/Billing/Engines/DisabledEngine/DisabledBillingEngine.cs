/*
 * Stands in as a billing engine that does no store work. Initialization reports success at once,
 * and a product-list request raises ProductListUpdatedEvent with an empty list. Purchase, consume
 * and restore calls return without doing anything. Subscribing to PurchaseProgressEvent throws
 * NotSupportedException, while unsubscribing is accepted and ignored, so callers must not attach
 * purchase handlers. Creating an instance logs a warning.
 */
using System;
using System.Collections.Generic;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Data;
using UnityEngine;

namespace MideRel.Billing.Engines.DisabledEngine
{
    public class DisabledBillingEngine : IBillingEngine
    {
        #region Events

        public event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;

        /// <summary>
        /// The custom accessors have no backing field, so no handler is ever stored and this event
        /// can never be raised.
        /// </summary>
        public event Action<PurchaseProgressEventArgs> PurchaseProgressEvent
        {
            add => throw new NotSupportedException();
            remove
            {
                // Do nothing
            }
        }

        #endregion

        #region C'Tor

        public DisabledBillingEngine()
        {
            Debug.LogWarning("BillingEngine service is disabled");
        }

        #endregion

        #region IBillingService

        public void Initialize(Action<InitializationCompleteEventArgs> initCompleteCallback)
        {
            initCompleteCallback(new InitializationCompleteEventArgs(true, string.Empty));
        }

        public void Uninitialize()
        {
            // Do nothing
        }

        public void UpdateProductsList(List<string> productIds)
        {
            var products = new List<ProductObject.StoreProductDetails>();

            // The requested ids are never read. Listeners get a successful result with no
            // purchased list (null) and an empty product list.
            ProductListUpdatedEvent.SafeInvoke(new ProductListUpdatedEventArgs(true, null, products, string.Empty), true);
        }

        public void PurchaseProduct(PurchaseRequest purchaseRequest, AbstructPrePurchaseData prePurchaseData)
        {
            // Do nothing
        }

        public void ConsumeProduct(ProductObject.TransactionProduct transactionProduct)
        {
            // Do nothing
        }

        public void RestorePurchasedProducts()
        {
            // Do nothing
        }

        #endregion
    }
}
