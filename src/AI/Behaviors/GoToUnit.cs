/*
 * Each tick, while the seeker is idle, re-requests a path to the shared unit's current position,
 * then lets the inherited path following run.
 */
namespace Assets.Scripts.AI.Behaviors
{
    public class GoToUnit : GoToTarget
    {

        #region public members.

        public BehaviorDesigner.Runtime.SharedBaseUnit Unit;

        #endregion
    
        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            // Null checks let the task fall through to base path following when no unit is
            // assigned; the IsDone gate avoids new requests while one is pending.
            if (Unit != null && Unit.Value != null && PathSeeker.IsDone())
            {
                SeekTarget(Unit.Value.transform.position);
            }

            return base.OnUpdate();
        }
    }
}
