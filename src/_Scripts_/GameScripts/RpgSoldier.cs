/*
 * A humanoid unit with a dual-stick control scheme and a camera target that leads by input. With
 * Fire1 held, the lead is facing plus movement direction times _movementCameraForwardingStrength;
 * otherwise it is the movement direction alone. Either lead is scaled by the follow multiplier and
 * added to position and the base offset.
 */
using Assets.Scripts;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[Skip]
[JsonObject(memberSerialization: MemberSerialization.OptIn)]
public class RpgSoldier : BaseHumanoidUnit
{
    [JsonProperty]
    [SerializeField]
    private float _movementCameraForwardingStrength = 0.5f;
    
    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            // E.g. facing (0, 0, 1), input (1, 0, 0) and strength 0.5 give a lead of (0.5, 0, 1)
            // before scaling.
            return transform.position
                   + (transform.forward + input.MovementDirection * _movementCameraForwardingStrength) * CameraController.CameraFollowDistanceMultiplier
                   + CameraController.OriginalCameraFollowDelta;
        }
        
        return transform.position + input.MovementDirection * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    public override void SetControlScheme()
    {
        MonoSingleton<ControlManager>.instance.SetDualSticks();
    }
}
