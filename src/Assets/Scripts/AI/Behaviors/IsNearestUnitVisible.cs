/*
 * Compares the first entry of the visible and hidden unit lists. It succeeds when no units are
 * hidden, or when the first visible unit is strictly closer; ties fail.
 */
using BehaviorDesigner.Runtime.Tasks;
using Assets.Scripts.AI.Behaviors;

public class IsNearestUnitVisible : Conditional
{
    public SharedUnitData UnitData;
    public SharedUnitData HiddenUnitData;

    public override TaskStatus OnUpdate()
    {
        // With nothing visible the check fails even when hidden units exist.
        if (UnitData.Value.Count == 0)
        {
            return TaskStatus.Failure;
        }

        if (HiddenUnitData.Value.Count == 0)
        {
            return TaskStatus.Success;
        }

        if (UnitData.Value[0].Distance < HiddenUnitData.Value[0].Distance)
        {
            return TaskStatus.Success;
        }

        return TaskStatus.Failure;
    }
}
