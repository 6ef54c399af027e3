/*
 * Turns the unit toward the shared TargetPosition, returning Success once aligned and Running
 * while still turning.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class RotateTowardsTarget : RotateTowardsPosition
    {
        public SharedVector3 TargetPosition;

        public override TaskStatus OnUpdate()
        {
            if (RotateTowards(TargetPosition.Value))
                return TaskStatus.Success;
            else
                return TaskStatus.Running;

          
        }
    }
}
