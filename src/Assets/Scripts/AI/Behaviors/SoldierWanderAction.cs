/*
 * Random walk: it starts on a random heading and each tick turns that heading by a random angle
 * within plus or minus RandomAngleChange. It writes the heading as movement and succeeds.
 */
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class SoldierWanderAction : Action
{
    public SharedVector2 MovementDirection;
    private Vector3 _direction = Vector3.forward;
    public SharedFloat RandomAngleChange = 10;

    public override void OnAwake()
    {
        base.OnAwake();
        // This is the integer Range overload, so the start heading is a whole degree from 0 to
        // 179.
        _direction = Quaternion.Euler(0, Random.Range(0, 180), 0) * Vector3.forward;
    }

    public override TaskStatus OnUpdate()
    {
        _direction = Quaternion.Euler(0, Random.Range(-RandomAngleChange.Value, RandomAngleChange.Value), 0) * _direction;
        MovementDirection.SetValue(_direction.ToVector2());
        return TaskStatus.Success;
    }
}
