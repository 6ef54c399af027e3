/*
 * Charges a timed projectile weapon before it fires: FireWeapon only starts the charge, and
 * InternalTick fires once the active time passes the charge-up time.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

[Skip, JsonObject(memberSerialization: MemberSerialization.OptIn)]
public class PlasmaBlasterWeapon : TimedProjectileWeapon
{
    [SerializeField, Range(0, 5), JsonProperty] 
    [Tooltip("The time it takes for the shot to charge before firing")]
    private float _chargeupTime = 1f;

    protected override void FireWeapon(bool isFirstExecution, PlayerInputCommandInput input = null)
    {
        if (isMine || isServer)
        {
            // Locks movement input for the charge-up duration, on the owning client and on the
            // server.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.MovementInputLock, _chargeupTime, 1f);
        }
        
        if (isClient)
        {
            if (isMine)
            {
                SetRangeIndicatorForcfullyActive(true);
            }
            
            BaseWeaponModel.ActivateWarmupParticleSystems(_chargeupTime);
        }
    }

    protected override void InternalTick(bool isFirstExecution)
    {
        base.InternalTick(isFirstExecution);
        
        // Calls the base FireWeapon with no input, so the real shot happens here, and hides the
        // owner's range indicator.
        if (DidActiveTimeJustPassed(_chargeupTime))
        {
            base.FireWeapon(isFirstExecution, null);
            
            if (isMine)
            {
                SetRangeIndicatorForcfullyActive(false);
            }
        }
    }
}
