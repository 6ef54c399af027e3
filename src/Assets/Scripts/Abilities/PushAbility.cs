/*
 * Pushes every unit the area ability finds away from the ability's position by setting a forced
 * velocity along the line from the center to the unit, with lag compensation turned on. With
 * falloff enabled, the force drops linearly from full strength at the center to zero at the actual
 * range, and units at or past that range are skipped. The client effect scales the particle system
 * to match the cast sphere's radius.
 */
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;

/// <summary>
/// Pushes back units in ability area
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[RequireComponent(typeof(PhysicsCastData))]
[Beebyte.Obfuscator.Skip]
public class PushAbility : BaseAreaOfEffectAbility
{
    #region Fields

    [SerializeField, Tooltip("The maximum force to push units away from the center"), JsonProperty, Range(1f, 500f)]
    private float _pushForce;

    [Tooltip("The effect's main particle system")] [SerializeField]
    private ParticleSystem _pushParticleSystem;

    [Tooltip("Should units near the center be pushed stronger than ones farther away"), SerializeField, JsonProperty]
    private bool _linearDistanceFalloff = true;

    [Tooltip("The base scale for the particle system (the matching scale for a range one pushback effect")]
    [SerializeField]
    private float _pushParticleSystemBaseScale = 0.05833333f;

    #endregion

    #region Properties

    /// <inheritdoc />
    protected override bool ShouldLagCompensate { get { return true; } }

    #endregion

    #region Methods

    /// <summary>
    /// <see cref="BaseAreaOfEffectAbility.ActivateLogicOnUnitInRange" />
    /// </summary>
    protected override void ActivateLogicOnUnitInRange(BaseUnit unit)
    {
        Vector3 direction = unit.transform.position - this.transform.position;

        float pushForce = _pushForce;
        if (_linearDistanceFalloff)
        {
            // Example: force 100, range 10 and a unit 4 away give 100 × (1 − 0.4) = 60; at a
            // distance of 10 or more the factor is zero or negative.
            pushForce *= 1.0f - direction.magnitude / this.PhysicsCastData.ActualRange;
        }

        // A zero or negative force is dropped here, so a unit past the range is never pulled
        // toward the center.
        if (pushForce <= 0)
        {
            return;
        }

        unit.MovementController.SetForcedVelocity(direction.normalized.ToVector2() * pushForce);
    }

    /// <inheritdoc />
    protected override void ActivateClientEffects(PlayerInputCommandInput input)
    {
        base.ActivateClientEffects(input);

        // The base scale matches a radius of one, so a radius of 6 gives a uniform scale of 0.35.
        _pushParticleSystem.transform.localScale = Vector3.one * _pushParticleSystemBaseScale * this.PhysicsCastData.SphereRadius;
        _pushParticleSystem.Play(withChildren: true);
    }

    #endregion
}
