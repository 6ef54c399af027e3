/*
 * Flies a helicopter air unit by adding input-driven velocity on each command and frames the
 * camera ahead of its moving model. Instances that are clients but not the server discard the
 * Rigidbody when they start, so physics runs only where the server is.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// Responsible for handling the logic for the "Helicopter" unit.
/// </summary>
[Beebyte.Obfuscator.Skip]
[JsonObject(MemberSerialization.OptIn)]
public class Helicopter : AirUnit
{
    #region Fields

    /// <summary>
    /// A small weight for movement input while firing, so facing and velocity dominate the firing
    /// view.
    /// </summary>
    [JsonProperty]
    [SerializeField]
    private float _fireCameraForwardingStrength = 0.05f;

    #endregion Fields

    #region Methods

    #region Overrides

    /// <summary>
    /// Triggered when the instance has started on the client.
    /// </summary>
    public override void OnStartClient()
    {
        base.OnStartClient();

        // A host is both server and client and keeps its Rigidbody; only remote clients lose it.
        if(!isServer)
        {
            Destroy(GetComponent<Rigidbody>());
        }
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        if (input.IsFire1)
        {
            return VisualController.Model.position + (transform.forward + input.MovementDirection * _fireCameraForwardingStrength + MovementController.Velocity.AsVector3()) * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
        }

        // The view leads by current velocity, so a hovering helicopter is framed on its model.
        return VisualController.Model.position + MovementController.Velocity.AsVector3() * CameraController.CameraFollowDistanceMultiplier + CameraController.OriginalCameraFollowDelta;
    }

    /// <summary>
    /// Handles the specified <see cref="PlayerInputCommandInput"/>.
    /// </summary>
    /// <param name="input">The <see cref="PlayerInputCommandInput"/>.</param>
    /// <param name="isFirstExecution">if set to <c>true</c> [is first execution].</param>
    public override void HandleInput(PlayerInputCommandInput input, bool isFirstExecution)
    {
        // Boundary control runs before the input-lock check, so it still applies while movement
        // input is locked.
        MovementController.TryControlGameBoundaries(input, isFirstExecution);

        // This is an exact comparison with zero, so any nonzero lock value blocks input velocity.
        if (TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.MovementInputLock).Equals(0.0f))
        {
            Vector3 direction = input.MovementDirection;
            // Example: direction (1,0,0), movement speed 4, Speed modifier 1 and Freeze 0.25 give
            // a velocity of length 4 × 1 × 0.75 = 3. A Freeze of 1 gives zero.
            Vector3 velocity = direction * MovementController.CalculatedMovementSpeed * TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Speed) * (1.0f - TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.Freeze));
            // The input velocity is added to the current velocity rather than replacing it.
            MovementController.SetForcedVelocity(MovementController.Velocity + velocity.ToVector2());
        }

        base.HandleInput(input, isFirstExecution);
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
        return syncerresult || result;
    }

    public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }

    #endregion SyncerWizardGenerated
    #endregion Methods
}
