/*
 * Movement task that follows the shared FollowTarget game object: each time the seeker is idle and
 * the object exists, it starts a path to the object's current position.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class GoToGameObject : GoToTarget
    {
        public SharedGameObject FollowTarget;
        public override TaskStatus OnUpdate()
        {
            if (PathSeeker.IsDone() && FollowTarget.Value != null && FollowTarget.Value.transform != null)
            {
                SeekTarget(FollowTarget.Value.transform.position);
            }
            
            return base.OnUpdate();
        }
    }
}
