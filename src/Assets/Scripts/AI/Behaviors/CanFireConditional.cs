/*
 * Conditional that decides whether the ability at AbilityIndex may fire now and reports the answer
 * through Reaction. OnAwake fixes the fire range and aiming style once. OnUpdate checks the
 * cooldown and a target, taken from the shared Target vector or the nearest enemy, then judges
 * movement-aimed abilities on turning units by a physics cast and all others by distance limits.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class CanFireConditional : ReactionConditional
    {
        /// <summary>
        /// Extra range allowed beyond the fire range for aimed abilities; for example, a range of
        /// 10 accepts targets up to 14 away.
        /// </summary>
        private const float FIRE_RANGE_BUFFER = 4f;

        public BehaviorDesigner.Runtime.SharedInt AbilityIndex;
        public BehaviorDesigner.Runtime.SharedBool IgnoreCooldown;
        public SharedUnitData UnitData;
        
        public BehaviorDesigner.Runtime.SharedFloat MinimumRange = 0;
        public BehaviorDesigner.Runtime.SharedVector3 Target;
        public bool AttackBuildings;
        
        private float _fireRange;
        private PhysicsCastData _physicsCastData;
        private AimingControls _aimingControls;
        
        public override void OnAwake()
        {
            base.OnAwake();
            
            // In artillery mode the range is the artillery weapon's blast radius, and distance is
            // measured later from the crosshair; the range itself is decided only at awake time.
            _fireRange = _unit.ArtilleryController.IsArtilleryMode ? _unit.Abilities.GetAbility<ArtilleryProjectileWeapon>(false).BlastRadius : BotUtil.GetBotAbilityRange(_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value));
            
            var ability = _unit.Abilities.GetAbilityByIndex(AbilityIndex.Value);
            // Non-damage abilities other than HumanInfestation, plus MissileStrike and
            // ChargedDash, are treated as needing no aim, which removes the upper range check.
            if ((!ability.IsDamageAbility() && ability.Type != AbilityType.HumanInfestation) || ability.Type == AbilityType.MissileStrike)
            {
                _aimingControls = AimingControls.NoAiming;
                return;
            }

            if (ability.Type == AbilityType.ChargedDash)
            {
                _aimingControls = AimingControls.NoAiming;
                return;
            }
            
            _aimingControls = AbilityUtil.GetAimingControls(_unit, AbilityIndex.Value);
            // Units that must turn to aim by moving are checked by casting the ability's own
            // PhysicsCastData shape.
            if (_aimingControls == AimingControls.Movement && _unit.MovementController.HasTurnSpeed)
            {
                _physicsCastData = ability.GetComponent<PhysicsCastData>();
                if (_physicsCastData == null)
                    Debug.LogError($"Can't evaluate MoveToAim ability {_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).Type} of {_unit.Type} - Not a physics cast ability");
            }
        }

        public override TaskStatus OnUpdate()
        {
            // No seen units, or an unready cooldown when cooldowns are not ignored, rules out
            // firing before any target is sought.
            if (UnitData.Value.Count == 0 || (!IgnoreCooldown.Value && !_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value).Cooldown.IsReady))
                return Reaction(false);

            Vector3 targetPosition;
            // A zero Target vector counts as unset, so the nearest enemy is used instead.
            if (Target.Value == default)
            {
                var enemyData = AiTools.FindNearestEnemy(UnitData.Value);
                if (enemyData == null || !enemyData.Unit)
                    return Reaction(false);
                targetPosition = enemyData.Unit.transform.position;
            }
            else
                targetPosition = Target.Value;

            if (_aimingControls == AimingControls.Movement && _unit.MovementController.HasTurnSpeed)
            {
                if(_physicsCastData == null)
                    return Reaction(false);
                
                // The cast uses the unit's current position and rotation, so this succeeds only if
                // the shape already covers a valid target.
                var hitDamageables = AOEWeaponUtil.GetValidHitDamageables(transform.position, transform.rotation, _physicsCastData, GetLayerMask());

                if (hitDamageables.Count == 0)
                    return Reaction(false);
                
                return Reaction(true);
            }
            
            var fromPosition = _unit.ArtilleryController.IsArtilleryMode ? _unit.ArtilleryController.Crosshair.transform.position : transform.position;
            var distance = Vector3.Distance(targetPosition, fromPosition);
            
            // A MinimumRange of 0 disables the lower bound, and NoAiming abilities skip the upper
            // bound.
            if((_aimingControls != AimingControls.NoAiming && distance > _fireRange + FIRE_RANGE_BUFFER) || (MinimumRange.Value > 0 && distance < MinimumRange.Value))
                return Reaction(false);

            // Bug minions get no buffer, even for NoAiming abilities; for example, a range of 10
            // and a distance of 12 fails here.
            if (_unit.Type == UnitType.BugMinion && distance > _fireRange)
                return Reaction(false);
                
            
            return Reaction(true);
        }

        private LayerMask GetLayerMask()
        {
            // Monster units pick between two masks depending on AttackBuildings; every other unit
            // uses a third.
            if (_unit.Type.IsMonsterUnitType())
                return AttackBuildings ? 524288 : 642851328;
            return 16777472;
        }
    }
}
