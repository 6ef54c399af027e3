/*
 * Turns server store package data into StoreItemsGroupModel instances for the store UI, with one
 * static method per data source: internal packages (chests or coins), in-app purchase packages
 * (gems) and special offers (abilities). Each method takes at most the first six packages, builds
 * a typed item model from each, attaches the given purchase handler and adds it to the group.
 * Server price types are mapped to store currencies through a fixed table that covers coins and
 * gems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store.DataTypes;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using UnityEngine;

namespace Cobra.Scripts.UI.Store {
	public static class StoreItemsGroupBuilder {
		/// <summary>
		/// Cap on items per group; with 8 packages, only the first 6 are used.
		/// </summary>
		private const int MAX_GROUP_ITEMS_COUNT = 6;

		public static StoreItemsGroupModel FromInternalStorePackageData(InternalStorePackageData[] data, string groupTitle, StoreItemType itemsType, Action<StorePackagePurchaseRequest> purchaseRequestHandler) {
			int itemsCountToCreate = Math.Min(data.Length, MAX_GROUP_ITEMS_COUNT);
			var itemsOfGroup = new List<BaseStoreItemModel>();
			for (int i = 0; i < itemsCountToCreate; i++) {
				var itemPacakgeData = data[i];
				// Only the first content item of a package decides its type, so Items must hold at
				// least one entry.
				var contentItem = itemPacakgeData.Items[0];
				// Enum.Parse here is case-sensitive and throws ArgumentException on a name that is
				// not a StoreItemType member.
				var itemType = ItemNameToItemType(contentItem.Name);
				BaseStoreItemModel storeModel = null;
				switch (itemType) {
					case StoreItemType.Chest:
						storeModel = ChestItemFromContentItem(itemPacakgeData);
						break;
					case StoreItemType.Coins:
						storeModel = CoinsItemFromContentItem(itemPacakgeData);
						break;
					default:
						break;
				}
				storeModel.SetPurchaseRequestHandler(purchaseRequestHandler);
				itemsOfGroup.Add(storeModel);
			}

			// Chest groups are sorted by ascending price, and OrderBy is stable, so equal prices
			// keep their input order. Coins keep the server order. Any other group type returns
			// null.
			switch (itemsType) {
				case StoreItemType.Chest:
					return new StoreItemsGroupModel(groupTitle, itemsType, itemsOfGroup.OrderBy(item => item.Price).ToArray());
				case StoreItemType.Coins:
					return new StoreItemsGroupModel(groupTitle, itemsType, itemsOfGroup.ToArray());
				default:
					return null;
			}
		}

		public static StoreItemsGroupModel FromIapStorePackageData(IapStorePackageData[] data, string groupTitle, StoreItemType itemsType, Action<StorePackagePurchaseRequest> purchaseRequestHandler) {
			var groupModel = new StoreItemsGroupModel(groupTitle, itemsType, null);
			int itemsCountToCreate = Math.Min(data.Length, MAX_GROUP_ITEMS_COUNT);
			for (int i = 0; i < itemsCountToCreate; i++) {
				var itemPacakgeData = data[i];
				// Gems items always use the Iap currency and a discount of 0.
				var gemsItem = GemsItemModelFromContentItem(itemPacakgeData, 0);
				gemsItem.SetPurchaseRequestHandler(purchaseRequestHandler);
				groupModel.Items.Add(gemsItem);
			}
			return groupModel;
		}

		public static StoreItemsGroupModel FromSpecialOffersStoreData(SpecialOffersStoreData data, string groupTitle, StoreItemType itemsType, Action<StorePackagePurchaseRequest> purchaseRequestHandler) {
			var groupModel = new StoreItemsGroupModel(groupTitle, itemsType, null);
			int itemsCountToCreate = Math.Min(data.Packages.Length, MAX_GROUP_ITEMS_COUNT);
			for (int i = 0; i < itemsCountToCreate; i++) {
				var itemPacakgeData = data.Packages[i];
				// Every ability item gets the offer set's TimeUntilRefresh.
				var abilityItem = AbilityItemFromContentItem(itemPacakgeData, data.TimeUntilRefresh);
				// Skipped items do not free up slots, because the six-item cap is fixed before the
				// loop. With two invalid entries among the first six, the group holds four items
				// even if more packages exist.
				if (!abilityItem.HasValidArmoryData) {
					Debug.LogError("Special offer package data is invalid. Local player has no ability for this item. Items won't be presented in store");
					continue;
				}
				abilityItem.SetPurchaseRequestHandler(purchaseRequestHandler);
				groupModel.Items.Add(abilityItem);
			}
			return groupModel;
		}

		/// <summary>
		/// The ability type, rarity and monster flag all come from the package's first content
		/// item.
		/// </summary>
		private static StoreAbilityItemModel AbilityItemFromContentItem(InternalStorePackageData packageData, int timeToRefreshStore) {
			var abilityType = StringToAbilityType(packageData.Items[0].Name);
			var firstPackageItemContent = packageData.Items[0];
			var item = new StoreAbilityItemModel(packageData, abilityType, StoreItemType.Ability,
				_serverPriceTypeToCurrencyType[packageData.PriceType],
				packageData.Discount,
				timeToRefreshStore,
				firstPackageItemContent.Rarity,
				firstPackageItemContent.IsMonsterAbility);
			return item;
		}

		private static StoreChestItemModel ChestItemFromContentItem(InternalStorePackageData packageData) {
			var packageContentItem = packageData.Items[0];
			var chestType = ChestUtil.ServerChestStringToChestType(packageContentItem.Type);
			// Every chest model gets the local player's current arena from the client meta state.
			var localPlayerArena = PlayerMetaStateClientManager.ClientInstance.PlayerData.Arena;
			var item = new StoreChestItemModel(packageData, packageData.PackageName, StoreItemType.Chest,
				_serverPriceTypeToCurrencyType[packageData.PriceType], chestType, packageData.Discount, localPlayerArena);
			
			return item;
		}

		private static StoreGemsItemModel GemsItemModelFromContentItem(IapStorePackageData packageData, int discount) {
			var item = new StoreGemsItemModel(packageData, StoreItemType.Gems, StoreItemCurrencyType.Iap, discount, packageData.PackageName);
			return item;
		}

		private static StoreCoinsItemModel CoinsItemFromContentItem(InternalStorePackageData packageData) {
			var item = new StoreCoinsItemModel(packageData, packageData.PackageName, StoreItemType.Coins,
				_serverPriceTypeToCurrencyType[packageData.PriceType],
				packageData.Discount);
			return item;
		}

        private static StoreItemType ItemNameToItemType(string itemName) {
			return (StoreItemType)Enum.Parse(typeof(StoreItemType), itemName);
		}

		private static AbilityType StringToAbilityType(string abilityString) {
			return (AbilityType)Enum.Parse(typeof(AbilityType), abilityString);
		}

		/// <summary>
		/// A PriceType value missing from this table makes the indexer lookup throw
		/// KeyNotFoundException.
		/// </summary>
		private static readonly IDictionary<PriceType, StoreItemCurrencyType> _serverPriceTypeToCurrencyType =
			new Dictionary<PriceType, StoreItemCurrencyType> {
				{ PriceType.Coins, StoreItemCurrencyType.Cash },
				{ PriceType.Gems, StoreItemCurrencyType.Gems },
			};
	}
}
