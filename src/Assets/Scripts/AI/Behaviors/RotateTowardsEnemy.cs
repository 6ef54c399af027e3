/*
 * Turns the unit toward the nearest detected enemy, succeeding once facing it and running until
 * then.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class RotateTowardsEnemy : RotateTowardsPosition
    {
        public SharedUnitData UnitData;

        public override TaskStatus OnUpdate()
        {
            UnitData nearestUnit = AiTools.FindNearestEnemy(UnitData.Value);
            // The second check uses Unity's null test, which catches units that were destroyed but
            // are still listed.
            if (nearestUnit == null || !nearestUnit.Unit)
                return TaskStatus.Failure;

            if (RotateTowards(nearestUnit.Unit.transform.position))
                return TaskStatus.Success;
            else
                return TaskStatus.Running;
           
        }
    }
}
