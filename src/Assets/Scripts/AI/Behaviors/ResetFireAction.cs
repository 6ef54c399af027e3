/*
 * Publishes this task's own three-slot firing array, cleared to false, and succeeds, so no ability
 * remains marked as firing.
 */
using Assets.Scripts.AI.Behaviors;
using BehaviorDesigner.Runtime.Tasks;

public class ResetFireAction : Action
{
    public SharedBoolArray IsFiring;

    private const int NUM_OF_ABILITIES = 3;
    private readonly bool[] _isFiring = new bool[NUM_OF_ABILITIES];

    public override TaskStatus OnUpdate()
    {
        for (int i = 0; i < NUM_OF_ABILITIES; i++)
        {
            _isFiring[i] = false;
        }
        IsFiring.SetValue(_isFiring);

        return TaskStatus.Success;
    }

}
