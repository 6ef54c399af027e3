using UnityEngine;

/// <summary>
/// A rocket fired by <see cref="RocketBarrageProjectileWeapon"/>
/// It explodes with damage when it comes in contact with another object
/// </summary>
public class RocketBarrageProjectile : TimedProjectile
{
    #region Fields

    /// <summary>
    /// A reference to the <see cref="RocketBarrageProjectileWeapon"/> that fired this projectile
    /// </summary>
    protected RocketBarrageProjectileWeapon ProjectileWeapon;

    #endregion

    #region Methods

    /// <summary>
    /// Set the forward of this rocket
    /// </summary>
    /// <param name="forward">Forward Vector3</param>
    public virtual void SetRocketForward(Vector3 forward)
    {
        // _forward must be set before Fire, because FireProjectile builds the velocity from it and
        // never reads transform.forward.
        _forward = forward;
        transform.forward =_forward;
    }

    /// <summary>
    /// Spawn this projectile onto the scene for all clients
    /// </summary>
    protected override void FireProjectile()
    {
        ProjectileWeapon = Weapon as RocketBarrageProjectileWeapon;
        if (ProjectileWeapon == null)
        {
            Debug.LogError("Projectile weapon spawned from non-projectile weapon!");
            Destroy(this.gameObject);
            return;
        }

        // This override does not call the base version, so the lifetime is always set here and no
        // distance limit is applied.
        _forcedDestructionTime = Time.fixedTime + ProjectileWeapon.MaximumProjectileLifetime;
        _velocity = _forward * ProjectileWeapon.FireSpeed;
    }

    #endregion
}
