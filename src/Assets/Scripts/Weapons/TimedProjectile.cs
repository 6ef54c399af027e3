using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A projectile that has a maximum lifetime and is not instantiated by the NetworkServer
/// Projectile movement and position will always start on the server and then go to the client
/// </summary>
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(Rigidbody))]
public class TimedProjectile : BaseProjectile
{
    #region Fields

    /// <summary>
    /// _velocity is sync bit 2 and _forward is sync bit 4. The setters and the serializers must
    /// agree on these bits.
    /// </summary>
    [SyncVar] 
    protected Vector3 _velocity;

    [SyncVar] 
    protected Vector3 _forward;

    /// <summary>
    /// A value of 0 means no forced lifetime. MoveProjectile checks it only when it is above 0.
    /// </summary>
    protected float _forcedDestructionTime;

    // If the weapon is a  distance projectiles, this represents the distance remaining for the missle
    private float _distanceRemaining;

    // if the speed up time > 0, how much time from the speed up time should be consumed in 1 frame
    [SerializeField]
    protected float _maxSpeedUpConsumePerFrame = 0.05f;

    [Tooltip("Will projectile play explosion effect and apply explosion damage"), SerializeField]
    protected bool _showExplosionVisualIfNoCollision = true;

    #endregion

    #region Methods

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Do not take over the projectile movement for the client if the server is considered the authority over the projectile
        // The client is given the authority status is they fired the projectile
        if (isServer)
        {
            return;
        }

        this.transform.forward = _forward;
    }

    private void FixedUpdate()
    {
        this.MoveProjectile();
    }

    /// <summary>
    /// Move the projectile based on the velocity
    /// </summary>
    protected virtual void MoveProjectile()
    {
        // If the forced destruction time is reached, destroy the projectile
        if (this._forcedDestructionTime > 0 && Time.fixedTime > this._forcedDestructionTime)
        {
            // A projectile past its lifetime explodes without moving on this step.
            Explode();
            return;
        }

        float consumedTimer = 0f;

        // Deal with speed up time
        if (SpeedUpTime > 0)
        {
            // Each step uses at most _maxSpeedUpConsumePerFrame of the speed-up time. Example:
            // 0.12 is used as 0.05, 0.05 and 0.02 over three steps, each added to that step's
            // time.
            consumedTimer = Mathf.Clamp(SpeedUpTime, 0, this._maxSpeedUpConsumePerFrame);
            SpeedUpTime -= consumedTimer;
        }

        if (this._velocity.x.IsInifintyOrNaN() || this._velocity.y.IsInifintyOrNaN() || this._velocity.z.IsInifintyOrNaN())
        {
            Debug.LogErrorFormat("Wrong velocity {0} for unit {1}", this._velocity, BaseUnit.name);
            // A velocity that is not finite is zeroed so the position cannot become invalid. The
            // projectile then stays in place until another limit ends it.
            this._velocity = Vector3.zero;
        }

        // The step uses the network delta time instead of Time.fixedDeltaTime.
        Vector3 movement = (_velocity * (WelrenexNetworkManager.NetworkDeltaTime + consumedTimer));

        this.transform.position = this.transform.position + movement;

        // Distance is tracked only when a limit was set at fire time. Once it crosses zero, this
        // check no longer passes, so Explode is not called again.
        if (this._distanceRemaining > 0)
        {
            this._distanceRemaining -= movement.magnitude;

            if (this._distanceRemaining <= 0)
            {
                this.Explode(showExplosionVisualIfNoCollision: _showExplosionVisualIfNoCollision);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // A real collision always shows the explosion visual, whatever
        // _showExplosionVisualIfNoCollision is set to.
        Explode(other, showExplosionVisualIfNoCollision: true);
    }
 
    /// <summary>
    /// Launches this projectile to a certain position
    /// </summary>
    protected override void FireProjectile()
    {
        TimedProjectileWeapon weapon = this.Weapon as TimedProjectileWeapon;

        if (weapon == null)
        {
            Debug.LogError("Projectile weapon spawned from non-TimedProjectileWeapon weapon!");
            Destroy(this.gameObject);
            return;
        }

        // Limits of zero or less are left unset, and unset limits are never checked.
        if (weapon.MaximumProjectileLifetime > 0)
        {
            this._forcedDestructionTime = Time.fixedTime + weapon.MaximumProjectileLifetime;
        }

        if (weapon.MaximumProjectileDistance > 0)
        {
            this._distanceRemaining = weapon.MaximumProjectileDistance;
        }

        // The velocity follows the transform's facing at the moment of firing.
        this._forward = this.transform.forward;
        this._velocity = _forward * weapon.FireSpeed;
    }

    #endregion

    public Vector3 Network_velocity
    {
        get { return _velocity; }
        set { SetSyncVar(value, ref _velocity, 2U); }
    }

    public Vector3 Network_forward
    {
        get { return _forward; }
        set { SetSyncVar(value, ref _forward, 4U); }
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool baseWritten = base.OnSerialize(writer, forceAll);
        // A full write sends both values with no dirty bits. OnDeserialize's initialState branch
        // reads them back in the same order.
        if (forceAll)
        {
            writer.Write(_velocity);
            writer.Write(_forward);
            return true;
        }
        bool wroteDirtyBits = false;
        if ((syncVarDirtyBits & 2U) != 0U)
        {
            if (!wroteDirtyBits)
            {
                // The dirty bits are written once, before the first changed value.
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            writer.Write(_velocity);
        }
        if ((syncVarDirtyBits & 4U) != 0U)
        {
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteDirtyBits = true;
            }
            writer.Write(_forward);
        }
        // The dirty bits are written even when nothing changed, because OnDeserialize always reads
        // them.
        if (!wroteDirtyBits)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return wroteDirtyBits || baseWritten;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            _velocity = reader.ReadVector3();
            _forward = reader.ReadVector3();
            return;
        }
        int dirtyBits = (int)reader.ReadPackedUInt32();
        // The reads must keep the write order: velocity first, then forward.
        if ((dirtyBits & 2) != 0)
        {
            _velocity = reader.ReadVector3();
        }
        if ((dirtyBits & 4) != 0)
        {
            _forward = reader.ReadVector3();
        }
    }
}
