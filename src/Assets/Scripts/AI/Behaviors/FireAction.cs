/*
 * Action that raises the firing flag for the ability at AbilityIndex and, depending on how that
 * ability aims, steers toward the nearest enemy through the shared Rotation, MovementDirection or
 * Target values. OnAwake settles the aiming style once. OnUpdate fails when no enemy is known,
 * otherwise handles that style and keeps Running unless FireOnce is set.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class FireAction : UnitAction<BaseUnit>
    {
        private PhysicsCastData _physicsCastData;
        
        public SharedInt AbilityIndex;
        public SharedUnitData UnitData;
        public SharedBoolArray IsFiring;
        public SharedShort Rotation;
        public SharedBool FireOnce;
        public SharedVector2 Target;
        public SharedVector2 MovementDirection;
        
        private AimingControls _aimingControls;

        public override void OnAwake()
        {
            base.OnAwake();
            
            var ability = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value);
            // Abilities that are neither kind of damage ability are fired without aiming.
            if (!(ability is BaseDamageAbility) && !(ability is BaseMonsterDamageAbility))
            {
                _aimingControls = AimingControls.NoAiming;
                return;
            }

            _aimingControls = AbilityUtil.GetAimingControls(_unit, AbilityIndex.Value);
            // Movement aiming on a unit with turn speed needs a physics-cast shape to test for
            // hits before firing.
            if (_aimingControls == AimingControls.Movement && _unit.MovementController.HasTurnSpeed)
            {
                _physicsCastData = ability.GetComponent<PhysicsCastData>();
                if (_physicsCastData == null)
                    Debug.LogError($"Can't evaluate MoveToAim ability {_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).Type} of {_unit.Type} - Not a physics cast ability");
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            var enemyData = AiTools.FindNearestEnemy(UnitData.Value);
            if (enemyData == null || !enemyData.Unit)
                return TaskStatus.Failure;
            
            switch (_aimingControls)
            {
                case AimingControls.AutoAim:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                case AimingControls.Movement:
                    // Without that shape, a turning unit waits in Running and never fires.
                    if (_physicsCastData == null && _unit.MovementController.HasTurnSpeed)
                        return TaskStatus.Running;
                    if (_physicsCastData != null)
                    {
                        // Uses the same non-building layer masks as CanFireConditional; with no
                        // hit, the task fails before raising the flag.
                        var hitDamageables = AOEWeaponUtil.GetValidHitDamageables(transform.position, transform.rotation, _physicsCastData, _unit.Type.IsMonsterUnitType() ? 642851328 : 16777472);
                        if (hitDamageables.Count == 0)
                            return TaskStatus.Failure;
                    }
                    else
                        MoveRotateTowardsEnemy(enemyData);
                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                case AimingControls.DualStick:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    RotateTowardsEnemy(enemyData);
                    break;
                case AimingControls.Tap:
                    var tapWeapon = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value) as ActivatedTapArtilleryProjectileWeapon;
                    if (tapWeapon == null)
                    {
                        Debug.LogWarningFormat("Can't shoot tap ability {0} of {1}", AbilityIndex, gameObject.name);
                        return TaskStatus.Failure;
                    }
                    IsFiring.Value[AbilityIndex.Value] = true;
                    // The target is written only while the weapon listens for a tap; the flag is
                    // raised either way.
                    if (!tapWeapon.IsListeningToTap)
                        break;
                    var tapPosition = enemyData.Unit.transform.position;
                    // Height is dropped so the tap lands on the ground plane.
                    tapPosition.y = 0;
                    Target.SetValue(tapPosition.ToVector2());
                    break;
                case AimingControls.NoAiming:
                    IsFiring.Value[AbilityIndex.Value] = true;
                    break;
                default:
                    // An unknown style logs an error but still reaches the status checks below
                    // without raising the flag.
                    Debug.LogError($"No aiming control handle for {_aimingControls}");
                    break;
            }

            if (!FireOnce.Value && _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).IsCurrentlyActive)
                return TaskStatus.Running;
            
            // FireOnce yields Success after this tick; otherwise the task stays Running and
            // reasserts its flag on every tick.
            return FireOnce.Value ? TaskStatus.Success : TaskStatus.Running;
        }
        
        private void RotateTowardsEnemy(UnitData enemyData)
        {
            var difference = (enemyData.Unit.transform.position - transform.position);
            var direction = difference.normalized;
            var angle = direction.AsShortAngle();
        
            // Skips writing Rotation when the computed angle already equals the current yaw within
            // float.Epsilon.
            if (Math.Abs(angle - transform.rotation.eulerAngles.y) <= float.Epsilon)
                return;
            
            Rotation.SetValue(angle);
        }
        
        private void MoveRotateTowardsEnemy(UnitData enemyData)
        {
            // The offset to the enemy is written without normalizing.
            MovementDirection.SetValue((enemyData.Unit.transform.position - transform.position).ToVector2());
        }
    }
}
