/*
 * Behavior-tree action that declares unit data, flee and stand distances, movement direction and
 * rotation as shared inputs; its update reads none of them and reports Failure.
 */
using BehaviorDesigner.Runtime.Tasks;

public class FleeFromMonsterAction : BehaviorDesigner.Runtime.Tasks.Action
{
	public Assets.Scripts.AI.Behaviors.SharedUnitData Data;
	public BehaviorDesigner.Runtime.SharedFloat FleeDistance;
	public BehaviorDesigner.Runtime.SharedVector2 MovementDirection;
	public BehaviorDesigner.Runtime.SharedInt Rotation;
	public BehaviorDesigner.Runtime.SharedFloat StandDistance;

	public override TaskStatus OnUpdate() {
		
		return TaskStatus.Failure;
	}
}
