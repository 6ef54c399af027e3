/*
 * Buffs only its own unit: each activation adds every configured stat modifier to the owner for
 * _buffDuration seconds, scaled by _buffMultiplier. Clients can switch the unit model's buffed
 * look on. The component removes itself in Start when it has no owning BaseUnit, since activation
 * dereferences OwningBaseUnit.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
    public class SelfBuffAbility : BaseAbility
    {
        [SerializeField]
        [JsonProperty]
        private UnitTemporalStatModifier[] _buffEffects;
        /// <summary>
        /// Stays 1 in this class, so modifiers are applied at their configured strength.
        /// </summary>
        private float _buffMultiplier = 1;

        [JsonProperty]
        [Range(0.1f, 20f)]
        [SerializeField] 
        private float _buffDuration = 5;
        public float BuffDuration { get { return _buffDuration; } }

        [JsonProperty]
        [SerializeField] 
        private bool _hasVisualEffect = true;
        protected bool HasVisualEffect { get { return _hasVisualEffect; } }

        protected override void Start()
        {
            base.Start();

            if(OwningBaseUnit == null)
            {
                Debug.LogError("SelfBuffAbility has to be nested under a BaseUnit!", gameObject);
                Destroy(this);
                return;
            }
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // There is no server or first-execution check here, so the modifiers are added on
            // whichever side runs ActivateLogic, once per call.
            foreach(UnitTemporalStatModifier unitTemporalStatModifier in _buffEffects)
            {
                OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(unitTemporalStatModifier.StatModifierType, _buffDuration, unitTemporalStatModifier.Modifier * _buffMultiplier);
            }
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            if(!HasVisualEffect)
                return;

            // Only switches the buffed look on; nothing in this class switches it off.
            OwningBaseUnit.VisualController.BaseUnitModel.SetBuffed(true);
        }
    }
}
