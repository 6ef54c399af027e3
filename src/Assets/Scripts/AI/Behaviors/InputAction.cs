/*
 * Turns the shared AI variables into the same input message a player client sends, then feeds it
 * to the unit every tick. One message instance is reused across ticks and overwritten in full each
 * time.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Assets.Scripts.AI.Behaviors;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

public class InputAction : UnitAction<BaseUnit>
{
    public SharedBoolArray IsFiring;
    public SharedVector2 MovementDirection;
    public SharedShort Rotation;
    public SharedVector2 Target;
    private readonly PlayerInputCommandInput _msg = new PlayerInputCommandInput();

    /// <inheritdoc />
    public override TaskStatus OnUpdate()
    {
        _msg.MovementAngle = MovementDirection.Value.AsShortAngle();
        _msg.Rotation = Rotation.Value;
        _msg.Commands = 0;
        
        // IsFiring needs at least three entries; they map to the three fire slots.
        _msg.IsFire1 = IsFiring.Value[0];
        _msg.IsFire2 = IsFiring.Value[1];
        _msg.IsFire3 = IsFiring.Value[2];
        _msg.Target = Target.Value;
        // Any non-zero target counts as a tap.
        _msg.DidTap = _msg.Target != Vector2Util.Zero;
        _msg.IsOverUiElement = false;
        //pass same message as client
        _unit.HandleInput(_msg, true);
        return TaskStatus.Running;
    }
}
