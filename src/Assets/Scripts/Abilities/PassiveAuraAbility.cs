/*
 * Applies a fixed set of stat modifiers to each unit whose collider enters this object's trigger
 * collider, and removes them when that unit leaves. It also tracks the affected units so the
 * modifiers can be withdrawn from all of them at once. Cleanup runs on the owner's death and again
 * on destroy. It sets the tracking list to null, so the second call returns early and does not
 * remove the modifiers twice. On clients the visual effect is detached from the hierarchy and
 * moved to this object's position in each LateUpdate, so it follows the position without
 * inheriting rotation or scale.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[JsonObject(MemberSerialization.OptIn)]
    public class PassiveAuraAbility : BasePassiveAbility
    {
        [JsonProperty]
        [SerializeField] private UnitTemporalStatModifier[] _auraEffects;
        [SerializeField] private Transform _auraVisualFx;

        /// <summary>
        /// Units currently inside the trigger. Cleanup sets this to null, which marks the aura as
        /// finished.
        /// </summary>
        private List<BaseUnit> _unitsInAura = new List<BaseUnit>();

        protected override void Awake()
        {
            base.Awake();

            // On death the aura stops acting: modifiers are withdrawn, the visual is destroyed and
            // the collider is disabled so no further trigger callbacks add effects.
            if(OwningBaseUnit != null)
                OwningBaseUnit.Damageable.Died += (a) =>
                {
                    Cleanup();

                    if(_auraVisualFx)
                    {
                        Destroy(_auraVisualFx.gameObject);
                    }

                    GetComponent<Collider>().enabled = false;
                };
            if(WelrenexNetworkManager.IsClient && _auraVisualFx != null)
            {
                _auraVisualFx.SetParent(null);
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            var unit = other.GetComponent<BaseUnit>();
            if(unit == null) return;

            foreach(var effect in _auraEffects)
            {
                unit.TemporalStatModifiers.AddAuraEffect(effect.StatModifierType, effect.Modifier);
            }

            // Tracking keeps each unit at most once, even if it enters repeatedly.
            if(_unitsInAura.Contains(unit))
                return;

            _unitsInAura.Add(unit);
        }

        void LateUpdate()
        {
            if(!WelrenexNetworkManager.IsClient || _auraVisualFx == null)
                return;

            _auraVisualFx.position = transform.position;
        }

        public void OnTriggerExit(Collider other)
        {
            var unit = other.GetComponent<BaseUnit>();
            if(unit == null) return;

            foreach(var effect in _auraEffects)
            {
                unit.TemporalStatModifiers.RemoveAuraEffect(effect.StatModifierType, effect.Modifier);
            }

            // Units that exit are dropped from tracking so Cleanup does not touch units no longer
            // in range.
            _unitsInAura.Remove(unit);
        }

        private void Cleanup()
        {
            if(_unitsInAura == null)
                return;

            foreach(var unit in _unitsInAura)
            {
                // Unity's overloaded bool test skips units that were destroyed while still listed.
                if(!unit)
                    continue;

                foreach(var effect in _auraEffects)
                {
                    unit.TemporalStatModifiers.RemoveAuraEffect(effect.StatModifierType, effect.Modifier);
                }
            }

            _unitsInAura = null;
        }

        void OnDestroy()
        {
            Cleanup();

            if(_auraVisualFx)
            {
                Destroy(_auraVisualFx.gameObject);
            }
        }
    }
}
