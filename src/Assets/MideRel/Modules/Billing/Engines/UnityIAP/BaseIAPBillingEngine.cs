/*
 * Connects Unity IAP to IBillingEngine, leaving store-specific subclasses only the job of turning
 * a Product and its receipt into a TransactionProduct. Initialize just reports success; the store
 * is actually started by UpdateProductsList, which calls UnityPurchasing.Initialize with this
 * instance as listener. OnInitialized keeps the controller, records the transaction ids of
 * products that already have receipts, and raises ProductListUpdatedEvent with those transactions
 * and all product details. ProcessPurchase reports each new transaction once and leaves it pending
 * until ConsumeProduct confirms it. PurchaseProduct and ConsumeProduct need OnInitialized to have
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideRel.Utils;
using MideRel.Extensions;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Data;
using UnityEngine;
using UnityEngine.Purchasing;

namespace MideRel.Billing.Engines.UnityIAP
{
    public abstract class BaseIAPBillingEngine : IBillingEngine, IStoreListener
    {
        #region Activity Flags

        /// <summary>
        /// This stays null until OnInitialized. PurchaseProduct and ConsumeProduct dereference it,
        /// so calling them earlier throws NullReferenceException.
        /// </summary>
        private IStoreController _storeController;

        #endregion // Activity Flags

        #region Events

        public event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;
        public event Action<PurchaseProgressEventArgs> PurchaseProgressEvent;

        #endregion

        /// <summary>
        /// Holds the transaction ids of products that already had receipts when the store
        /// initialized. It is replaced on every OnInitialized. ProcessPurchase raises no event for
        /// any id in this list.
        /// </summary>
        public List<string> _transactionIdsReportedAsOwned;
        /// <summary>
        /// Holds the ids already reported as PurchaseSuccessful and not yet consumed. This makes
        /// ProcessPurchase raise the success event at most once per id until ConsumeProduct removes
        /// it.
        /// </summary>
        private readonly List<string> _transactionIdsReportedAsSuccessful = new List<string>();

        #region C'Tor

        protected BaseIAPBillingEngine()
        {

        }

        #endregion

        #region IBillingService

        public void PurchaseProduct(PurchaseRequest purchaseRequest, AbstructPrePurchaseData prePurchaseData)
        {
            // prePurchaseData is not used. The outcome arrives later through ProcessPurchase or
            // OnPurchaseFailed.
            _storeController.InitiatePurchase(purchaseRequest.ProductId, purchaseRequest.ExtraData);
        }

        public void UpdateProductsList(List<string> productIds)
        {
            // Each call builds a fresh configuration and initializes Unity IAP again. Every id is
            // registered as Consumable whatever it represents, which is why purchases are held as
            // pending and later confirmed in ConsumeProduct.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (string productId in productIds)
            {
                builder.AddProduct(productId, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        public void RestorePurchasedProducts()
        {
        }

        public void Initialize(Action<InitializationCompleteEventArgs> initCompleteCallback)
        {
            // This does not touch the store, which starts only when UpdateProductsList is called.
            initCompleteCallback.SafeInvoke(new InitializationCompleteEventArgs(true, string.Empty), true);

        }

        public void ConsumeProduct(ProductObject.TransactionProduct transactionProduct)
        {
            // Finds the controller product by the TransactionProduct's ProductId, which the
            // subclasses fill with the store-specific id, and confirms its pending purchase.
            // Consume success is then raised without any further check.
            _storeController.ConfirmPendingPurchase(_storeController.products.WithStoreSpecificID(transactionProduct.ProductId));
            PurchaseProgressEvent.SafeInvoke(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseConsumeSuccess, transactionProduct, string.Empty), true);
            // Forgetting the id after consuming allows a later ProcessPurchase with the same
            // transaction id to be reported again.
            _transactionIdsReportedAsSuccessful.Remove(transactionProduct.TransactionId);
        }

        #endregion
        
        public void Uninitialize()
        {
            // Nothing to do here
        }

        #region IStoreListener

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            // The context carries the enum name. For example, UserCancelled yields
            // PurchaseCanceled with context "UserCancelled".
            PurchaseProgressStateType failureReason = ConvertFailureReason(reason);
            var transactionProduct = UnityProductToTransactionProduct(product);
            string context = reason.ToString();

            PurchaseProgressEvent.SafeInvoke(new PurchaseProgressEventArgs(failureReason, transactionProduct, context), true);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            // Owned ids are checked first: a transaction recorded at initialization raises
            // nothing. Any other transaction is reported only if it is not already in the reported
            // list.
            if (!_transactionIdsReportedAsOwned.IsNullOrEmpty() 
                && _transactionIdsReportedAsOwned.Contains(e.purchasedProduct.transactionID))
            {
                // this is a known receipt - don't do anything
            }
            else
            {
                if (!_transactionIdsReportedAsSuccessful.Contains(e.purchasedProduct.transactionID))
                {
                    PurchaseProgressEvent.SafeInvoke(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseSuccessful, UnityProductToTransactionProduct(e.purchasedProduct), string.Empty), true);
                    _transactionIdsReportedAsSuccessful.Add(e.purchasedProduct.transactionID);
                }
            }

            // Every path returns Pending, so each transaction, including the owned ones, stays
            // unconfirmed until ConsumeProduct calls ConfirmPendingPurchase.
            return PurchaseProcessingResult.Pending;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Failure goes out through the product-list event, with null lists and the reason's
            // name as context. _storeController stays unset.
            ProductListUpdatedEvent.SafeInvoke(new ProductListUpdatedEventArgs(false, null, null, error.ToString()), true);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            _storeController = controller;

            // Products with a receipt count as already purchased. Their transaction ids become
            // _transactionIdsReportedAsOwned below.
            List<Product> purchasedProducts = controller.products.all.Where(product => product.hasReceipt).ToList();
            IEnumerable<ProductObject.TransactionProduct> purchasedTransactionProducts = purchasedProducts.Select(product => UnityProductToTransactionProduct(product));
            // These sequences are lazy and are only materialized by ToList when the event
            // arguments are built. The price is passed both as the decimal's ToString and as the
            // store's localized price string.
            IEnumerable<ProductObject.StoreProductDetails> products = controller.products.all.Select(product =>
                                                                                          new ProductObject.StoreProductDetails(
                                                                                              product.definition.id,
                                                                                              product.metadata.localizedTitle,
                                                                                              product.metadata.localizedDescription,
                                                                                              product.metadata.localizedPrice.ToString(),
                                                                                              product.metadata.isoCurrencyCode,
                                                                                              product.metadata.localizedPriceString));
            _transactionIdsReportedAsOwned = purchasedProducts.Select(product => product.transactionID)
                                                              .ToList();

            ProductListUpdatedEvent.SafeInvoke(
                new ProductListUpdatedEventArgs(
                    true,
                    purchasedTransactionProducts.ToList(), 
                    products.ToList(), 
                    string.Empty),
                true);
        }

        #endregion //IStoreListener

        #region Protected members

        /// <summary>
        /// Called for successful, failed and already-owned products. Each subclass parses its
        /// platform's receipt layout.
        /// </summary>
        protected abstract ProductObject.TransactionProduct UnityProductToTransactionProduct(Product product);

        private PurchaseProgressStateType ConvertFailureReason(PurchaseFailureReason reason)
        {
            // PaymentDeclined, ProductUnavailable, Unknown and any reason not listed map to
            // PurchaseError.
            switch (reason)
            {
                case PurchaseFailureReason.UserCancelled:
                    return PurchaseProgressStateType.PurchaseCanceled;
                case PurchaseFailureReason.SignatureInvalid:
                    return PurchaseProgressStateType.VerificationError;
                case PurchaseFailureReason.PaymentDeclined:
                case PurchaseFailureReason.ProductUnavailable:
                case PurchaseFailureReason.Unknown:
                default:
                    return PurchaseProgressStateType.PurchaseError;
            }
        }

        #endregion
    }
}
