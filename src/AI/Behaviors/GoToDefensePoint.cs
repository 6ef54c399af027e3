/*
 * Movement task that paths toward a spot near the first registered defense point whenever the
 * previous path search has finished, then runs GoToTarget's update.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Units;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class GoToDefensePoint : GoToTarget
{
    private const float distanceFromTarget = 15.0f;
    public override TaskStatus OnUpdate()
    {
        if (PathSeeker.IsDone() && NetworkedBuildingManager.Instance.DefensePoints.Count > 0)
        {
            var position = NetworkedBuildingManager.Instance.DefensePoints[0].transform.position;
            // Places the goal 15 units out from the defense point, along the line toward the unit;
            // for example, a point at (0,0,0) and a unit at (30,0,0) give (15,0,0).
            position += (transform.position - position).normalized * distanceFromTarget;
            SeekTarget(position);
        }
        return base.OnUpdate();
    }
}
