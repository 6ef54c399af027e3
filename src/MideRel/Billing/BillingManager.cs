/*
 * Coordinates store purchases between a billing engine, an optional pre-purchase handler and a
 * receipt verifier, and reports progress to subscribers through two events. Initialize must run
 * first: it stores the collaborators, subscribes to the engine's events, starts engine
 * initialization and races it against a coroutine timeout. A purchase is checked against the
 * product list the engine last reported, optionally passed through the pre-purchase flow, then
 * sent to the engine. When the engine reports PurchaseSuccessful, the receipt is verified and,
 * unless verification failed, the product is consumed. Product list updates verify and consume
 * owned products not listed as nonconsumable in the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.PrePurchase.Interfaces;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification;
using MideRel.Extensions;
using MideRel.Logs;
using MideRel.Utils;
using MideRel.Billing.Verification.Interfaces;
using UnityEngine;

namespace MideRel.Billing
{
    public class BillingManager : Interfaces.IBillingManager
    {
        private const string InitTimeoutMsgFormat = "Initialization timeout after {0} Seconds";
        private const string BillingInitializationErrorMsg = "Billing was not initialized successfully";
        private const string ValidVerifierErrorMsg = "Please pass a valid verifier";
        private const string NoAvailableProductsErrorMsg = "There is no available products to purchase or UpdateProductList was not called";
        private const string ProductNotAvailableErrorMsg = "The requested product is not available";
        private const float DefaultInitTimeoutSecs = 5;

        public event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;
        public event Action<PurchaseProgressEventArgs> ProductProgressUpdatedEvent;

        public IVerifier Verifier { get; set; }
        public bool IsBillingInitialized { get; protected set; }
        public List<StoreProductDetails> AvailableProducts { get; private set; }

        /// <summary>
        /// Maps an engine progress state to an extra step run after that state is forwarded to
        /// listeners; only PurchaseSuccessful has an entry, so every other state is only forwarded.
        /// </summary>
        private readonly IDictionary<PurchaseProgressStateType, Action<PurchaseProgressEventArgs>> _purchaseProgressActionsByState;

        /// <summary>
        /// Ids whose owned copies are skipped when a product list arrives; set by UpdateProductList
        /// and matched with List.Contains, which is case-sensitive.
        /// </summary>
        private List<string> _nonconsumableProductIds;
        private Action<InitializationCompleteEventArgs> _initCompleteCallback;
        /// <summary>
        /// Set once an initialization outcome is reported, which ends the timeout coroutine's loop
        /// so it does not also report a timeout.
        /// </summary>
        private bool _isInitComplete;

        protected IBillingEngine BillingEngine;
        protected IPrePurchaseHandler PrePurchaseHandler;

        public BillingManager()
        {
            _purchaseProgressActionsByState = new Dictionary<PurchaseProgressStateType, Action<PurchaseProgressEventArgs>>
            {
                        {PurchaseProgressStateType.PurchaseSuccessful, OnPurchaseSuccessful}
            };
        }

        protected void OnPurchaseSuccessful(PurchaseProgressEventArgs eventArgs)
        {
            JellyLog.Log(string.Format("Purchase successful, verifying: {0}", eventArgs));
            // The result comes back through HandleVerificationResult; with EditorVerifier and
            // LocalVerifier that callback has already run when this call returns.
            Verifier.Verify(eventArgs.TransactionProduct, HandleVerificationResult);
        }

        private void HandleVerificationResult(VerificationResult verificationResult)
        {
            JellyLog.Log(string.Format("Handling verification result: {0}", verificationResult));

            // The verifier's state, VerificationSuccess or VerificationError from EditorVerifier
            // and LocalVerifier, is reported as a progress state, so listeners see verification as
            // the next purchase step.
            var eventArgs = new PurchaseProgressEventArgs(verificationResult.VerificationState, verificationResult.VerifiedProduct, verificationResult.Error);
            FireProductProgressUpdatedEvent(eventArgs);

            // Any state other than VerificationError leads to consumption; a failed check leaves
            // the transaction unconsumed.
            if (verificationResult.VerificationState != PurchaseProgressStateType.VerificationError)
            {
                ConsumeProduct(verificationResult.VerifiedProduct);
            }
        }

        protected virtual void ConsumeProduct(TransactionProduct transactionProduct)
        {
            JellyLog.Log(string.Format("Consuming product: {0}", transactionProduct));
            BillingEngine.ConsumeProduct(transactionProduct);
        }

        public void Uninitialize()
        {
            ProductListUpdatedEvent = null;
            ProductProgressUpdatedEvent = null;
            BillingEngine.Uninitialize();
        }

        public void Initialize(IVerifier verifier, Action<InitializationCompleteEventArgs> initCompleteCallback, IBillingEngine billingEngine, IPrePurchaseHandler purchaseHandler = null, float initTimeoutSecs = DefaultInitTimeoutSecs)
        {
            // Only the verifier is null-checked, because every successful purchase and every owned
            // product from a list update goes through it.
            if (verifier == null)
            {
                throw new ArgumentNullException("verifier", ValidVerifierErrorMsg);
            }

            JellyLog.Log("Initializing billing manager");

            _initCompleteCallback = initCompleteCallback;
            BillingEngine = billingEngine;
            // Subscribing before BillingEngine.Initialize lets events the engine raises during or
            // right after initialization reach this manager.
            RegisterForEngineEvents();
            Verifier = verifier;
            PrePurchaseHandler = purchaseHandler;
            // Only the engine's success flag is passed on, so on an engine-reported failure the
            // callback gets an empty error message.
            BillingEngine.Initialize((args) =>
            {
                OnInitComplete(args.IsInitializedSuccessfully);
            });
            // The timeout runs as a Unity coroutine on a helper object, so Initialize returns at
            // once and the outcome arrives later through the callback.
            JBMonoHelper.HelperGameObject.StartCoroutine(StartInitializationTimeout(initTimeoutSecs));
        }

        private void OnInitComplete(bool isSuccessful, string errorMsg = "")
        {
            // Called for both the engine's answer and the timeout; clearing the callback
            // afterwards means the caller's callback is invoked at most once per Initialize.
            IsBillingInitialized = isSuccessful;
            _isInitComplete = true;

            JellyLog.Log(string.Format("Billing manager initialization complete: is successful: {0} \n{1}", isSuccessful, errorMsg));
            var args = new InitializationCompleteEventArgs(isSuccessful, errorMsg);
            _initCompleteCallback.SafeInvoke(args);
            _initCompleteCallback = null;
        }

        private IEnumerator StartInitializationTimeout(float timeoutSecs)
        {
            // Unscaled time ignores Time.timeScale, so a paused game with timeScale 0 still times
            // out; started at 12.0 s with the default 5 s, the deadline is 17.0 s, checked at the
            // end of each frame.
            var timeout = Time.unscaledTime + timeoutSecs;
            while (Time.unscaledTime < timeout && !_isInitComplete)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!_isInitComplete)
            {
                // With the default timeout this gives "Initialization timeout after 5 Seconds".
                var errorMsg = string.Format(InitTimeoutMsgFormat, timeoutSecs);
                OnInitComplete(false, errorMsg);
            }
        }

        protected void RegisterForEngineEvents()
        {
            BillingEngine.ProductListUpdatedEvent += BillingEngineOnProductListUpdatedEvent;
            BillingEngine.PurchaseProgressEvent += BillingEngineOnPurchaseProgressEvent;
        }

        private void BillingEngineOnProductListUpdatedEvent(ProductListUpdatedEventArgs productListUpdatedEventArgs)
        {
            HandleProductListUpdatedEvent(productListUpdatedEventArgs);
        }
        private void BillingEngineOnPurchaseProgressEvent(PurchaseProgressEventArgs eventArgs)
        {
            // Every engine state is forwarded first, so listeners see PurchaseSuccessful before
            // the verification state that follows it.
            FireProductProgressUpdatedEvent(eventArgs);
            if (_purchaseProgressActionsByState.ContainsKey(eventArgs.ProgressState))
            {
                var action = _purchaseProgressActionsByState[eventArgs.ProgressState];
                action.SafeInvoke(eventArgs);
            }
        }
        /// <summary>
        /// The nonconsumable ids are stored even when billing is not ready and replace any earlier
        /// list; a null list becomes empty so later Contains checks have a list to search.
        /// </summary>
        public void UpdateProductList(List<string> productIds, List<string> nonconsumableProductIds = null)
        {
            if (nonconsumableProductIds == null)
            {
                nonconsumableProductIds = new List<string>();
            }
            _nonconsumableProductIds = nonconsumableProductIds;
            if (!IsBillingInitialized)
            {
                // Without initialization the request never reaches the engine; a failed update is
                // handled locally as if the engine had sent it, so list listeners still get the
                // error.
                HandleProductListUpdatedEvent(new ProductListUpdatedEventArgs(false, null, null, BillingInitializationErrorMsg));
                return;
            }
            JellyLog.Log("Updating product list...");
            BillingEngine.UpdateProductsList(productIds);
        }

        public void PurchaseProduct(PurchaseRequest purchaseRequest)
        {
            // Validation uses AvailableProducts, so a product list must have arrived before any
            // purchase can start.
            var validation = ValidatePurchaseRequest(purchaseRequest.ProductId);
            if (validation.IsValid)
            {
                PrePurchaseProduct(purchaseRequest);
            }
            else
            {
                JellyLog.Log(string.Format("Failed purchase request: product {0}, error: {1}", purchaseRequest.ProductId, validation.Error));
                // A rejected request is reported as PurchaseError with empty transaction fields,
                // but it still carries the caller's ExtraData so listeners can match it to their
                // request.
                var transactionProduct = new TransactionProduct(purchaseRequest.ProductId, string.Empty, string.Empty, string.Empty, purchaseRequest.ExtraData);
                FireProductProgressUpdatedEvent(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseError, transactionProduct, validation.Error));
            }
        }

        private PurchaseValidation ValidatePurchaseRequest(string productId)
        {
            var isValid = true;
            var error = string.Empty;
            // The first failing check sets the error; before initialization, for example, the
            // message is the initialization error even if the product list is also empty.
            if (!IsBillingInitialized)
            {
                isValid = false;
                error = BillingInitializationErrorMsg;
            }
            else if (AvailableProducts.IsNullOrEmpty())
            {
                isValid = false;
                error = NoAvailableProductsErrorMsg;
            }
            else if (!IsInAvailableProducts(productId))
            {
                isValid = false;
                error = ProductNotAvailableErrorMsg;
            }

            var validation = new PurchaseValidation(isValid, error);
            return validation;
        }

        private bool IsInAvailableProducts(string productId)
        {
            foreach (var product in AvailableProducts)
            {
                // Case-insensitive match: a request for "gems_10" is accepted when the store lists
                // "Gems_10".
                if (product.ProductId.Equals(productId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private void PrePurchaseProduct(PurchaseRequest purchaseRequest)
        {
            if (PrePurchaseHandler == null)
            {
                // Without a handler the purchase goes straight to the engine with the shared empty
                // pre-purchase data.
                InternalPurchaseProduct(purchaseRequest, PrePurchase.Data.EmptyPrePurchaseData.EmptyData);
            }
            else
            {
                JellyLog.Log(string.Format("Starting pre purchasing product {0}", purchaseRequest.ProductId));
                // The purchase waits until the handler calls back, and the handler's data is
                // passed to the engine unchanged.
                PrePurchaseHandler.StartPrePurchaseFlow((arguments) =>
                {
                    InternalPurchaseProduct(purchaseRequest, arguments.PrePurchaseData);
                });
            }
        }

        private void InternalPurchaseProduct(PurchaseRequest purchaseRequest, PrePurchase.Data.AbstructPrePurchaseData prePurchaseData)
        {
            JellyLog.Log(string.Format("Purchasing product {0}", purchaseRequest.ProductId));
            var transactionProduct = new TransactionProduct(purchaseRequest.ProductId, null, null, null, purchaseRequest.ExtraData);
            // PurchaseStart is raised before the engine call, with null transaction fields because
            // no transaction exists yet.
            ProductProgressUpdatedEvent.SafeInvoke(new PurchaseProgressEventArgs(PurchaseProgressStateType.PurchaseStart, transactionProduct, string.Empty));
            BillingEngine.PurchaseProduct(purchaseRequest, prePurchaseData);
        }

        public void RestorePurchasedProducts()
        {
            BillingEngine.RestorePurchasedProducts();
        }

        protected void HandleProductListUpdatedEvent(ProductListUpdatedEventArgs eventArgs)
        {
            AvailableProducts = eventArgs.StoreProductDetailList;
            var productsToVerify = new List<TransactionProduct>();
            if (!eventArgs.UserOwnedProducts.IsNullOrEmpty())
            {
                foreach (var userOwnedProduct in eventArgs.UserOwnedProducts)
                {
                    // Owned products whose id is listed as nonconsumable, with exact case, are
                    // skipped; every other owned product is verified and consumed unless
                    // verification fails.
                    if (!_nonconsumableProductIds.Contains(userOwnedProduct.ProductId))
                    {
                        productsToVerify.Add(userOwnedProduct);
                    }
                }
            }
            // Called even with an empty list; with EditorVerifier and LocalVerifier the results
            // are handled before list listeners are notified below.
            VerifyMultipleProducts(productsToVerify);
            ProductListUpdatedEvent.SafeInvoke(eventArgs);
        }

        private void VerifyMultipleProducts(List<TransactionProduct> productsToVerify)
        {
            Verifier.VerifyMultiple(productsToVerify, VerificationCallback);
        }

        private void VerificationCallback(List<VerificationResult> verificationResults)
        {
            // Each result takes the same path as a single purchase, so it raises a progress event
            // and may consume the product.
            if (!verificationResults.IsNullOrEmpty())
            {
                foreach (var verificationResult in verificationResults)
                {
                    HandleVerificationResult(verificationResult);
                }
            }
        }

        protected void FireProductProgressUpdatedEvent(PurchaseProgressEventArgs eventArgs)
        {
            ProductProgressUpdatedEvent.SafeInvoke(eventArgs);
        }

        /// <summary>
        /// Outcome of ValidatePurchaseRequest: IsValid with an empty Error, or false with the
        /// message of the first failing check.
        /// </summary>
        private class PurchaseValidation
        {
            public PurchaseValidation(bool isValid, string error)
            {
                IsValid = isValid;
                Error = error;
            }

            public bool IsValid { get; private set; }
            public string Error { get; private set; }
        }
    }
}
