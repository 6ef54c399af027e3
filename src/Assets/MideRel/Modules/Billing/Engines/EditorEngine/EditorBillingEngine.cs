/*
 * Simulates store responses locally, without any store connection. Initialization succeeds at
 * once, and each requested id becomes fake product details. A purchase immediately raises
 * PurchaseProgressEvent as successful, with a TransactionProduct built from fixed strings.
 * Consuming echoes the given transaction back as consumed, and restore does nothing. Every result
 * is raised synchronously inside the calling method, so listeners must be subscribed before the
 * call.
 */
using System;
using System.Collections.Generic;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Data;
using MideRel.Billing.ProductObject;

namespace MideRel.Billing.Engines.EditorEngine
{
    public class EditorBillingEngine : IBillingEngine
    {
        #region Events

        public event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;
        public event Action<PurchaseProgressEventArgs> PurchaseProgressEvent;

        #endregion

        #region IBillingService

        public void Initialize(Action<InitializationCompleteEventArgs> initCompleteCallback)
        {
            initCompleteCallback(new InitializationCompleteEventArgs(true, string.Empty));
        }

        public void Uninitialize()
        {
            // Nothing to do here
        }

        public void UpdateProductsList(List<string> productIds)
        {
            var products = new List<StoreProductDetails>();

            // A null productIds throws NullReferenceException here. Duplicate ids produce
            // duplicate entries, one per occurrence.
            foreach (string productId in productIds)
            {
                StoreProductDetails fakeProductDetails = StoreProductDetails.CreateFakeProductDetails(productId);
                products.Add(fakeProductDetails);
            }

            ProductListUpdatedEvent.SafeInvoke(new ProductListUpdatedEventArgs(true, null, products, string.Empty), true);
        }

        public void PurchaseProduct(PurchaseRequest purchaseRequest, AbstructPrePurchaseData prePurchaseData)
        {
            // The fixed strings sit where the IAP engines put the transaction id, signature and
            // receipt data. purchaseRequest.ExtraData goes into the last slot, where those engines
            // put the developer payload. prePurchaseData is not used.
            var transactionProduct = new TransactionProduct(
                purchaseRequest.ProductId,
                "Editor",
                "EditorReceiptSignature",
                "EditorReceiptData",
                purchaseRequest.ExtraData);

            // The success event is raised before PurchaseProduct returns, so the caller cannot
            // observe any in-progress state.
            PurchaseProgressEvent.SafeInvoke(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseSuccessful, transactionProduct, string.Empty), true);
        }

        public void ConsumeProduct(ProductObject.TransactionProduct transactionProduct)
        {
            PurchaseProgressEvent.SafeInvoke(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseConsumeSuccess, transactionProduct, string.Empty), true);
        }

        public void RestorePurchasedProducts()
        {
        }

        #endregion
    }
}
