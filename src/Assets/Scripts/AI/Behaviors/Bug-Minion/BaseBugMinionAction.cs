/*
 * Abstract base for bug-minion tasks: subclasses call SetTarget to request a path through the
 * minion's Seeker, then call HandleMovement each tick to steer along it by writing a movement
 * angle into the shared controller input. The path arrives asynchronously through the seeker
 * callback and is consumed waypoint by waypoint, while Target and DidReachTarget record progress
 * for subclasses.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors.Bug_Minion
{
    public abstract class BaseBugMinionAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedControllerInput Input;
        private Path _path;
        
        protected BugMinion Minion { get; private set; }

        protected bool DidReachTarget { get; private set; }
        protected Vector3? Target { get; private set; }
        
        public override void OnAwake()
        {
            base.OnAwake();
            
            Minion = GetComponent<BugMinion>();
            
            // Behavior tree can't be handled on client side
            if (!WelrenexNetworkManager.IsServer)
                return;
            
            if (Minion == null)
                throw new Exception($"No unit component found on {GetType()} ({gameObject.name})!");
        }

        protected void SetTarget(Vector3 target)
        {
            // Requesting the same unreached target again is ignored, so calling this every tick
            // does not restart pathfinding.
            if (Target == target && DidReachTarget == false)
                return;
            
            // While the seeker is still busy the request is dropped and Target keeps its old
            // value, yet DidReachTarget is still cleared below.
            if(Minion.Seeker.IsDone())
            {
                Target = target;
                Minion.Seeker.StartPath(transform.position, target, path =>
                {
                    _path = path;
                });
            }

            DidReachTarget = false;
        }

        protected void HandleMovement()
        {
            if (_path == null)
                return;

            if (DidReachTarget)
                return;

            if (Target.HasValue && IsInRange(transform.position, Target.Value, 1f))
            {
                DidReachTarget = true;
                return;
            }

            
            var pointOnPath = Vector3.zero;

            // Waypoints within 0.3 units are discarded so steering always aims at the next point
            // not yet reached.
            while (_path.path.Count > 0)
            {
                pointOnPath = (Vector3)_path.path[0].position;
                
                if (Vector3.Distance(pointOnPath, transform.position) < 0.3f)
                {
                    _path.path.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            // An exhausted path also counts as arrival, even when Target itself was not within 1
            // unit.
            if (_path.path.Count == 0)
            {
                DidReachTarget = true;
                return;
            }

            var difference = pointOnPath - transform.position;
            // Only the heading toward the current waypoint is written into the shared input, which
            // must be non-null here.
            Input.Value.MovementAngle = difference.normalized.AsShortAngle();
        }

        protected static bool IsInRange(Vector3 a, Vector3 b, float maxRange)
        {
            return Vector3.Distance(a, b) <= maxRange;
        }
    }
}
