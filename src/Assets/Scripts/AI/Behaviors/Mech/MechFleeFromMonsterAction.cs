/*
 * Reports success on every tick; when life ratio drops below EscapeLifePercent it first calls
 * FleeFromMonster, which writes nothing to the shared movement or rotation variables.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Assets.Scripts.AI.Behaviors;
using UnityEngine;

/// <summary>
/// Mech fleeing behavior.
/// </summary>
public class MechFleeFromMonsterAction : Action
{
    #region public members.

    public SharedUnitData Data;
    public SharedFloat FleeDistance;
    public SharedFloat EscapeLifePercent;
    public SharedVector2 MovementDirection;
    public SharedInt Rotation;

    #endregion
    private BaseUnit _unit;

    public override void OnAwake()
    {
        base.OnAwake();

        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        // Strict comparison, so a ratio equal to EscapeLifePercent skips the call.
        if (_unit.Damageable.LifeRatio < EscapeLifePercent.Value)
        {
            FleeFromMonster();
            return TaskStatus.Success;
        }
        return TaskStatus.Success;
    }

    private void FleeFromMonster()
    {

    }
}
