/*
 * Initialises the shared firing, rotation, movement and timing variables at awake. Each tick it
 * then clears Target and, when requested, restamps LastActionTime; it always returns Running.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class VariableResetAction : UnitAction<BaseUnit>
{
    public SharedBoolArray IsFiring;
    public SharedShort Rotation;
    public SharedVector2 MovementDirection;
    public SharedVector2 Target;
    public SharedFloat ReactionTime;
    public SharedFloat LastActionTime;

    public SharedBool ResetLastActionTime;
    private const int NUM_OF_ABILITIES = 3; //#LIMITATION

    public override void OnAwake()
    {
        base.OnAwake();

        //Enemy start calculating when it is spawned
        LastActionTime.SetValue(Time.time);

        // A new three-slot array is created here, so abilities past index 2 cannot be flagged.
        IsFiring.SetValue(new bool[NUM_OF_ABILITIES]);
        for (int i = 0; i < NUM_OF_ABILITIES; i++)
        {
            IsFiring.Value[i] = false;
        }

        Rotation.SetValue(short.MaxValue);
        MovementDirection.SetValue(Vector2.zero);
    }

    public override TaskStatus OnUpdate()
    {
        // Target is written only when it is not already zero.
        if (Target.Value != Vector2Util.Zero)
        {
            Target.SetValue(Vector2Util.Zero);
        }
        
        if (ResetLastActionTime.Value)
        {
            LastActionTime.SetValue(Time.time);
        }

        // Clearing the flag makes each request restamp the time exactly once.
        ResetLastActionTime.SetValue(false);

        return TaskStatus.Running;
    }
}
