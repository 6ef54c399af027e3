/*
 * Turns an auto-aim target into the local player's rotation input. When the unit becomes the local
 * player's, every ability, whether already present or registered later, is searched for a child
 * AutoAimComponent. The last one found becomes the component whose TargetAcquired events set the
 * stored target. On each tick where the unit is not stunned, the direction to that target is
 * written into the input's rotation.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitAutoAimController : BaseUnitController
    {
        /// <summary>
        /// The most recent target reported by TargetAcquired. It can be null, meaning no target.
        /// </summary>
        private Transform _autoAimTarget;

        private bool _shouldFaceAutoAimDirection = true;
        public AutoAimComponent AutoAimComponent { get; private set; }
        
        public bool ShouldFaceAutoAimDirection
        {
            get { return _shouldFaceAutoAimDirection; }
            set { _shouldFaceAutoAimDirection = value; }
        }

        private void AutoAimOnTargetAcquired(Transform target)
        {
            _autoAimTarget = target;
        }

        protected override void OnFlaggedAsLocalPlayerUnit()
        {
            Owner.Abilities.AbilityRegisteredHandler((ability, i) => { TryRegisterAutoAiming(ability); });
        }
        
        /// <summary>
        /// Skips registration while facing the auto-aim direction is disabled. A later ability that
        /// has the component replaces the stored component.
        /// </summary>
        public void TryRegisterAutoAiming(BaseAbility ability)
        {
            if (!ShouldFaceAutoAimDirection || ability == null)
            {
                return;
            }
            
            var autoAiming = ability.transform.GetComponentInChildren<AutoAimComponent>();
            if (autoAiming == null)
            {
                return;
            }

            AutoAimComponent = autoAiming;
            AutoAimComponent.TargetAcquired += AutoAimOnTargetAcquired;
        }
        
        public void Tick(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (Owner.StunStateHandler.IsStateActive)
            {
                return;
            }
            TryFaceAutoAimDirection(input, isFirstExecution);
        }
        
        private void TryFaceAutoAimDirection(PlayerInputCommandInput input, bool isFirstExecution)
        {
            // Rotation is overridden only on the first execution of an input, only when the unit
            // has control, and only when no ForwardBoosters modifier is active.
            if (AutoAimComponent == null
                || ShouldFaceAutoAimDirection == false
                || !isFirstExecution
                || !Owner.HasControl
                || Owner.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters) > 0f)
            {
                return;
            }
            
            if (_autoAimTarget == null)
            {
                // With no target, a fixed rotation value is written instead of a direction.
                input.Rotation = 32767;
            }
            else
            {
                // Converts the normalized direction from the unit to the target into the input's
                // short angle format.
                input.Rotation = Vector2Extensions.AsShortAngle((_autoAimTarget.position - transform.position).normalized);
            }
        }
        
        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool baseWritten = base.OnSerialize(writer, forceAll);
            return baseWritten;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
        }


    }
}
