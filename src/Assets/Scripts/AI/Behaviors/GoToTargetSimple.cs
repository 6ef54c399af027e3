/*
 * Steers a unit toward the shared Target each tick by writing a movement vector and a facing angle
 * into shared variables. It returns Success once close enough and Running otherwise.
 */
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class GoToTargetSimple : Action
{
    public SharedVector3 Target;
    public SharedVector2 MovementDirection;
    public SharedShort Rotation;

    private BaseUnit _unit;
    private Vector3 _currentPosition;

    public SharedBool ReachedTargetTrigger;

    private const float MIN_STOPPING_DISTANCE = 0.1f;

    public override void OnAwake()
    {
        _unit = GetComponent<BaseUnit>();
    }

    public override TaskStatus OnUpdate()
    {
        // In artillery mode the crosshair is what moves toward the target, so distance is measured
        // from the crosshair instead of the unit.
        _currentPosition = _unit.ArtilleryController.IsArtilleryMode
            ? _unit.ArtilleryController.Crosshair.transform.position
            : transform.position;

        Vector3 direction = Target.Value - _currentPosition;
        // Distance is full 3D, including height; for example, a target 0.08 away stops the unit
        // and one 0.12 away keeps it moving.
        if (direction.magnitude <= MIN_STOPPING_DISTANCE)
        {
            MovementDirection.SetValue(Vector2.zero);
            ReachedTargetTrigger.SetValue(false);
            return TaskStatus.Success;
        }

        Debug.DrawLine(Target.Value + Vector3.down * 30f, Target.Value + Vector3.up * 30f);

        MovementDirection.SetValue(direction.ToVector2());
        Rotation.SetValue(direction.normalized.AsShortAngle());
        return TaskStatus.Running;
    }
}
