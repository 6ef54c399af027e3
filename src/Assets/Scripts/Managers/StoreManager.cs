/*
 * Central static store that handles two purchase paths: real-money in-app purchases through a
 * billing manager, and in-game-currency package purchases settled by the meta server. A package
 * catalog built from the login response drives both paths. For an in-app purchase, IapPurchase
 * asks the server to start a transaction and OnStartTransactionCallback records the purchase as in
 * progress before handing it to the billing manager. Billing progress events then arrive in
 * OnProductProgressUpdatedEvent, which matches them to the in-progress entry by transaction id and
 * either redeems the cached verification response or cancels on the server. The in-progress list,
 * the response cache and the single trigger-data slots are shared by these callbacks, and Init
 * must run before any in-app purchase can succeed.
 */
using MideRel.Billing;
using BillingEventArgs = MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification.Interfaces;
using Analytics.Events.Objects;
using Assets.Scripts.Billing;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using MideRel.ServerComms.GameServerComms;
using Types;
using Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Managers
{
    public static class StoreManager
    {
        /// <summary>
        /// Set when IapPurchase accepts a request, and cleared when the start call fails or a
        /// terminal billing state removes the tracked transaction. While it is true, new
        /// IapPurchase calls are ignored.
        /// </summary>
        public static bool IsIapTransactionInProgress { get; private set; }
        
        public static event Action<InternalStorePackageData, BuyInnerPackageResponse, TriggeredByData> InnerStorePackageRedeemed;
        public static event Action<ProcessTransactionResponse> IapPackageRedeemed;
        public static event Action<BillingEventArgs.PurchaseProgressEventArgs, InprogressIAPTransactionData> InprogressIapTransactionUpdatedEvent;

        public static event Action InnerPackageRedeemError;
        public static event Action<PurchaseProgressStateType> IapPackageRedeemError;
        public static event Action BillingEngineInitialized;
        
        private static BillingManager _billingManager;
        /// <summary>
        /// Single slot holding the origin of the one in-app purchase allowed at a time; it is
        /// cleared when the transaction ends.
        /// </summary>
        private static TriggeredByData _currentIapTriggeredByData;
        /// <summary>
        /// Single slot shared by both internal purchase methods. Each call overwrites it, so
        /// overlapping purchases all report whichever trigger data was written last.
        /// </summary>
        private static TriggeredByData _currentInternalPurchaseTriggeredByData;
        
        /// <summary>
        /// Verification results keyed by transaction id, filled when verification succeeds and
        /// drained on consume success or consume error. Dictionary.Add throws if the same id is
        /// added again before it has been drained.
        /// </summary>
        private static readonly Dictionary<string, ProcessTransactionResponse> _transactionIdToProcessTransactionResponsesDictionary = new Dictionary<string, ProcessTransactionResponse>();
        /// <summary>
        /// Package catalog, unique by Id. It is used to build the billing product list, to resolve
        /// packages for in-progress transactions and to resolve redeemed internal packages.
        /// </summary>
        private static readonly List<BaseStorePackageData> _baseStorePackageDatas = new List<BaseStorePackageData>();
        /// <summary>
        /// One entry per transaction id for in-app purchases awaiting a terminal billing state.
        /// </summary>
        private static readonly List<InprogressIAPTransactionData> _inprogressIAPTransactionDatas = new List<InprogressIAPTransactionData>();
        
        public static BillingManager BillingManager
        {
            get { return _billingManager; }
        }

        public static bool IsBillingEngineSuccessfullyInitialized { get; private set; }
        
        /// <summary>
        /// Creates the billing manager once. It stays uninitialized until Init is called.
        /// </summary>
        static StoreManager()
        {
            _billingManager = new BillingManager();
        }
        
        /// <summary>
        /// Merges the login response's stores into one list in this order: coins, chests, IAP,
        /// special-offer packages, then the IAP data of promotional popups. Any null section is
        /// skipped. Duplicate ids are not removed here; AddStorePackageData removes them when the
        /// list is passed to Init.
        /// </summary>
        public static List<BaseStorePackageData> GetStorePackageData(LoginResponse loginResponse)
        {
            var baseStorePackages = new List<BaseStorePackageData>();
            if (loginResponse.CoinsStore != null)
            {
                baseStorePackages.AddRange(loginResponse.CoinsStore);
            }
            if (loginResponse.ChestsStore != null)
            {
                baseStorePackages.AddRange(loginResponse.ChestsStore);
            }
            if (loginResponse.IapStore != null)
            {
                baseStorePackages.AddRange(loginResponse.IapStore);
            }
            if (loginResponse.SpecialOffersStore != null && loginResponse.SpecialOffersStore.Packages != null)
            {
                baseStorePackages.AddRange(loginResponse.SpecialOffersStore.Packages);
            }

            if (loginResponse.PromotionalPopups != null)
            {
                // Keeps only popups that carry IAP data, so popups without a purchase add nothing
                // to the list.
                var promoPopupIapPackages = loginResponse.PromotionalPopups.Where(promoPoup => promoPoup.IapData != null).Select(promoPopup => promoPopup.IapData).ToArray();
                baseStorePackages.AddRange(promoPopupIapPackages);
            }
            
            return baseStorePackages;
        }

        /// <summary>
        /// Packages are added on every call, even when billing is already initialized. The method
        /// returns false in that case and skips all subscriptions. It returns true once
        /// initialization has been requested, and the result of that request arrives through
        /// InitCompleteCallback.
        /// </summary>
        public static bool Init(List<BaseStorePackageData> baseStorePackageDatas = null)
        {
            if (baseStorePackageDatas != null)
            {
                foreach (var baseStorePackageData in baseStorePackageDatas)
                {
                    AddStorePackageData(baseStorePackageData);
                }
            }

            if (_billingManager.IsBillingInitialized)
            {
                return false;
            }

            // Subscribing before Initialize means no progress event from the billing manager is
            // missed.
            _billingManager.ProductProgressUpdatedEvent += OnProductProgressUpdatedEvent;

            var verifier = GetVerifier();
            // GetVerifier always builds this verifier type, so the success handler is always
            // attached. It is what fills the response cache that consume events later read.
            var cobraBillingVerifier = verifier as CobraBillingVerifier;
            if (cobraBillingVerifier != null)
            {
                cobraBillingVerifier.OnProcessTransactionResponseSuccess += OnProcessTransactionResponseSuccess;
            }
            _billingManager.Initialize(verifier, InitCompleteCallback, GetBillingEngine());
            return true;
        }

        /// <summary>
        /// If OnStartTransactionCallback already tracks this transaction id, that entry is kept,
        /// including its balance flag set to false. Otherwise a new entry is created with the
        /// internal-purchase trigger data and with balance update enabled. The response is then
        /// cached for the consume step.
        /// </summary>
        private static void OnProcessTransactionResponseSuccess(ProcessTransactionResponse processTransactionResponse)
        {
            TryAddInProgressIapTransactionData(processTransactionResponse.InternalCode, processTransactionResponse.TransactionId, _currentInternalPurchaseTriggeredByData, true);
            _transactionIdToProcessTransactionResponsesDictionary.Add(processTransactionResponse.TransactionId, processTransactionResponse);
        }

        private static IBillingEngine GetBillingEngine()
        {
            var iapBillingEngineFactory = new IAPBillingEngineFactory();
            var billingEngine = iapBillingEngineFactory.CreatePlatformBillingEngine();
            return billingEngine;
        }

        private static IVerifier GetVerifier()
        {
            var verifier = new Assets.Scripts.Billing.CobraBillingVerifier();
            return verifier;
        }

        /// <summary>
        /// On failure, IsBillingEngineSuccessfullyInitialized stays false, so every later
        /// IapPurchase raises IapPackageRedeemError with PurchaseError. The method also proceeds
        /// only when a login response exists.
        /// </summary>
        private static void InitCompleteCallback(BillingEventArgs.InitializationCompleteEventArgs initializationCompleteEventArgs)
        {
            if (!initializationCompleteEventArgs.IsInitializedSuccessfully)
            {
                Debug.LogError("Couldn't initialize billing engine: " + initializationCompleteEventArgs.InitializationErrorMessage);
                return;
            }

            var loginResponse = MetaServerWrapper.LoginResponse;
            if (loginResponse == null)
            {
                Debug.LogError("InitCompleteCallback called but LoginResponse is null, cannot initialize IAP purchases");
                return;
            }

            // Only IapStorePackageData entries contribute, each through its ExternalCode. For
            // example, a catalog with a coins package and an IAP package whose ExternalCode is "x"
            // yields ["x"]. Packages added after this point are not passed to the billing manager
            // by this code.
            var iapProductList = _baseStorePackageDatas
                .Where(package => package as IapStorePackageData != null)
                .Select(iapPackage => (iapPackage as IapStorePackageData).ExternalCode).ToList();

            _billingManager.UpdateProductList(iapProductList);

            IsBillingEngineSuccessfullyInitialized = true;
            
            BillingEngineInitialized.SafeInvoke(true);
            
            Debug.Log("StoreManager.BillingEngine successfully initialized");
        }

        /// <summary>
        /// Adding a package whose Id is already in the catalog does nothing, so the first instance
        /// added wins.
        /// </summary>
        public static void AddStorePackageData(BaseStorePackageData baseStorePackageData)
        {
            var containsPackageData = _baseStorePackageDatas.Any(storePackageData => storePackageData.Id == baseStorePackageData.Id);

            if (containsPackageData)
            {
                return;
            }
            
            _baseStorePackageDatas.Add(baseStorePackageData);
        }
        
        /// <summary>
        /// Removes the first element equal to the argument under List.Remove's equality check. It
        /// does not match by Id the way AddStorePackageData does.
        /// </summary>
        public static void RemoveStorePackageData(BaseStorePackageData baseStorePackageData)
        {
            _baseStorePackageDatas.Remove(baseStorePackageData);
        }

        /// <summary>
        /// Checks run in this order: a verified network connection (otherwise a popup is shown),
        /// billing initialized (otherwise an error event is raised), then no transaction in
        /// progress (otherwise the call is silently dropped).
        /// </summary>
        public static void IapPurchase(string internalCode, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            if (InternetReachabilityVerifier.Instance.status != InternetReachabilityVerifier.Status.NetVerified)
            {
                PopupUtils.ShowNoInternetConnectionPopup();
                return;
            }

            if (!IsBillingEngineSuccessfullyInitialized)
            {
                IapPackageRedeemError.SafeInvoke(PurchaseProgressStateType.PurchaseError);
                return;
            }
            
            if (IsIapTransactionInProgress)
            {
                return;
            }

            // The flag is set before the server round trip, so a second tap while StartTransaction
            // is pending is ignored.
            IsIapTransactionInProgress = true;
            
            _currentIapTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);
            MetaServerWrapper.StartTransaction(internalCode, OnStartTransactionCallback);
        }

        /// <summary>
        /// Has no in-progress guard. The result is handled in OnBuyInnerPackageCallback, and
        /// autoUpdatePlayerData decides whether returned player data is applied.
        /// </summary>
        public static void InternalPurchase(InternalStorePackageData internalStorePackageData, bool autoUpdatePlayerData, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            _currentInternalPurchaseTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);
            MetaServerWrapper.BuyInnerPackage(internalStorePackageData, response => OnBuyInnerPackageCallback(response, autoUpdatePlayerData));
        }

        /// <summary>
        /// Follows the same flow as InternalPurchase, but goes through the special-offer server
        /// call.
        /// </summary>
        public static void InternalSpecialOfferPurchase(InternalStorePackageData internalStorePackageData, bool autoUpdatePlayerData, TriggeredByType triggeredByType, string triggeredByData = null)
        {
            _currentInternalPurchaseTriggeredByData = new TriggeredByData(triggeredByType, triggeredByData);
            MetaServerWrapper.BuySpecialOfferPackage(internalStorePackageData, response => OnBuyInnerPackageCallback(response, autoUpdatePlayerData));
        }

        /// <summary>
        /// When either the transport result or the server result is not OK, the in-progress flag
        /// and trigger data are reset and PurchaseError is raised, so the player can try again.
        /// </summary>
        private static void OnStartTransactionCallback(Response<StartTransactionResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                IsIapTransactionInProgress = false;
                _currentIapTriggeredByData = null;
                IapPackageRedeemError.SafeInvoke(PurchaseProgressStateType.PurchaseError);
                return;
            }
            
            // The entry is created with balance update off. Because
            // TryAddInProgressIapTransactionData skips existing transaction ids, the verifier's
            // later call cannot turn it on. As a result, a purchase started here does not apply
            // PlayerData when it is redeemed. The purchase continues even if no matching IAP
            // package is found and no entry is added.
            TryAddInProgressIapTransactionData(response.ResponseData.InternalCode, response.ResponseData.TransactionId, _currentIapTriggeredByData, false);
            
            // The transaction id travels with the purchase request. Progress events are matched
            // back by comparing TransactionProduct.ExtraInfo with this id.
            var purchaseRequest = new PurchaseRequest(response.ResponseData.ExternalCode, response.ResponseData.TransactionId);
            _billingManager.PurchaseProduct(purchaseRequest);
        }

        /// <summary>
        /// A failed cancel is ignored; only a successful one is logged.
        /// </summary>
        private static void OnCancelTransactionCompleteCallback(Response<BaseResponse> response)
        {
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                return;
            }
            
            Debug.LogFormat("Cancel transaction completed successfully");
        }

        private static void OnBuyInnerPackageCallback(Response<BuyInnerPackageResponse> response, bool updatePlayerData)
        {
            // A missing response or missing response data raises InnerPackageRedeemError and
            // clears the trigger data.
            if (response == null || response.ResponseData == null)
            {
                Debug.LogFormat("Player has insufficient resources to complete the purhcase");
                InnerPackageRedeemError.SafeInvoke();
                _currentInternalPurchaseTriggeredByData = null;
                return;
            }
            
            // ResponseData is known to be non-null here. A failure raises the error event only for
            // InsufficientResources. Other failures just clear the trigger data, without any
            // event.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                if (response.ResponseData.StatusCode == StatusCodeType.InsufficientResources)
                {
                    Debug.LogFormat("Player has insufficient resources to complete the purhcase", response.ResponseData.PackageId);
                    InnerPackageRedeemError.SafeInvoke();
                }
                _currentInternalPurchaseTriggeredByData = null;
                return;
            }
            
            // Player data is applied only when the caller asked for it, while items and chest
            // contents further down are always applied.
            if (response.ResponseData.PlayerData != null)
            {
                if (updatePlayerData)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.ResponseData.PlayerData);
                }
            }
            
            if (response.ResponseData.Items != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateArmoryItems(response.ResponseData.Items);
            }
            
            if (response.ResponseData.ChestData != null && response.ResponseData.ChestData.ChestData != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateByOpenChestMessage(response.ResponseData.ChestData.ChestData);
            }
            
            // The redeemed package is looked up by PackageId. If it is missing or is not an
            // internal package, subscribers receive null for it but still get the full response.
            var storePackageData = _baseStorePackageDatas.FirstOrDefault(x => x.Id == response.ResponseData.PackageId);

            InternalStorePackageData internalStorePackageData = null;
            if (storePackageData != null)
            {
                internalStorePackageData = storePackageData as InternalStorePackageData;
            }

            InnerStorePackageRedeemed.SafeInvoke(internalStorePackageData, response.ResponseData, _currentInternalPurchaseTriggeredByData);
            _currentInternalPurchaseTriggeredByData = null;
            Debug.LogFormat("Redeeming player with product: {0}", response.ResponseData.PackageId);
        }

        /// <summary>
        /// Redeems a verified in-app purchase. Player data is applied only when updateUserBalance
        /// is true; items and opened-chest contents are applied whenever present.
        /// IapPackageRedeemed is raised afterwards.
        /// </summary>
        private static void RedeemIapPackage(ProcessTransactionResponse response, bool updateUserBalance = true)
        {
            if (response.PlayerData != null)
            {
                if (updateUserBalance)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.PlayerData);
                }
            }
            
            if (response.Items != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateArmoryItems(response.Items);
            }
            
            if (response.ChestData != null && response.ChestData.ChestData != null)
            {
                PlayerMetaStateClientManager.ClientInstance.UpdateByOpenChestMessage(response.ChestData.ChestData);
            }
            
            IapPackageRedeemed.SafeInvoke(response);
            Debug.LogFormat("Redeeming player with product: {0}", response.InternalCode);
        }

        /// <summary>
        /// The duplicate check compares transaction ids, not internal codes. The package is found
        /// by matching internalCode against the catalog's Id. If that package is not an IAP
        /// package, nothing is tracked and an error is logged.
        /// </summary>
        private static void TryAddInProgressIapTransactionData(string internalCode, string transactionId, TriggeredByData triggeredByData, bool updateUserBalanceOnTransactionEnd)
        {
            var internalCodeExists = _inprogressIAPTransactionDatas.Any(x => x.TransactionId == transactionId);
            if (internalCodeExists)
            {
                return;
            }
            
            var storePackageData = _baseStorePackageDatas.FirstOrDefault(storePackage => storePackage.Id == internalCode);
            var iapStorePackageData = storePackageData as IapStorePackageData;

            if (iapStorePackageData == null)
            {
                Debug.LogErrorFormat("Unable to locate iapStorePackageData with InternalCode: {0}", internalCode);
                return;
            }

            var newInProgressIapTransactionData = new InprogressIAPTransactionData
            {
              IapStorePackageData = iapStorePackageData,
              TransactionId = transactionId,
              TriggeredByData = triggeredByData,
              UpdateUserBalanceOnTransactionEnd = updateUserBalanceOnTransactionEnd
            };
            _inprogressIAPTransactionDatas.Add(newInProgressIapTransactionData);
            // Also sets the global flag, so a transaction tracked only through the verifier path
            // blocks new IapPurchase calls until it ends.
            IsIapTransactionInProgress = true;
        }
        
        /// <summary>
        /// Clears the global flag and the trigger slot even if other entries remain in the list.
        /// </summary>
        private static void RemoveInProgressIapTransactionData(InprogressIAPTransactionData inProgressIapTransactionData)
        {
            _inprogressIAPTransactionDatas.Remove(inProgressIapTransactionData);
            _currentIapTriggeredByData = null;
            IsIapTransactionInProgress = false;
        }

        /// <summary>
        /// Subscribers are notified for every state before the switch runs, and they receive null
        /// data when no tracked transaction matches ExtraInfo.
        /// </summary>
        private static void OnProductProgressUpdatedEvent(BillingEventArgs.PurchaseProgressEventArgs purchaseProgressEventArgs)
        {
            var inProgressIapTransactionData =
                _inprogressIAPTransactionDatas.FirstOrDefault(inAppTransaction => inAppTransaction.TransactionId == purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
            
            InprogressIapTransactionUpdatedEvent.SafeInvoke(purchaseProgressEventArgs, inProgressIapTransactionData);
            
            switch (purchaseProgressEventArgs.ProgressState)
            {
                // InitiatePurchase, PurchaseAuth, PurchaseStart, PurchaseSuccessful and
                // VerificationSuccess are intermediate states that need no action; only terminal
                // states release the transaction.
                case PurchaseProgressStateType.InitiatePurchase:
                    break;
                
                case PurchaseProgressStateType.PurchaseAuth:
                    break;
                
                // On a terminal failure, the transaction is untracked, the error state is
                // forwarded, and the server transaction is cancelled when a transaction id is
                // present. The error, verification-error and verification-failed cases below
                // follow the same steps.
                case PurchaseProgressStateType.PurchaseCanceled:
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    if (!string.IsNullOrEmpty(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        MetaServerWrapper.CancelTransaction(purchaseProgressEventArgs.TransactionProduct, OnCancelTransactionCompleteCallback);
                    }
                    break;
                
                // The cached verification result is dropped without being redeemed, so a consume
                // error grants nothing.
                case PurchaseProgressStateType.PurchaseConsumeError:
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    if (_transactionIdToProcessTransactionResponsesDictionary.ContainsKey(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        _transactionIdToProcessTransactionResponsesDictionary.Remove(purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Tried to invoke PurchaseConsumeError but ProcessTransactionResponse.TranscactionId: {0} is not part of the dictionary", purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    break;
                
                case PurchaseProgressStateType.PurchaseConsumeSuccess:
                    // Untracking happens before redemption, so the in-progress flag is already
                    // false when IapPackageRedeemed subscribers run. The balance flag stored in
                    // the entry decides whether player data is applied.
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    if (_transactionIdToProcessTransactionResponsesDictionary.ContainsKey(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        var processTransactionResponse = _transactionIdToProcessTransactionResponsesDictionary[purchaseProgressEventArgs.TransactionProduct.ExtraInfo];
                        RedeemIapPackage(processTransactionResponse, inProgressIapTransactionData.UpdateUserBalanceOnTransactionEnd);
                        _transactionIdToProcessTransactionResponsesDictionary.Remove(purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Tried to invoke PurchaseConsumeSuccess but ProcessTransactionResponse.TranscactionId: {0} is not part of the dictionary", purchaseProgressEventArgs.TransactionProduct.ExtraInfo);
                    }
                    break;
                
                case PurchaseProgressStateType.PurchaseError:
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    if (!string.IsNullOrEmpty(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        MetaServerWrapper.CancelTransaction(purchaseProgressEventArgs.TransactionProduct, OnCancelTransactionCompleteCallback);
                    }
                    break;
                
                case PurchaseProgressStateType.PurchaseStart:
                    break;
                
                case PurchaseProgressStateType.PurchaseSuccessful:
                    break;
                
                case PurchaseProgressStateType.VerificationError:
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    if (!string.IsNullOrEmpty(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        MetaServerWrapper.CancelTransaction(purchaseProgressEventArgs.TransactionProduct, OnCancelTransactionCompleteCallback);
                    }
                    break;
                
                case PurchaseProgressStateType.VerificationServiceErrorIapFailed:
                case PurchaseProgressStateType.VerificationFailed:
                    RemoveInProgressIapTransactionData(inProgressIapTransactionData);
                    IapPackageRedeemError.SafeInvoke(purchaseProgressEventArgs.ProgressState);
                    if (!string.IsNullOrEmpty(purchaseProgressEventArgs.TransactionProduct.ExtraInfo))
                    {
                        MetaServerWrapper.CancelTransaction(purchaseProgressEventArgs.TransactionProduct, OnCancelTransactionCompleteCallback);
                    }
                    break;
                
                case PurchaseProgressStateType.VerificationSuccess:
                    break;
                
                // An unhandled state throws, so any new PurchaseProgressStateType value needs its
                // own case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
