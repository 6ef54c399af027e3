/*
 * Holdable beam that shields one target while the input is held. On the server, pressing takes the
 * unit under the auto-aim target and gives it the ShieldedBy state, and releasing removes that
 * state. The server also rechecks distance on a fixed-time interval and drops the shield once the
 * target is beyond MaxRange; the owner's death drops it too. Every removal path goes through
 * TryRemoveShield, which clears _targettedUnit and the auto-aim lock. Clients only mirror the hold
 * state into the auto-aim lock.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[Skip]
	[JsonObject(MemberSerialization.OptIn)]
    public class ShieldGunAbility : BaseBuffAbility, IRayBezierController
    {
        [SerializeField]
        [Header("Visuals Fields")]
        [Tooltip("The bezier controller of the shield gun's ray visual")]
        private BezierController _rayBezierController;
        public BezierController RayBezierController { get { return _rayBezierController; } }
        
        [Range(0.1f, 1f)]
        [Tooltip("The time interval to check if an active shield target is too far")]
        [JsonProperty]
        [Header("Logic Fields")]
        [SerializeField] 
        private float _checkDistanceInterval = 0.2f;
        /// <summary>
        /// The currently shielded unit. It is null when no shield is active, which makes
        /// TryRemoveShield do nothing.
        /// </summary>
        private BaseUnit _targettedUnit;
        private float _nextDistanceCheckTime;

        protected override void Start()
        {
            base.Start();

            if (OwningBaseUnit != null)
                OwningBaseUnit.Damageable.Died += ((Damageable damageable) => { TryRemoveShield(); });
        }

        /// <summary>
        /// No candidate target is filtered out.
        /// </summary>
        protected override bool InternalShouldIgnoreEvaluationFunction(Transform targetToCheck, BaseUnit unit)
        {
            return false;
        }

        /// <summary>
        /// Nothing happens per shot; all effects come from the hold transitions.
        /// </summary>
        protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input)
        {
        }

        protected override void OnHoldStatusChanged(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            base.OnHoldStatusChanged(isHolding, isFirstExecution, inputMessage);

            if (isServer)
                HandleHoldStatusChangedServer(isHolding);
            
            if (isClient)
                HandleHoldStatusChangedClient(isHolding);
        }

        private void HandleHoldStatusChangedClient(bool isHolding)
        {
            AutoAimComponent.IsLockedOnTarget = isHolding;
        }

        private void HandleHoldStatusChangedServer(bool isHolding)
        {
            if (isHolding)
            {
                // Pressing with no target does nothing. If the target has no BaseUnit,
                // _targettedUnit is left null and the later release does nothing.
                if (AutoAimComponent.TargetedTransform == null)
                    return;

                _targettedUnit = AutoAimComponent.TargetedTransform.GetComponent<BaseUnit>();
                if(_targettedUnit == null)
                    return;

                ApplyShield();
            }
            else
            {
                TryRemoveShield();
            }
        }

        private void ApplyShield()
        {
            // Duration -1 is passed here, and the same -1 is passed when the state is removed in
            // TryRemoveShield.
            _targettedUnit.StatesHandler.AddUnitState(Assets.Scripts.Types.UnitStateType.ShieldedBy, this, OwningBaseUnit,-1);
            AutoAimComponent.IsLockedOnTarget = true;
        }

        private void TryRemoveShield()
        {
            if(_targettedUnit == null)
                return;

            // Clearing the reference and the lock makes a later call, such as death after release,
            // return early.
            _targettedUnit.StatesHandler.RemoveUnitState(Assets.Scripts.Types.UnitStateType.ShieldedBy, this, OwningBaseUnit, -1);
            _targettedUnit = null;
            AutoAimComponent.IsLockedOnTarget = false;
        }

        protected override void InternalTick(bool isFirstExecution)
        {
            base.InternalTick(isFirstExecution);

            // Checks run only on the server, on the first execution, while a shield is active.
            // Example: with an interval of 0.2 and a check at fixedTime 10.0, the next check runs
            // at or after 10.2.
            if(!isServer || !isFirstExecution || _targettedUnit == null || _nextDistanceCheckTime > Time.fixedTime)
                return;

            _nextDistanceCheckTime = Time.fixedTime + _checkDistanceInterval;

            //Check for if the Target is moved too far from the gun then remove the shield
            var distanceFromUnitAndGun = (_targettedUnit.transform.position - transform.position).magnitude;
            if(distanceFromUnitAndGun > MaxRange)
                TryRemoveShield();
        }

        protected override void ActivateServerBuffLogic(BaseUnit targettedUnit)
        {
            // Shielding goes through the hold handlers instead, so this buff entry point throws.
            throw new Exception("ActivateServerBuffLogic should never be called on ShieldGunAbility!");
        }
    }


}
