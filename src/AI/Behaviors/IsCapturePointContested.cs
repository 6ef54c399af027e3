/*
 * Narrows the inherited capture-point check, succeeding only when the uncaptured point this unit
 * stands in also has an army inside it.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using AI;

namespace AI.Behaviors
{
    public class IsCapturePointContested : IsInCapturePoint
    {
        public override TaskStatus OnUpdate()
        {
            // Uses the first matching point found by the base class, so only that point is tested
            // for an army.
            var capturePoint = InCapturePoint();

            if (capturePoint == null)
            {
                return TaskStatus.Failure;
            }

            return capturePoint.IsArmyInPoint() ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
