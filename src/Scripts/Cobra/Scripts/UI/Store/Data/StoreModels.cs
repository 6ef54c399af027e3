/*
 * Holds the client-side store: item models built from server package data, grouped per item type,
 * with purchase requests passed up and refreshes passed down. Each item model takes its id,
 * amount, price, currency and discount from a package, and subclasses add ability, chest, coins or
 * gems details. StoreModel builds four groups through StoreItemsGroupBuilder and passes in
 * OnItemPurchaseRequested, through which requests are raised as ItemPurchaseRequested. Refreshing
 * a store calls RefreshData on every item, which re-reads player state where a subclass needs it
 * and raises ModelChanged for views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store.DataTypes;
using UnityEngine;

namespace Cobra.Scripts.UI.Store
{
    public abstract class BaseStoreItemModel
    {
        public string Id { get; private set; }
        public StoreItemType ItemType { get; private set; }
        public StoreItemCurrencyType CurrencyType { get; private set; }
        public int Amount { get; private set; }
        public float Price { get; protected set; }
        public int Discount { get; private set; }
        public virtual string ExternalId { get; protected set; }
        /// <summary>
        /// Recomputed on every read from the player's current balance, so it follows spending
        /// without a refresh.
        /// </summary>
        public virtual bool HasEnoughResourceToBuy {
            get { return GetHasEnoughResourceToBuy(); }}

        /// <summary>
        /// Null until SetPurchaseRequestHandler is called.
        /// </summary>
        protected Action<StorePackagePurchaseRequest> PurchaseRequestHandler;
        public event Action ModelChanged;

        protected BaseStoreItemModel(BaseStorePackageData sourcePackageData, StoreItemType type,
            StoreItemCurrencyType currencyType, int discount)
        {
            // Only the first packaged item is read, so Amount reflects that single item; an empty
            // Items collection makes this indexing throw.
            var packageContent = sourcePackageData.Items[0];
            Id = sourcePackageData.Id;
            ItemType = type;
            CurrencyType = currencyType;
            Amount = packageContent.Amount;
            Price = sourcePackageData.Price;
            Discount = discount;
        }

        public void SetPurchaseRequestHandler(Action<StorePackagePurchaseRequest> purchaseRequestHandler)
        {
            PurchaseRequestHandler = purchaseRequestHandler;
        }

        /// <summary>
        /// Wraps this model and the caller's view position in a request and hands it to whatever
        /// handler was set.
        /// </summary>
        public void RequestPurchase(Vector3 viewPosition)
        {
            var purchaseRequestData = new StorePackagePurchaseRequest(this, viewPosition);
            PurchaseRequestHandler.SafeInvoke(purchaseRequestData);
        }

        protected void NotifyModelChanged()
        {
            ModelChanged.SafeInvoke();
        }

        /// <summary>
        /// Does nothing here. The ability, chest and coins models call it first and then raise
        /// ModelChanged; the gems model does not override it, so refreshing gems raises no
        /// ModelChanged.
        /// </summary>
        public virtual void RefreshData()
        {
            
        }

        /// <summary>
        /// Coins and gems compare the player's balance with the float Price; for example, 50 gems
        /// against a price of 49.5 is enough. Ionapp and any other currency return true, since
        /// nothing is checked locally.
        /// </summary>
        private bool GetHasEnoughResourceToBuy()
        {
            var hasEnough = true;
            switch (CurrencyType)
            {
                case StoreItemCurrencyType.Gems :
                    hasEnough = PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= Price;
                    break;
                case StoreItemCurrencyType.Coins :
                    hasEnough = PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash >= Price;
                    break;
                case StoreItemCurrencyType.Ionapp :
                default :
                    break;	
            }

            return hasEnough;
        }

        /// <summary>
        /// The base setter raises no ModelChanged; the ability model overrides it to raise one.
        /// </summary>
        public virtual void SetNewPrice(float newPrice)
        {
            Price = newPrice;
        }
    }

    public class StoreAbilityItemModel : BaseStoreItemModel
    {
        public InternalStorePackageData SourceServerPackage { get; private set; }
        public int TimeToRefreshStore { get; private set; }
        public AbilityType Ability { get; private set; }
        public UnitType AbilityOwnerUnit
        {
            get { return _abilityOwnerUnit; }
        }

        /// <summary>
        /// True when the last SetAbilityData found either armory data or unlocked data.
        /// </summary>
        public bool HasValidArmoryData {
            get { return _armoryAbilityData != null || _unlockedAbilityData != null; }}
        public int AbilityCurrentProgress {
            get { return GetAbilityCurrentProgress(); }
        }

        public int AbilityMaxProgress {
            get { return GetAbilityMaxProgress(); }
        }
        public AbilityRarityType Rarity { get; private set; }
        public bool IsSoldOut { get; private set; }
        public bool IsMonsterAbility { get; private set; }

        private ArmoryItemData _armoryAbilityData;
        private UnlockedItemData _unlockedAbilityData;
        private UnitType _abilityOwnerUnit;

        public StoreAbilityItemModel(InternalStorePackageData sourcePackage, AbilityType ability,
            StoreItemType itemType, StoreItemCurrencyType currencyType, int discount, int timeToRefreshStore, AbilityRarityType rarity,
            bool isMonsterAbility) : base(sourcePackage, itemType, currencyType, discount)
        {
            SourceServerPackage = sourcePackage;
            TimeToRefreshStore = timeToRefreshStore;
            Ability = ability;
            Rarity = rarity;
            IsMonsterAbility = isMonsterAbility;

            SetAbilityData();
            // Sold-out state is derived from the Price set by the base constructor: a price of 0
            // or below marks the item sold out.
            IsSoldOut = Price <= 0;
        }

        /// <summary>
        /// Armory data is looked up first, and unlocked data only when armory data is missing. On a
        /// later refresh that finds armory data, the earlier unlocked data stays, but both progress
        /// getters check armory data first. Without dynamic metadata, the owner unit keeps its
        /// previous value.
        /// </summary>
        private void SetAbilityData()
        {
            _armoryAbilityData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(Ability);

            if (_armoryAbilityData == null)
            {
                _unlockedAbilityData = PlayerMetaStateClientManager.ClientInstance.GetUnlockedItemDataById(Ability);
            }

            var dynamicMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(Ability);
            
            if (dynamicMetadata == null)
            {
                return;
            }

            _abilityOwnerUnit = dynamicMetadata.UnitType;
        }

        public override void RefreshData()
        {
            base.RefreshData();
            SetAbilityData();
            NotifyModelChanged();
        }

        /// <summary>
        /// Recomputes sold out from the new price, so setting a positive price clears a sold-out
        /// flag set earlier by MarkAsSoldOut.
        /// </summary>
        public override void SetNewPrice(float packageNewPrice)
        {
            base.SetNewPrice(packageNewPrice);
            IsSoldOut = Price <= 0;
            NotifyModelChanged();
        }

        public void MarkAsSoldOut()
        {
            IsSoldOut = true;
            NotifyModelChanged();
        }

        /// <summary>
        /// An ability with armory data reports its held amount; an ability known only as unlocked,
        /// or not found at all, reports 0.
        /// </summary>
        private int GetAbilityCurrentProgress()
        {
            if (_armoryAbilityData != null)
            {
                return _armoryAbilityData.Amount;
            }
            
            if (_unlockedAbilityData != null)
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Takes the upgrade threshold from armory data when present, else from unlocked data, else
        /// 0.
        /// </summary>
        private int GetAbilityMaxProgress()
        {
            if (_armoryAbilityData != null)
            {
                return _armoryAbilityData.UpgradeData.Amount;
            }
            
            if (_unlockedAbilityData != null)
            {
                return _unlockedAbilityData.UpgradeData.Amount;
            }

            return 0;
        }
    }

    public class StoreChestItemModel : BaseStoreItemModel
    {
        public string ChestName { get; private set; }
        public InternalStorePackageData SourceServerPackage { get; private set; }
        public ChestType ChestType { get; private set; }
        public int PlayerArena { get; private set; }

        public StoreChestItemModel(InternalStorePackageData sourcePackage, string chestName, StoreItemType itemType, StoreItemCurrencyType currencyType, ChestType chestType, int discount, int playerArena) : base(sourcePackage, itemType, currencyType, discount)
        {
            ChestType = chestType;
            SourceServerPackage = sourcePackage;
            PlayerArena = playerArena;
            ChestName = chestName;
        }

        /// <summary>
        /// Re-reads the player's arena so the chest follows arena changes made after the model was
        /// built.
        /// </summary>
        public override void RefreshData()
        {
            base.RefreshData();
            PlayerArena = PlayerMetaStateClientManager.ClientInstance.PlayerData.Arena;
            NotifyModelChanged();
        }
    }

    public class StoreCoinsItemModel : BaseStoreItemModel
    {
        public string CoinsPackName { get; private set; }
        public InternalStorePackageData SourceServerPackage { get; private set; }

        public StoreCoinsItemModel(InternalStorePackageData sourcePackage, string coinsPackName, StoreItemType itemType, StoreItemCurrencyType currencyType, int discount)
            : base(sourcePackage, itemType, currencyType, discount)
        {
            SourceServerPackage = sourcePackage;
            CoinsPackName = coinsPackName;
        }

        public override void RefreshData()
        {
            base.RefreshData();
            NotifyModelChanged();
        }
    }

    public class StoreGemsItemModel : BaseStoreItemModel
    {
        public string GemsPackageName { get; private set; }
        public string ExternalStorePrice { get; private set; }
        public string PriceCurrencyCode { get; private set; }
        public string FormatedPrice { get; private set; }
        /// <summary>
        /// Overrides the base property with its own storage; GetItemByExternalId matches gems items
        /// by this external code.
        /// </summary>
        public override string ExternalId { get; protected set; }
        public IapStorePackageData SourceServerPackage { get; private set; }

        public StoreGemsItemModel(IapStorePackageData packageData, StoreItemType itemType, StoreItemCurrencyType currencyType, int discount, string packageName) : base(packageData, itemType, currencyType, discount)
        {
            ExternalId = packageData.ExternalCode;
            SourceServerPackage = packageData;
            GemsPackageName = packageName;
        }

        /// <summary>
        /// Stores the external store's strings as given and notifies views; the numeric Price from
        /// the server package is left unchanged.
        /// </summary>
        public void SetExternalStorePrice(string price, string priceCurrencyCode, string formatedPrice)
        {
            ExternalStorePrice = price;
            PriceCurrencyCode = priceCurrencyCode;
            FormatedPrice = formatedPrice;
            NotifyModelChanged();
        }
    }

    public class StoreItemsGroupModel
    {
        public string Title { get; private set; }
        public IList<BaseStoreItemModel> Items { get; private set; }
        public StoreItemType ItemsType { get; private set; }

        /// <summary>
        /// A null array becomes an empty list; the array is copied, so later changes to it do not
        /// reach Items.
        /// </summary>
        public StoreItemsGroupModel(string title, StoreItemType itemsType, BaseStoreItemModel[] items = null)
        {
            Title = title;
            items = items ?? new BaseStoreItemModel[0];
            Items = new List<BaseStoreItemModel>(items);
            ItemsType = itemsType;
        }

        /// <summary>
        /// Returns the first item with that id, or null when none matches.
        /// </summary>
        public BaseStoreItemModel GetItemById(string itemId)
        {
            var itemData = Items.FirstOrDefault(item => item.Id == itemId);
            return itemData;
        }

        public BaseStoreItemModel GetItemByExternalId(string externalId)
        {
            var itemData = Items.FirstOrDefault(item => item.ExternalId == externalId);
            
            return itemData;
        }
        
        public void RefreshData()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                item.RefreshData();
            }
        }
    }

    public class StoreModel
    {
        /// <summary>
        /// Keyed by item type; Add throws on a repeated key, and the constructor adds each type
        /// once.
        /// </summary>
        private IDictionary<StoreItemType, StoreItemsGroupModel> _storeGroups = new Dictionary<StoreItemType, StoreItemsGroupModel>();

        public StoreItemsGroupModel AbilitiesStore { get; private set; }
        public StoreItemsGroupModel ChestsStore { get; private set; }
        public StoreItemsGroupModel CoinsStore { get; private set; }
        public StoreItemsGroupModel GemsStore { get; private set; }

        public event Action<StorePackagePurchaseRequest> ItemPurchaseRequested;

        public StoreModel(LoginResponse loginResponse)
        {
            ChestsStore = StoreItemsGroupBuilder.FromInternalStorePackageData(loginResponse.ChestsStore, "Chest Store",
                StoreItemType.Chest, OnItemPurchaseRequested);
            _storeGroups.Add(StoreItemType.Chest, ChestsStore);
                
            CoinsStore = StoreItemsGroupBuilder.FromInternalStorePackageData(loginResponse.CoinsStore, "Coins Store",
                StoreItemType.Coins, OnItemPurchaseRequested);
            _storeGroups.Add(StoreItemType.Coins, CoinsStore);
                
            GemsStore = StoreItemsGroupBuilder.FromIapStorePackageData(loginResponse.IapStore, "Gems Store",
                StoreItemType.Gems, OnItemPurchaseRequested);
            _storeGroups.Add(StoreItemType.Gems, GemsStore);
                
            AbilitiesStore = StoreItemsGroupBuilder.FromSpecialOffersStoreData(loginResponse.SpecialOffersStore, "Abilities Store",
                StoreItemType.Ability, OnItemPurchaseRequested);
            _storeGroups.Add(StoreItemType.Ability, AbilitiesStore);
        }
        
        private void OnItemPurchaseRequested(StorePackagePurchaseRequest requestedItem)
        {
            ItemPurchaseRequested.SafeInvoke(requestedItem);
        }

        /// <summary>
        /// Searches groups in the dictionary's enumeration order and stops at the first match;
        /// returns null when no group has the id.
        /// </summary>
        public BaseStoreItemModel GetItemById(string itemId)
        {
            BaseStoreItemModel itemData = null;
            foreach (var itemsGroup in _storeGroups.Values)
            {
                var itemFound = itemsGroup.GetItemById(itemId);
                if (itemFound != null)
                {
                    itemData = itemFound;
                    break;
                }
            }

            return itemData;
        }
        
        /// <summary>
        /// Refreshes gems, coins, abilities and chests in that order; each group refreshes its
        /// items in list order.
        /// </summary>
        public void RefreshAllStores()
        {
            RefreshGemsItems();
            RefreshCoinsItems();
            RefreshAbilityItems();
            RefreshChestItems();
        }
        
        public void RefreshGemsItems()
        {
            GemsStore.RefreshData();
        }
            
        public void RefreshCoinsItems()
        {
            CoinsStore.RefreshData();
        }
            
        public void RefreshAbilityItems()
        {
            AbilitiesStore.RefreshData();
        }
            
        public void RefreshChestItems()
        {
            ChestsStore.RefreshData();
        }
    }
}
