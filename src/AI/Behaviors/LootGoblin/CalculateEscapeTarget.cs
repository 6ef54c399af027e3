/*
 * Picks a point Distance away from the owning unit, directly opposite it from this goblin. It
 * writes that point as both Target and WonderingPoint and raises TargetReset. It fails without an
 * owner.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Units.Monster;

public class CalculateEscapeTarget : UnitAction<LootGoblin>
{
    #region public members

    #region shared members.

    public SharedVector3 WonderingPoint;
    public SharedVector3 Target;
    public SharedBool TargetReset;
    public SharedFloat Distance;

    #endregion

    #endregion

    public override TaskStatus OnUpdate()
    {
        if (_unit.OwningUnit == null)
        {
            return TaskStatus.Failure;
        }

        // A goblin at (0,0,0) with its owner at (0,0,-5) and Distance 10 gets (0,0,10); if both
        // share a position, the normalized vector is zero and the goblin's own position is used.
        var escapeDirection = (_unit.transform.position + (_unit.transform.position - _unit.OwningUnit.transform.position).normalized * Distance.Value);
        TargetReset.SetValue(true);
        Target.SetValue(escapeDirection);
        WonderingPoint.SetValue(escapeDirection);

        return TaskStatus.Success;
    }
}
