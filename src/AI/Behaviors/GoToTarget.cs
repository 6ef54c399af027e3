/*
 * Defines GoToSetTarget, which paths to the shared Target vector whenever the seeker is idle.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToSetTarget : GoToTarget
    {
        public BehaviorDesigner.Runtime.SharedVector3 Target;
        public BehaviorDesigner.Runtime.SharedBool TargetReset;

        public override TaskStatus OnUpdate()
        {
            if (TargetReset.Value)
            {
                // Consuming the reset flag and dropping the current path makes a changed target
                // take effect instead of finishing the old route.
                TargetReset.SetValue(false);
                Path = null;
            }
            if (PathSeeker.IsDone()) {
                SeekTarget(Target.Value);
            }
            return base.OnUpdate();
        }
    }
}
