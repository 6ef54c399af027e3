/*
 * Keeps a bug minion near its parent monster. It snaps the minion onto the parent when it strays
 * too far, and it picks random wander targets around the parent, which it writes to the shared
 * Target and ReachedTargetTrigger. It returns Running while a parent exists and Failure otherwise.
 */
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors.Bug_Minion
{
    public class BugMinionFollowParentAction : UnitAction<BugMinion>
    {
        public BehaviorDesigner.Runtime.SharedFloat DelayBetweenPathfinding;
        public BehaviorDesigner.Runtime.SharedFloat DistanceFromParentToTeleport;
        public BehaviorDesigner.Runtime.SharedFloat MaximumDistanceFromParent;
        public BehaviorDesigner.Runtime.SharedBool ReachedTargetTrigger;
        public BehaviorDesigner.Runtime.SharedVector3 Target;
        private float _nextWanderTime;

        public override void OnAwake()
        {
            base.OnAwake();

            if (!WelrenexNetworkManager.IsServer)
                return;
            
            // A non-positive delay pushes the next wander time to float.MaxValue, so reaching a
            // target alone cannot trigger a new pick until a range-based pick reschedules it.
            if (DelayBetweenPathfinding.Value <= 0)
                _nextWanderTime = float.MaxValue;
            else
                _nextWanderTime = 0f;
        }

        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            if(_unit.ParentMonster == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            if (!AiTools.IsInRange(transform.position, _unit.ParentMonster.transform.position,
                    DistanceFromParentToTeleport.Value))
            {
                transform.position = _unit.ParentMonster.transform.position;
            }
            
            // A zero Target means none is set, so the minion's own position is checked instead; a
            // new target is chosen when the target or the minion lies beyond
            // MaximumDistanceFromParent, or when the reached trigger is set after the delay.
            if ((Target.Value != new Vector3() && !AiTools.IsInRange(Target.Value, _unit.ParentMonster.transform.position, MaximumDistanceFromParent.Value)) ||
                (Target.Value == new Vector3() && !AiTools.IsInRange(transform.position, _unit.ParentMonster.transform.position, MaximumDistanceFromParent.Value)) ||
                (ReachedTargetTrigger.Value && Time.time >= _nextWanderTime))
            {
                _nextWanderTime = Time.time + DelayBetweenPathfinding.Value;
                ChooseNewTargetPosition();
            }
            
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Running;
        }

        private Vector3 FindPositionNearParent(float randomDistance)
        {
            // Zeroing y keeps the offset horizontal but can shorten it; for example, (0.6, 0.8, 0)
            // at distance 10 gives 6 units, so targets fall within the radius and never beyond it.
            var randomDirection = Random.onUnitSphere * randomDistance;
            randomDirection.y = 0;
            var position = _unit.ParentMonster.transform.position + randomDirection;
            return position;
        }

        private void ChooseNewTargetPosition()
        {
            Target.SetValue(FindPositionNearParent(MaximumDistanceFromParent.Value));
            ReachedTargetTrigger.SetValue(false);
        }
    }
}
