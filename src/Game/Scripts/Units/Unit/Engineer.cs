/*
 * Computes where the camera should look for this humanoid unit. While fire is held, the view leans
 * along the unit's facing; otherwise it leans along the movement input. Network serialization adds
 * nothing and defers to the base class.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// A <see cref="BaseHumanoidUnit"/> subclass that has a modified set of logic.
/// </summary>
[Beebyte.Obfuscator.Skip]
[JsonObject(MemberSerialization.OptIn)]
public class Engineer : BaseHumanoidUnit
{
    #region Fields

    /// <summary>
    /// Scales how much movement input bends the firing view. At 0.5, a forward of (0,0,1) with
    /// movement (1,0,0) gives an offset direction of (0.5,0,1) before the follow multiplier is
    /// applied.
    /// </summary>
    [JsonProperty]
    [SerializeField]
    private float _movementCameraForwardingStrength = 0.5f;

    #endregion Fields

    #region Methods

    #region Overrides

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            return transform.position + (transform.forward + input.MovementDirection * _movementCameraForwardingStrength) * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
        }

        // With no input the movement direction is zero, so the view sits on the unit plus the
        // default follow delta.
        return transform.position + input.MovementDirection * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    #endregion Overrides

    #region SyncerWizardGenerated

    //Syncer Wizard generated -- do not remove this comment.

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool syncerresult = false;
        bool result = base.OnSerialize(writer, forceAll);
        // syncerresult stays false, so the return value is just whether the base class reported
        // data written.
        return syncerresult || result;
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion SyncerWizardGenerated
    #endregion Methods
}
