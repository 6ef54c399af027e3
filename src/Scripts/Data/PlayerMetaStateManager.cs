/*
 * Holds a player's meta-game state in memory: owned armory items, unlocked items, per-unit
 * equipped abilities and player data, seeded from the arrays passed to the constructor. Server
 * responses for upgrades, chest openings, arena unlocks and player data are applied through the
 * Update methods. These methods change the shared lists and raise events so listeners can refresh.
 * Equipping goes from SetUnitEquippedItem through validation against
 * DynamicAbilityMetadataManager, writes the slot and then syncs through MetaServerWrapper unless
 * the debug armory flag is on. Armory and equipped-item lookups throw while their collection is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.Extensions;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta.Data
{
    public class PlayerMetaStateManager
    {
        #region Events

        /// <summary>
        /// Raised after an existing armory item's amount, level or upgrade data changes; items
        /// newly added by a chest or an arena unlock do not raise it.
        /// </summary>
        public event Action<ArmoryItemData> AbilityUpdated;
        public event Action<PlayerData> PlayerDataUpdated;
        public event Action<SpecialOffersStoreData> SpecialOffersStoreDataUpdated;
        #endregion

        #region Properties

        private List<UnlockedItemData> _unlockedItems;
        private List<ArmoryItemData> _armoryItems;
        /// <summary>
        /// On the client this holds one entry per unit type once LoadEquippedItems has filled in
        /// any type the input lacked.
        /// </summary>
        private UnitEquippedItems[] _equippedItems;
        private PlayerData _playerData;

        public PlayerData PlayerData
        {
            get { return _playerData; }
        }

        public List<ArmoryItemData> ArmoryItems
        {
            get { return _armoryItems; }
        }

        public List<UnlockedItemData> UnlockedItems { get { return _unlockedItems; } }
        #endregion

        #region Constructors

        public PlayerMetaStateManager(ArmoryItemData[] armoryItems,
            UnitEquippedItems[] equippedItems, PlayerData playerData, UnlockedItemData[] unlockedItems)
        {
            // An empty or null array leaves the list null rather than empty, so
            // GetArmoryItemDataById throws and GetAvailableAbilities returns null until
            // UpdateArmoryItems supplies items.
            _armoryItems = !armoryItems.IsNullOrEmpty() ? armoryItems.ToList() : null;
            _playerData = playerData;
            // A null array becomes an empty list, so unlocked-item lookups and arena unlocks can
            // always use it.
            _unlockedItems = unlockedItems != null ? unlockedItems.ToList() : new List<UnlockedItemData>();
            LoadEquippedItems(equippedItems);
        }
        #endregion

        #region Private Methods

        private void LoadEquippedItems(UnitEquippedItems[] equippedItems)
        {
            // On the server the array is kept exactly as received, with no default entries added.
            if (WelrenexNetworkManager.IsServer)
            {
                _equippedItems = equippedItems;
                return;
            }

            // The input must be non-null here; it is copied into a list so that default entries
            // for missing unit types can be appended.
            List<UnitEquippedItems> equippedItemsList = new List<UnitEquippedItems>();
            for (int i = 0; i < equippedItems.Length; i++)
            {
                equippedItemsList.Add(equippedItems[i]);
            }

            foreach (UnitType unitType in Enum.GetValues(typeof(UnitType)))
            {
                DynamicAbilityMetadata[] unitDynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
                // A unit type with no entry gets a default one built from its metadata whose Index
                // is 0. For example, if the enum has three unit types and the input covers two, a
                // third entry is appended.
                if (!equippedItems.Contains(unitType))
                {
                    //new unit was added and this is his first time here, so we need to add him in
                    equippedItemsList.Add(new UnitEquippedItems(unitType, unitDynamicAbilityMetadatas.Where(metadata => metadata.Index == 0).ToArray()));
                }
            }
            _equippedItems = equippedItemsList.ToArray();
        }
        #endregion

        #region Public Methods

        public void UpdateByUpgradeMessage(UpgradeItemResponse upgradeItemResponse)
        {
            // Failed responses change nothing and raise no event.
            if (!upgradeItemResponse.IsOk)
            {
                return;
            }
            // The response id is expected to already be in the armory list, because the fields
            // below are written straight onto the result.
            ArmoryItemData itemData = GetArmoryItemDataById(upgradeItemResponse.Id);
            itemData.Level = upgradeItemResponse.CurrentLevel;
            itemData.UpgradeData = upgradeItemResponse.UpgradeData;
            itemData.Amount = upgradeItemResponse.CurrentAmount;
            AbilityUpdated.SafeInvoke(itemData);
        }

        public void UpdateArmoryItems(ArmoryItemData[] armoryItems)
        {
            _armoryItems = !armoryItems.IsNullOrEmpty() ? armoryItems.ToList() : null;
        }

        public List<AbilityType> GetAvailableAbilities()
        {
            // Returns the ids of all owned armory items, or null when there are none.
            return !_armoryItems.IsNullOrEmpty() ? _armoryItems.Select(armoryItemData => armoryItemData.Id).ToList() : null;
        }


        public void UpdateByOpenChestMessage(ChestData chestData)
        {
            if (chestData == null)
            {
                return;
            }

            // Each chest entry pairs an ability with the amount granted.
            foreach (var chestItem in chestData.Items)
            {
                ArmoryItemData data = GetArmoryItemDataById(chestItem.Key);
                if (data == null)
                {
                    if (chestItem.Key == AbilityType.None)
                    {
                        Debug.LogError("Got None ability in chest!");
                        continue;
                    }

                    // A newly owned ability starts at level 1 with the granted amount. If a
                    // matching unlocked entry exists, its upgrade data is copied onto the new
                    // item.
                    var newArmoryItem = new ArmoryItemData {Level = 1, Amount = chestItem.Value, Id = chestItem.Key};
                    UnlockedItemData unlockedItemData = !_unlockedItems.IsNullOrEmpty()
                        ? _unlockedItems.FirstOrDefault(data1 => data1.Id == chestItem.Key)
                        : null;
                    if (unlockedItemData != null)
                    {
                        newArmoryItem.UpgradeData = unlockedItemData.UpgradeData;
                    }
                    _armoryItems.Add(newArmoryItem);


                }
                else
                {
                    // Amounts add up. For example, an item holding 3 that receives 2 from a chest
                    // ends with 5.
                    data.Amount += chestItem.Value;
                    AbilityUpdated.SafeInvoke(data);
                }
            }
        }

        public ArmoryItemData GetArmoryItemDataById(AbilityType itemId)
        {
            if(_armoryItems == null)
                throw new Exception("Tried to get armory items before logging in!");
            // Returns null when the player does not own the ability.
            return _armoryItems.FirstOrDefault(data => data.Id == itemId);
        }

        public UnlockedItemData GetUnlockedItemDataById(AbilityType itemId)
        {
            return _unlockedItems.FirstOrDefault(data => data.Id == itemId);
        }

        public UnitEquippedItems GetEquippedItems(UnitType unitType)
        {
            if(_equippedItems == null)
                throw new  Exception("Tried to get equipped weaopns before logging in!");
            // Returns null when no entry exists for the unit type.
            return _equippedItems.FirstOrDefault(items => items.UnitType == unitType);
        }

        public void SetUnitEquippedItem(UnitType unitType, AbilityType abilityId, byte slot, bool isArmory = false)
        {
            var unitEquippedItems = GetEquippedItems(unitType);
            if (unitEquippedItems == null)
                throw new Exception($"Equipped items array for unit type {unitType} is null");
            // If the slot already holds this ability, the call returns before validation and
            // before the server sync.
            if (abilityId == unitEquippedItems[slot])
                return;

            SetUnitEquippedItems(unitType, slot, abilityId);
            // With the debug armory flag on, the change stays local and is never sent to the meta
            // server.
            bool isDebugArmory = StaticConfigurationManager.ClientConfiguration.DebugArmory;
            if (!isDebugArmory)
            {
                MetaServerWrapper.UpdateEquippedItemsForUnitType(unitType); //sync with the server
            }
        }


        public void UpdatePlayerData(PlayerData playerData)
        {
            _playerData = playerData;
            PlayerDataUpdated.SafeInvoke(playerData);
        }

        public void UpdateSpecialOfferStoreData(SpecialOffersStoreData specialOffersStoreData)
        {
            // The store data is not kept here; it is only passed on to subscribers.
            SpecialOffersStoreDataUpdated.SafeInvoke(specialOffersStoreData);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks that the unit has ability metadata and an equipped entry, validates the ability
        /// for the slot, then writes it through the entry's indexer. Any failure throws before the
        /// slot is changed.
        /// </summary>
        private void SetUnitEquippedItems(UnitType unitType, byte slot, AbilityType abilityId)
        {
            DynamicAbilityMetadata[] unitAbilityMetaDatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
            if (unitAbilityMetaDatas == null || unitAbilityMetaDatas.Length == 0)
                throw new Exception($"Tried to set abilities for unit with no abilities in DynamicAbilityMetadataManager!");
            var equippedItems = GetEquippedItems(unitType);
            if (equippedItems == null)
                throw new Exception($"Equipped items array for unit type {unitType} is null");
            ValidateAbility(unitType, abilityId, slot);

            equippedItems[slot] = abilityId;
        }

        private static void ValidateAbility(UnitType unitType, AbilityType abilityId, int slot)
        {
            // Slot 0 is the primary slot and must always hold an ability.
            if (slot == 0 && abilityId == AbilityType.None)
                throw new Exception("Primary ability can never be none!");
            // None is accepted in a non-primary slot only when the unit's metadata defines no
            // ability outside slot 0.
            if (slot != 0 && abilityId == AbilityType.None)
            {
                var unitMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType);
                if( unitMetadatas.Count(metadata => metadata.Slot != 0 ) > 0)
                    throw new Exception("Received only primary ability for unit with 2 abilities!");
                return;
            }
            // Any other ability must exist in the metadata and belong to this unit type and slot.
            // For example, an ability whose metadata says slot 1 throws when assigned to slot 0.
            var abilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(abilityId);
            if (abilityMetadata == null)
                throw new Exception($"No such ability {abilityId} to set as primary!");
            if (abilityMetadata.UnitType != unitType || abilityMetadata.Slot != slot)
                throw new Exception($"Invalid ability attempted to be set for unit {unitType}, slot: {slot} ability: {abilityMetadata}!");
        }

        public void UpdateArenaUnlocks(ArenaUnlockData arenaUnlockData)
        {
            AbilityType[] newAbilities = null;
            if (arenaUnlockData.EquippedItems != null)
            {
                // For each unit type in the unlock data, the old entry is dropped and the new one
                // appended; entries for other unit types are kept unchanged.
                _equippedItems = _equippedItems.Where(items => !arenaUnlockData.EquippedItems.Any(newItems => newItems.UnitType == items.UnitType)).Concat(arenaUnlockData.EquippedItems).ToArray();
                // These are all abilities in the replaced equipped sets, used below to decide
                // which items become owned.
                newAbilities = arenaUnlockData.EquippedItems.SelectMany(x => x.Abilities).ToArray();
            }

            if (arenaUnlockData.Items != null)
            {
                for (int i = 0; i < arenaUnlockData.Items.Length; i++)
                {
                    var armoryItemData = arenaUnlockData.Items[i];
                    // Items already equipped by the unlock become owned armory items. The rest are
                    // only recorded as unlocked, so a later chest can copy their upgrade data when
                    // it grants them.
                    if (newAbilities != null && newAbilities.Contains(armoryItemData.Id))
                    {
                        _armoryItems.Add(armoryItemData);
                    }
                    else
                    {
                        var unlockedItemData = new UnlockedItemData
                        {
                            Id = armoryItemData.Id,
                            UpgradeData = armoryItemData.UpgradeData,
                        };

                        _unlockedItems.Add(unlockedItemData);
                    }

                }
                
            }

        }

        #endregion
    }
}
