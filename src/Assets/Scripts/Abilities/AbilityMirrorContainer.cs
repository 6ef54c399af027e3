/*
 * Exposes an ability slot, set in the Unity inspector, as a read-only property.
 */
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    public class AbilityMirrorContainer : MonoBehaviour
    {
        [SerializeField]
        private AbilitySlotType _abilitySlot;

        public AbilitySlotType AbilitySlot { get { return _abilitySlot; } } 
    }
}
