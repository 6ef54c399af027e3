/*
 * Stores the unit's current life in a shared variable, giving WasDamaged a new baseline, and
 * always succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class HealthChanged : Action
{
    public SharedFloat CurrentLifeLastTimeChecked;

    protected BaseUnit _unit;

    public override void OnAwake()
    {
        base.OnAwake();

        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        CurrentLifeLastTimeChecked.SetValue(_unit.Damageable.CurrentLife);
        return TaskStatus.Success;
    }
}
