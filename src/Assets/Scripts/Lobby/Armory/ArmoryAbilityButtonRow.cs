/*
 * Fills one row of ability buttons for a unit type and slot, making one button for each dynamic
 * ability metadata entry.
 */
using System;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityButtonRow : BaseArmoryButtonRow<ArmoryAbilityButton, AbilityType>
    {
        public event Action<AbilityType> InfoButtonClicked;
        
        public bool Setup(UnitType unitType, byte slot)
        {
            // Old buttons are cleared first, so a row with no abilities ends up empty.
            ClearButtons();

            var dynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(unitType, slot);
            if (dynamicAbilityMetadatas == null || dynamicAbilityMetadatas.Length == 0)
            {
                // False tells the caller that this unit type and slot have no abilities to show.
                return false;
            }

            foreach(var dynamicAbilityMetadata in dynamicAbilityMetadatas)
            {
                CreateButton(dynamicAbilityMetadata.Id);
            }
            
            return true;
            
        }

        private void OnDestroy()
        {
            // Drops the row's subscribers when it is destroyed.
            InfoButtonClicked = null;
        }
        
    }
}
