/*
 * Holds the shared turning logic. It compares the angle to a point with the unit's current yaw
 * and, if they are not aligned, requests a turn. The request goes through movement or through
 * Rotation, depending on the aiming controls of the ability chosen at awake.
 */
using Assets.Scripts.Abilities;
using BehaviorDesigner.Runtime;
using UnityEngine;
using Assets.Scripts.Utils;
using System;
using UnityEngine.Networking;

namespace Assets.Scripts.AI.Behaviors
{
	public class RotateTowardsPosition : UnitAction<BaseUnit>
    {
        public SharedShort Rotation;
        public SharedVector2 MovementDirection;
        public SharedInt AbilityIndex;

        private AimingControls _aimingControls;

        public override void OnAwake()
        {
            base.OnAwake();
            _aimingControls = _unit.GetAimingControls(AbilityIndex.Value);
        }

        protected bool RotateTowards(Vector3 position)
        {
            Vector3 direction2Position;
            var direction = position - transform.position;
            
            direction2Position = direction.normalized;
            

            var shortAngle = direction2Position.AsShortAngle();
            // A remainder near zero counts as aligned; an angle of -90 against a yaw of 270 gives
            // -360 % 360 = 0.
            if (Math.Abs((shortAngle - transform.rotation.eulerAngles.y) % 360f) <= 0.001f)
            {
                return true;
            }

            else if (_aimingControls == AimingControls.Movement)
            {
                // With movement aiming, facing is requested by writing the direction to the point
                // as movement.
                MovementDirection.SetValue((position - transform.position).ToVector2());
            }
            else
            {
                Rotation.SetValue(shortAngle);
            }
            return false;
        }
    }
}
