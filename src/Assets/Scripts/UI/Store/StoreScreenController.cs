/*
 * Runs the store screen. It builds a StoreModel from the login response, listens to billing and
 * package-redeem events from StoreManager, and sends purchase requests raised by the model to the
 * matching purchase call. OnItemPurchaseRequested checks the player's balance, shows a
 * confirmation or not-enough popup depending on the item type, and saves the request in
 * _purchasePackageRequest. The redeem handlers then use that saved request to update balances,
 * refresh the stores, open the chest unlock UI or play a balance animation. Player data from a
 * redeem response is held in _newPlayerData until the balance animation ends and is then pushed to
 * the player state. OnViewDestroyed removes the subscriptions made in the constructor and
 * OnViewStarted; the BillingEngineInitialized handler removes itself instead.
 */
using System;
using System.Collections.Generic;
using Analytics.Events.Objects;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Leaderboards;
using Cobra.Scripts.UI.Store.DataTypes;
using MideRel.Billing;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.ProductObject;
using Types;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    public class StoreScreenController : BaseScreenController
    {
        private List<StoreProductDetails> _billingProducts;
        /// <summary>
        /// Holds the latest request passed to OnItemPurchaseRequested. It is never reset here, so
        /// every later redeem handler reads whichever request came last.
        /// </summary>
        private StorePackagePurchaseRequest _purchasePackageRequest;
        /// <summary>
        /// Holds the player data from the last valid redeem response. PlaySuccessPurchaseAnimation
        /// reads it for the target balance, and it is pushed to the player state when the animation
        /// ends.
        /// </summary>
        private PlayerData _newPlayerData;

        public StoreScreenController(StoreScreenView view) : base(view)
        {
            View = view;

            // The StoreManager events are subscribed in the constructor, before the view starts,
            // so redeem results are handled even if they arrive early.
            StoreManager.BillingManager.ProductListUpdatedEvent += OnBillingProductListUpdated;
            StoreManager.InnerStorePackageRedeemed += OnInnerStorePackageRedeemed;
            StoreManager.IapPackageRedeemed += OnExternalStorePackageRedeemed;
            StoreManager.InnerPackageRedeemError += OnInnerPackageRedeemError;
            StoreManager.IapPackageRedeemError += OnIapPackageRedeemError;

            // The model must exist before SetupGemsItems runs, because that method looks up items
            // in Model.GemsStore.
            Model = new StoreModel(MetaServerWrapper.LoginResponse);

            // If billing is already up, gem prices are filled in now. Otherwise they wait for the
            // initialization event.
            if (StoreManager.IsBillingEngineSuccessfullyInitialized)
            {
                SetupGemsItems(StoreManager.BillingManager.AvailableProducts);
            }
            else
            {
                // Removing the handler before adding it keeps it from being subscribed twice.
                StoreManager.BillingEngineInitialized -= OnBillingEngineInitialized;
                StoreManager.BillingEngineInitialized += OnBillingEngineInitialized;
            }
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes itself, fills in gem prices and reapplies the model
        /// with true, because billing is now known to be ready.
        /// </summary>
        private void OnBillingEngineInitialized()
        {
            StoreManager.BillingEngineInitialized -= OnBillingEngineInitialized;
            SetupGemsItems(StoreManager.BillingManager.AvailableProducts);
            View.ApplyModel(Model, true);
        }

        protected override void OnViewStarted()
        {
            base.OnViewStarted();
            // The second argument tells the view whether billing is ready, which matches what the
            // constructor checked.
            View.ApplyModel(Model, StoreManager.IsBillingEngineSuccessfullyInitialized);

            // The model's purchase event and the top-bar events are hooked here, not in the
            // constructor, so they only fire once the view exists.
            Model.ItemPurchaseRequested += OnItemPurchaseRequested;
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeMetaScreen;
            MonoSingleton<MetaTopBarUIManager>.instance.ScrollToShopRequested += OnScrollToShopRequested;

            PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated += OnSpecialOffersStoreDataUpdated;
        }

        private void OnScrollToShopRequested(StoreItemType storeType)
        {
            View.ScrollToShopType(storeType);
        }

        protected override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            // The singletons and billing manager are null-checked because they may already be gone
            // when the view is torn down; the static StoreManager events are removed
            // unconditionally.
            if (MonoSingleton<MetaTopBarUIManager>.instance != null)
            {
                MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeMetaScreen;
                MonoSingleton<MetaTopBarUIManager>.instance.ScrollToShopRequested -= OnScrollToShopRequested;
            }

            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManager.ClientInstance.SpecialOffersStoreDataUpdated -= OnSpecialOffersStoreDataUpdated;
            }

            if (StoreManager.BillingManager != null)
            {
                StoreManager.BillingManager.ProductListUpdatedEvent -= OnBillingProductListUpdated;
            }

            StoreManager.InnerStorePackageRedeemed -= OnInnerStorePackageRedeemed;
            StoreManager.InnerPackageRedeemError -= OnInnerPackageRedeemError;
            StoreManager.IapPackageRedeemed -= OnExternalStorePackageRedeemed;
            StoreManager.IapPackageRedeemError -= OnIapPackageRedeemError;

            if (Model != null)
            {
                Model.ItemPurchaseRequested -= OnItemPurchaseRequested;
            }
        }

        private void OnChangeMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData, ScreenNavigationData navigationData)
        {
            // Computed before the branch but used only when the store screen is the target.
            var navigateToStore = GetNavigateToStore(navigationData);
            if (metaScreenType == MetaScreenType.Store)
            {
                if (Model != null)
                {
                    // Ability and chest items are refreshed every time the store is entered,
                    // before the view is shown.
                    Model.RefreshAbilityItems();
                    Model.RefreshChestItems();
                }

                View.Show(TutorialFlowManager.IsTutorialActive, navigateToStore);
            }
            else
            {
                View.Hide();
            }
        }

        /// <summary>
        /// Works out which store section to open from navigation data. Null data gives None. A
        /// PromoPopup trigger maps its redirection: CoinStore to Coins, GemsStore to Gems,
        /// SpecialOffersStore to Ability, and anything else to None. Any other trigger must carry
        /// BaseOpenStoreNavigationData, whose StoreTypeToOpen is returned; otherwise the result is
        /// None.
        /// </summary>
        private StoreItemType GetNavigateToStore(ScreenNavigationData navigationData)
        {
            if (navigationData == null)
            {
                return StoreItemType.None;
            }

            if (navigationData.Trigger == NavigationTrigger.PromoPopup)
            {
                var promoPopupNavigationData = navigationData as PromoPopupNavigationData;
                if (promoPopupNavigationData == null)
                {
                    return StoreItemType.None;
                }

                switch (promoPopupNavigationData.TargetRedirection)
                {
                    case InGameRedirectionType.CoinStore:
                        return StoreItemType.Coins;
                    case InGameRedirectionType.GemsStore:
                        return StoreItemType.Gems;
                    case InGameRedirectionType.SpecialOffersStore:
                        return StoreItemType.Ability;
                    default:
                        return StoreItemType.None;
                }
            }

            var baseOpenStoreNavigationData = navigationData as BaseOpenStoreNavigationData;
            if (baseOpenStoreNavigationData == null)
            {
                return StoreItemType.None;
            }

            return baseOpenStoreNavigationData.StoreTypeToOpen;
        }

        private BalanceUI BalanceUi
        {
            get { return MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi; }
        }

        public StoreModel Model { get; private set; }
        private StoreScreenView View { get; set; }

        /// <summary>
        /// Decides how a purchase proceeds. An item the player cannot afford stops at the
        /// not-enough popup, except chests, which still open their popup and defer the check to its
        /// confirm button. Abilities skip confirmation, coins get a confirmation popup showing
        /// amount and price, chests get the chest popup, and every other type is bought directly.
        /// For example, with 100 gems and a 250-gem chest, the chest popup opens with the
        /// not-enough price colour, and confirming shows "Not enough gems!".
        /// </summary>
        private void OnItemPurchaseRequested(StorePackagePurchaseRequest purchaseRequest)
        {
            if (purchaseRequest == null)
            {
                Debug.LogError("Can't purchase item. Received item is null");
                return;
            }

            // Stored before the affordability check, so a refused request still replaces the
            // previous one.
            _purchasePackageRequest = purchaseRequest;
            var purchasedModel = _purchasePackageRequest.ItemModel;

            // Items priced in Iap always pass this check.
            bool hasEnoughResource = HasEnoughResource(purchasedModel.CurrencyType, purchasedModel.Price);
            if (!hasEnoughResource)
            {
                if (purchasedModel.ItemType != StoreItemType.Chest)
                {
                    ShowHasNotEnoughResourcePopup(purchasedModel.CurrencyType);
                    return;
                }
            }

            if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Ability)
            {
                ContinuePurchaseItem(purchasedModel);
                return;
            }

            if (purchasedModel.ItemType == StoreItemType.Coins)
            {
                var model = (StoreCoinsItemModel) purchasedModel;
                View.ConfirmCoinsPurchasePopup.Show(model.Amount, model.Price, () =>
                {
                    ContinuePurchaseItem(purchasedModel);
                });
                return;
            }

            if (purchasedModel.ItemType == StoreItemType.Chest)
            {
                var chestModel = (StoreChestItemModel) purchasedModel;
                View.GetChestPopup.Show(chestModel, hasEnoughResource, () =>
                {
                    // hasEnoughResource was captured when the request was made; it is not checked
                    // again when the button is pressed.
                    if (!hasEnoughResource) {
                        ShowHasNotEnoughResourcePopup(purchasedModel.CurrencyType);
                        return;
                    }

                    ContinuePurchaseItem(purchasedModel);
                });
                return;
            }

            ContinuePurchaseItem(purchasedModel);
        }

        /// <summary>
        /// Sends the item to its purchase call by ItemType. Each cast assumes the model's class
        /// matches its ItemType, and types outside the four listed cases do nothing.
        /// </summary>
        private void ContinuePurchaseItem(BaseStoreItemModel itemForPurchase)
        {
            if (itemForPurchase == null)
            {
                return;
            }

            var type = itemForPurchase.ItemType;
            switch (type)
            {
                case StoreItemType.Gems:
                    var gemsItemModel = (StoreGemsItemModel)itemForPurchase;
                    TryPurchaseGems(gemsItemModel);
                    break;
                case StoreItemType.Ability:
                    var abilityItemModel = (StoreAbilityItemModel)itemForPurchase;
                    TryPurchaseAbilityUpdate(abilityItemModel);
                    break;
                case StoreItemType.Coins:
                    var coinsItemModel = (StoreCoinsItemModel)itemForPurchase;
                    TryPurchaseCoins(coinsItemModel);
                    break;
                case StoreItemType.Chest:
                    var chestItemModel = (StoreChestItemModel)itemForPurchase;
                    TryPurchaseChest(chestItemModel);
                    break;
            }
        }

        private void TryPurchaseGems(StoreGemsItemModel gemsItemModel)
        {
            // Gems go through the in-app purchase path using the item Id. The result comes back
            // through OnExternalStorePackageRedeemed or OnIapPackageRedeemError.
            StoreManager.IapPurchase(gemsItemModel.Id, TriggeredByType.Store);
        }

        private void TryPurchaseCoins(StoreCoinsItemModel coinsItemModel)
        {
            // Coins and chests both use InternalPurchase and differ only in the boolean argument.
            // Results arrive through OnInnerStorePackageRedeemed or OnInnerPackageRedeemError.
            StoreManager.InternalPurchase(coinsItemModel.SourceServerPackage, false, TriggeredByType.Store);
        }

        private void TryPurchaseChest(StoreChestItemModel chestItemModel)
        {
            StoreManager.InternalPurchase(chestItemModel.SourceServerPackage, true, TriggeredByType.Store);
        }

        private void TryPurchaseAbilityUpdate(StoreAbilityItemModel abilityItemModel)
        {
            StoreManager.InternalSpecialOfferPurchase(abilityItemModel.SourceServerPackage, true, TriggeredByType.Store);
        }

        /// <summary>
        /// Compares the current balance with the price. For example, 80 cash against a price of 100
        /// returns false. Iap and any unlisted currency return true.
        /// </summary>
        private bool HasEnoughResource(StoreItemCurrencyType currencyType, float requiredAmount)
        {
            switch (currencyType)
            {
                case StoreItemCurrencyType.Cash:
                    return PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash >= requiredAmount;
                case StoreItemCurrencyType.Gems:
                    return PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= requiredAmount;
                case StoreItemCurrencyType.Iap:
                    return true;
            }

            return true;
        }

        private void ShowHasNotEnoughResourcePopup(StoreItemCurrencyType currencyType)
        {
            // Uses the lowercased enum name, so Gems gives "Not enough gems!".
            string title = String.Format("Not enough {0}!", currencyType.ToString().ToLower());
            string message = String.Format("You ran out of {0}, visit the shop to get more", currencyType.ToString().ToLower());

            View.NotEnoughResourcePopup.Show(title, message, () =>
            {
                // Confirming scrolls to the section that sells the missing currency: Cash goes to
                // Coins and Gems goes to Gems. Other currencies do not scroll.
                switch (currencyType)
                {
                    case StoreItemCurrencyType.Cash:
                        View.ScrollToShopType(StoreItemType.Coins);
                        break;
                    case StoreItemCurrencyType.Gems:
                        View.ScrollToShopType(StoreItemType.Gems);
                        break;
                }
            });
        }

        private void OnSpecialOffersStoreDataUpdated(SpecialOffersStoreData specialOfferData)
        {
        }

        private void OnBillingProductListUpdated(ProductListUpdatedEventArgs e)
        {
            // Product list updates from billing rerun the price setup, so gem prices follow the
            // latest list.
            SetupGemsItems(e.StoreProductDetailList);
        }

        /// <summary>
        /// Matches each billing product to a gem item by ProductId and the item's external id, then
        /// copies the store's price, currency code and formatted price onto it. A product with no
        /// matching item is logged and skipped. Gem items with no product keep their previous
        /// price.
        /// </summary>
        private void SetupGemsItems(List<StoreProductDetails> availableProducts)
        {
            if (availableProducts == null)
            {
                Debug.LogWarning("Got a null list of products");
                return;
            }

            for (var i = 0; i < availableProducts.Count; i++)
            {
                var product = availableProducts[i];
                var gemItem = Model.GemsStore.GetItemByExternalId(product.ProductId) as StoreGemsItemModel;
                if (gemItem == null)
                {
                    Debug.LogErrorFormat("GemsStore does not contain a product for ExternalCode: {0}", product.ProductId);
                    continue;
                }

                gemItem.SetExternalStorePrice(product.Price, product.PriceCurrencyCode, product.FormattedPrice);
            }
        }

        private void OnExternalStorePackageRedeemed(ProcessTransactionResponse response)
        {
            // The stores are refreshed before the response is checked, so this also happens for an
            // invalid response.
            Model.RefreshAllStores();

            if (response == null || !response.IsOk)
            {
                Debug.LogError("Store::External Package Redeemed: response is invalid");
                return;
            }

            // The new player data is only held here. It reaches the player state when the balance
            // animation ends.
            _newPlayerData = response.PlayerData;
            if (_purchasePackageRequest == null)
            {
                Debug.LogError("Store::External Package Redeemed: purchase package request isn't set");
                return;
            }

            PlaySuccessPurchaseAnimation(_purchasePackageRequest.ViewPosition, _purchasePackageRequest.ItemModel.ItemType);
        }

        /// <summary>
        /// Applies the result of a coin, chest or ability purchase. Without a saved request, it
        /// refreshes the stores and pushes the new player data at once, because no animation will
        /// do it. With a request, it copies only the spent currency now, refreshes abilities and
        /// their price, opens the chest unlock UI for chests, and otherwise plays the balance
        /// animation.
        /// </summary>
        private void OnInnerStorePackageRedeemed(InternalStorePackageData internalStorePackageData, BuyInnerPackageResponse response, TriggeredByData triggeredByData)
        {
            if (response == null || !response.IsOk)
            {
                Debug.LogError("Store::Inner Package Redeemed: response is invalid");
                return;
            }

            _newPlayerData = response.PlayerData;

            if (_purchasePackageRequest == null)
            {
                Model.RefreshAllStores();

                if (_newPlayerData != null)
                {
                    PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);
                }

                Debug.LogError("Store::Inner Package Redeemed: purchase package request isn't set");
                return;
            }

            switch (_purchasePackageRequest.ItemModel.CurrencyType)
            {
                case StoreItemCurrencyType.Cash:

                    // Only the balance that paid for the item is updated here. For example, for an
                    // item priced in Gems only Gems is copied; the rest of _newPlayerData is
                    // applied when the animation ends.
                    PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash = _newPlayerData.Cash;
                    break;
                case StoreItemCurrencyType.Gems:
                    PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems = _newPlayerData.Gems;
                    break;
            }

            if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Ability)
            {
                // The ability's price is replaced with the new price from the server after a
                // purchase.
                Model.AbilitiesStore.RefreshData();
                _purchasePackageRequest.ItemModel.SetNewPrice(response.NewPrice);
            }

            // Chests return here, so they get the unlock UI instead of the balance animation.
            if (_purchasePackageRequest.ItemModel.ItemType == StoreItemType.Chest) {
                Model.RefreshAllStores();
                ProccedChestPackage(response.ChestData);
                return;
            }

            PlaySuccessPurchaseAnimation(_purchasePackageRequest.ViewPosition, _purchasePackageRequest.ItemModel.ItemType);
        }

        /// <summary>
        /// Shows nothing when either the claim data or its inner chest data is null.
        /// </summary>
        private void ProccedChestPackage(ClaimChestData chestData) {
            if (chestData == null || chestData.ChestData == null) {
                return;
            }

            ChestUnlockUi.Show(chestData.ChestData);
        }

        private void OnInnerPackageRedeemError()
        {
            var request = new BasicTextPopupRequest("Redeem package error", "Error has occured. Please retry redeem the package", PopupButtonType.Confirm, "RedeemPackageError");
            PopupManager.ShowPopup(request);
        }

        /// <summary>
        /// Canceled purchases show nothing. Every other failure state shows the same retry popup as
        /// an internal-purchase error.
        /// </summary>
        private void OnIapPackageRedeemError(MideRel.Billing.Misc.PurchaseProgressStateType purchaseState)
        {
            if (purchaseState == MideRel.Billing.Misc.PurchaseProgressStateType.PurchaseCanceled)
            {
                return;
            }

            var request = new BasicTextPopupRequest("Redeem package error", "Error has occured. Please retry redeem the package", PopupButtonType.Confirm, "RedeemPackageError");
            PopupManager.ShowPopup(request);
        }

        /// <summary>
        /// Waits until the METASTORE additive scene is loaded, then plays an animation toward the
        /// new balance: Cash for coins and Gems for gems. No animation is started for other item
        /// types. The end handler is removed before being added, so it is never registered twice.
        /// </summary>
        private void PlaySuccessPurchaseAnimation(Vector3 viewPosition, StoreItemType storeItemType)
        {
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
            {
                MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd -= OnRuningBalanceAnimationEnd;
                MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd += OnRuningBalanceAnimationEnd;

                switch (storeItemType)
                {
                    case StoreItemType.Coins:
                        MonoSingleton<StoreAnimationsManager>.instance.PlayAnimation(StoreAnimationType.Coins, viewPosition, _newPlayerData.Cash);
                        break;
                    case StoreItemType.Gems:
                        MonoSingleton<StoreAnimationsManager>.instance.PlayAnimation(StoreAnimationType.Gems, viewPosition, _newPlayerData.Gems);
                        break;
                }
            }, SceneUtil.AdditiveSceneType.METASTORE);
        }

        /// <summary>
        /// Runs once per animation: it unsubscribes itself, pushes the held player data and
        /// refreshes every store, so the balance updates only after the animation finishes.
        /// </summary>
        private void OnRuningBalanceAnimationEnd(StoreAnimationType animationType)
        {
            MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd -= OnRuningBalanceAnimationEnd;

            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);
            Model.RefreshAllStores();
        }
    }
}
