/*
 * Shows a 3D model of the chosen unit in the armory and attaches the models of its equipped or
 * previewed abilities. DisplayUnit replaces any earlier model, preferring a high-poly prefab and
 * falling back to the regular one. It then applies per-unit pose data and fills the ability slots
 * from the player's equipped items. PreviewAbilities lets other code place a single ability into a
 * given slot.
 */
using Assets.Scripts.Abilities;
using System;
using Assets.Scripts.Types;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using UnityEngine;
using Assets.Scripts.Units;
using System.Linq;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryUnitDisplay : MonoBehaviour
    {
        /// <summary>
        /// Per-unit pose; a unit with no entry keeps the pivot's previous position and rotation.
        /// </summary>
        [SerializeField]
        private UnitDisplayData[] _displayData;

        [SerializeField]
        private Transform _pivot;

        private BaseUnitModel _displayedModel;
        private UnitType _displayedUnit;

        /// <summary>
        /// The pivot's scale is reset to one, because the per-unit scale is applied to the model
        /// itself.
        /// </summary>
        public void DisplayUnit(UnitType unitType)
        {
            if (_displayedModel != null)
            {
                Destroy(_displayedModel.gameObject);
            }

            _pivot.localScale = Vector3.one;

            _displayedModel = GameResourceManager.HighPolyUnitModelResourceManager.Instantiate(unitType);

            if (_displayedModel == null)
            {
                _displayedModel = GameResourceManager.UnitModelResourceManager.Instantiate(unitType);
            }

            _displayedModel.transform.SetParent(_pivot);
            _displayedModel.transform.localRotation = Quaternion.identity;
            _displayedModel.transform.localPosition = Vector3.zero;

            // Without display data, the method returns before recording the unit as
            // _displayedUnit, so no abilities are set up for it.
            var unitDisplayData = _displayData.FirstOrDefault(data => data.UnitType == unitType);
            if (unitDisplayData == null)
            {
                return;
            }

            _pivot.localPosition = unitDisplayData.Position;
            _pivot.localEulerAngles = unitDisplayData.Rotation;
            _displayedModel.transform.localScale = unitDisplayData.Scale;

            _displayedUnit = unitType;

            SetupAbilities();
        }

        /// <summary>
        /// Reads slots 0 to 2 of the equipped items, so the array must hold at least three entries;
        /// a null array leaves the model without abilities.
        /// </summary>
        public void SetupAbilities()
        {
            var equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_displayedUnit);

            if (equippedItems == null)
            {
                return;
            }

            SetAbility(equippedItems[0], 0);
            SetAbility(equippedItems[1], 1);
            SetAbility(equippedItems[2], 2);
        }

        public void PreviewAbilities(AbilityType type, int abilityIndex)
        {
            SetAbility(type, abilityIndex);
        }

        /// <summary>
        /// AbilityType.None is skipped, and during monster selection only a displayed Mechazoid
        /// receives ability models. The high-poly model is tried first, then the regular one; if
        /// neither exists, nothing is placed.
        /// </summary>
        private void SetAbility(AbilityType abilityType, int abilityIndex)
        {
            var canSetAbility = abilityType != AbilityType.None;

            if (ArmoryUiManager.instance.IsMonsterSelection)
            {
                var selectedType = ArmoryUiManager.instance.CurrentDisplayedUnitType;
                canSetAbility = canSetAbility && selectedType != null && selectedType.Value == UnitType.Mechazoid;
            }

            if (!canSetAbility)
            {
                return;
            }

            var abilityModel = GameResourceManager.HighPolyAbilityModelResourceManager.Instantiate(abilityType);

            if (abilityModel == null)
            {
                abilityModel = GameResourceManager.AbilityModelResourceManager.Instantiate(abilityType);
            }

            if (abilityModel == null)
            {
				return;
            }

            _displayedModel.TryPlaceAbilityModelOnlyInContainer(abilityModel.transform, abilityModel.Type, abilityIndex, abilityModel.OwningBaseUnit);
        }
    }
}
