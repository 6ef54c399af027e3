/*
 * Clears steering by setting Rotation to short.MaxValue, the value VariableResetAction also starts
 * with, and movement to zero; it always succeeds.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class ResetMovementAction : Action
{
    public SharedShort Rotation;
    public SharedVector2 MovementDirection;

    public override TaskStatus OnUpdate()
    {
        Rotation.SetValue(short.MaxValue);
        MovementDirection.SetValue(Vector2.zero);

        return TaskStatus.Success;
    }
}
