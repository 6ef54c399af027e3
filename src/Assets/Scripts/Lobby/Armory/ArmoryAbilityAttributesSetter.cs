/*
 * Fills a set of ArmoryAbilityAttribute rows with the attributes of one ability. Bind reads the
 * ability prefab's SimpleAbilityAttributes and, for a SpawnAbility, those of its spawnable prefab.
 * It merges them by attribute type and binds them to the rows along with the player's armory data.
 * GetAbilityAttributeUpgradeDatas later reads the computed values back from the same rows, and
 * Dispose drops the prefab and attribute references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Abilities;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityAttributesSetter : IDisposable
    {
        private BaseAbility _displyedAbilityPrefab;
        private SimpleAbilityAttributes _attributes;
        private SimpleAbilityAttributes _secondaryAttributes;
        private AbilityType _abilityType;
        /// <summary>
        /// Rows supplied by the caller; only as many as there are distinct attributes, up to the
        /// array length, get bound.
        /// </summary>
        private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;

        /// <summary>
        /// Count of distinct attribute types found, which may exceed the number of rows.
        /// </summary>
        public int NumberOfAttributes { get; private set; }

        public void Bind(AbilityType abilityType, ArmoryAbilityAttribute[] armoryAbilityAttributesPlaceHolder, bool showUpgradeValueOverride = false, bool setTextValue = true)
        {
            _armoryAbilityAttributesPlaceHolder = armoryAbilityAttributesPlaceHolder;
            _abilityType = abilityType;

            _displyedAbilityPrefab = GameResourceManager.AbilityResourceManager.GetPrefab(abilityType);
            _attributes = _displyedAbilityPrefab.GetComponent<SimpleAbilityAttributes>();

            // With no attributes on the ability prefab nothing is bound, and the rows keep
            // whatever they showed before.
            if (_attributes == null)
            {
                Debug.LogWarningFormat("No SimpleAbilityAttributes on ability {0}.", abilityType);
                return;
            }

            TryGetSpawnableAttributes();

            SetUpAttributes(showUpgradeValueOverride, setTextValue);
        }

        /// <summary>
        /// Only a SpawnAbility prefab adds secondary attributes; a missing spawnable prefab logs an
        /// error and leaves _secondaryAttributes unchanged.
        /// </summary>
        private void TryGetSpawnableAttributes()
        {
            var spawnAbility = _displyedAbilityPrefab as SpawnAbility;

            if (spawnAbility == null)
            {
                return;
            }

            var spawnPrefab = GameResourceManager.SpawnablesResourceManager.GetPrefab(spawnAbility.SpawnableType);

            if (spawnPrefab == null)
            {
                Debug.LogError("spawn prefab not found, ArmoryAbilityAttributesSetter");
                return;
            }

            _secondaryAttributes = spawnPrefab.GetComponent<SimpleAbilityAttributes>();
        }

        private void SetUpAttributes(bool showUpgradeValueOverride, bool setTextValue)
        {
            // If abilityData is null, each row's RefreshData falls back to level 1.
            var abilityData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
            var uniqAbilityAttributes = GetUniqueAttributes();

            var numberOfAttributes = uniqAbilityAttributes.Length;

            // Attributes beyond the row count are dropped, e.g. 5 types and 3 rows bind only the
            // first 3.
            if (uniqAbilityAttributes.Length > _armoryAbilityAttributesPlaceHolder.Length)
            {
                numberOfAttributes = _armoryAbilityAttributesPlaceHolder.Length;
            }

            for (var i = 0; i < numberOfAttributes; ++i)
            {
                _armoryAbilityAttributesPlaceHolder[i].Bind(uniqAbilityAttributes[i]);
                _armoryAbilityAttributesPlaceHolder[i].RefreshData(abilityData, showUpgradeValueOverride, setTextValue);

            }
        }

        /// <summary>
        /// Primary attributes are added before secondary ones, so on a shared type the ability's
        /// own attribute wins; NumberOfAttributes is updated here as a side effect.
        /// </summary>
        private SimpleAbilityAttribute[] GetUniqueAttributes()
        {
            var uniqAbilityAttributes = new Dictionary<SimpleAttributeType, SimpleAbilityAttribute>();
            TryAddToUniqueAbilityAttributes(_attributes, uniqAbilityAttributes);
            TryAddToUniqueAbilityAttributes(_secondaryAttributes, uniqAbilityAttributes);

            NumberOfAttributes =  uniqAbilityAttributes.Count;

            return uniqAbilityAttributes.Values.ToArray();
        }


        private void TryAddToUniqueAbilityAttributes(SimpleAbilityAttributes simpleAbilityAttributes, Dictionary<SimpleAttributeType, SimpleAbilityAttribute> uniqAbilityAttributes)
        {
            if (simpleAbilityAttributes != null)
            {
                for (var i = 0; i < simpleAbilityAttributes.Attributes.Count; i++)
                {
                    var simpleAbilityAttribute = simpleAbilityAttributes.Attributes[i];

                    // The first entry for each type is kept; later duplicates, even within one
                    // component, are ignored.
                    if (!uniqAbilityAttributes.ContainsKey(simpleAbilityAttribute.Type))
                    {
                        uniqAbilityAttributes.Add(simpleAbilityAttribute.Type, simpleAbilityAttribute);
                    }
                }
            }
        }

        /// <summary>
        /// Reports the rows Bind filled, capped at the row count, and copies each row's type,
        /// current value and upgrade delta; it depends on NumberOfAttributes from the last Bind.
        /// </summary>
        public List<ArmoryAbilityAttributeUpgradeData> GetAbilityAttributeUpgradeDatas()
        {
            var attributesToTrack = NumberOfAttributes;

            if (attributesToTrack > _armoryAbilityAttributesPlaceHolder.Length)
            {
                attributesToTrack = _armoryAbilityAttributesPlaceHolder.Length;
            }

            var armoryAbilityAttributeUpgradeDatas = new List<ArmoryAbilityAttributeUpgradeData>();

            for (var i = 0; i < attributesToTrack; ++i)
            {
                var armoryAbilityAttributeUpgradeData = new ArmoryAbilityAttributeUpgradeData
                {
                    Type = _armoryAbilityAttributesPlaceHolder[i].AttributeType,
                    CurrentValue = _armoryAbilityAttributesPlaceHolder[i].CurrentValue,
                    CurrentUpgradeValue = _armoryAbilityAttributesPlaceHolder[i].CurrentUpgradeValue
                };

                armoryAbilityAttributeUpgradeDatas.Add(armoryAbilityAttributeUpgradeData);
            }

            return armoryAbilityAttributeUpgradeDatas;
        }

        /// <summary>
        /// Only the cached prefab and attribute references are cleared; the row array and
        /// NumberOfAttributes stay.
        /// </summary>
        public void Dispose()
        {
            _displyedAbilityPrefab = null;
            _attributes = null;
            _secondaryAttributes = null;
        }

    }
}
