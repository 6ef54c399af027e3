/*
 * Gives a unit a timed flight as the child of a CompositeDurationAbility, taking its duration from
 * that parent. Start finds the parent composite and the owning unit's AirborneHandler, logging an
 * error if either is missing. Activation is refused, with the cooldown reset, if the unit is
 * already airborne. Otherwise it sets the unit airborne and adds a speed modifier for the parent's
 * duration, and StopLogic lands the unit again. On clients it plays Ascend with movement
 * suppressed, then Descend once a timer of the same duration ends.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    /// <summary>
    /// No field declared in this class carries JsonProperty, so with opt-in serialization none of
    /// them is written to JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn), Skip]
    public class JetpackAbility : BaseAbility
    {
        [Tooltip("Movement speed modifier when activated (0 = rooted, 2 = 200% movement speed)")]
        [SerializeField, Range(0, 4)]
        float _movementSpeedModifier = 1.5f;

        /// <summary>
        /// Both are assigned in Start; if Start returns early with an error, they stay null.
        /// </summary>
        AirborneHandler _airborneHandler;
        CompositeDurationAbility _compositeDurationAbility;

        public JetpackAbility() { }

        protected override void Start()
        {
            base.Start();
            if (transform.parent == null)
            {
                Debug.LogError("JetpackAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }
            // Looked up only on the direct parent transform, not further up the hierarchy.
            _compositeDurationAbility = transform.parent.GetComponent<CompositeDurationAbility>();
            if (_compositeDurationAbility == null)
            {
                Debug.LogError("JetpackAbility expects to be nested under a CompositeDurationAbility!");
                return;
            }

            // The airborne state belongs to the owning unit, not to this ability's object.
            _airborneHandler = OwningBaseUnit.GetComponent<AirborneHandler>();
            if (_airborneHandler == null)
            {
                Debug.LogError($"Jetpack on non-airborne unit {OwningBaseUnit.name}!");
            }
        }

        protected override void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input)
        {
            // Resetting the cooldown means a refused activation does not use up the cooldown, and
            // no speed modifier or sound is applied.
            if (_airborneHandler.IsAirborne)
            {
                Cooldown.Reset();
                return;
            }

            ActivateJetpack(isFirstExecution, true);
            // Using the parent's duration ties the speed boost to the composite ability rather
            // than to StopLogic.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed, _compositeDurationAbility.AbilityDuration, _movementSpeedModifier);
        }

        public override void StopLogic(bool isFirstExecution)
        {
            base.StopLogic(isFirstExecution);
            // The base stop logic runs before the unit is set back to grounded.
            ActivateJetpack(isFirstExecution, false);
        }

        /// <summary>
        /// True plays StartLoop and sets the unit airborne, false plays EndLoop and grounds it, and
        /// isFirstExecution is passed on to SetAirborne.
        /// </summary>
        void ActivateJetpack(bool isFirstExecution, bool isJetPackActive)
        {
            if (isJetPackActive)
            {
                TryPlaySound(AbilitySoundType.StartLoop);
            }
            else
            {
                TryPlaySound(AbilitySoundType.EndLoop);
            }
            _airborneHandler.SetAirborne(isJetPackActive, isFirstExecution);
        }

        protected override void ActivateClientEffects(PlayerInputCommandInput input)
        {
            _compositeDurationAbility.BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Ascend);
            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.SupressMovement, true);

            // Descend is driven by a timer of the parent's duration, not by StopLogic.
            PromiseUtils.WaitFor(_compositeDurationAbility.AbilityDuration)
                .Done(TryTriggerDescendAnimation);
        }

        void TryTriggerDescendAnimation()
        {
            // For a dead unit, movement stays suppressed and Descend is not triggered.
            if (!OwningBaseUnit.Damageable.IsAlive)
            {
                return;
            }

            OwningBaseUnit.VisualController.ModelAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.SupressMovement, false);
            _compositeDurationAbility.BaseAbilityModel.ActivateAnimation(AnimatorConsts.AnimatorParameterName.Descend);
        }
    }
}
