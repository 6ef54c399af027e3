/*
 * Movement task that, each time the seeker is idle, paths to the influence map's highest-influence
 * grid node, skipping the request when none is returned, then runs GoToTarget's update.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class GoToHighestInfluenceAction : GoToTarget
{
    public override TaskStatus OnUpdate() {
        if (PathSeeker.IsDone()) {
            Pathfinding.GridNode node = Directives.InfluenceMap.GetNodeWithHighestInfluence();
            if (node != null) {
                SeekTarget((Vector3)node.position); 
            }
        }  
        return base.OnUpdate();
    }
}
