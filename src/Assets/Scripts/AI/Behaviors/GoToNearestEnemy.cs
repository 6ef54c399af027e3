/*
 * Movement task that paths to the first unit in the shared Units list whenever the seeker is idle;
 * with an empty list, only GoToTarget's update runs.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToNearestEnemy : GoToTarget
    {
        public SharedUnitData Units;

        public override TaskStatus OnUpdate() {
            if (Units.Value.Count > 0) {
                if (PathSeeker.IsDone()) {
                    SeekTarget(Units.Value[0].Unit.transform.position);
                }
            }
            return base.OnUpdate();
        }
    }
}
