using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A weapon that fires a barrage of rockets at once
/// </summary>
[Skip]
[JsonObject(MemberSerialization.OptIn)]
public class RocketBarrageProjectileWeapon : TimedProjectileWeapon
{
    #region Fields

    /// <summary>
    /// How the rockets should spread in the cone
    /// </summary>
    public enum SpreadDirection
    {
        Right,
        Left
    };

    /// <summary>
    /// Left starts at -AngleOffset/2 and steps positive; Right starts at +AngleOffset/2 and steps
    /// negative.
    /// </summary>
    [Tooltip("The shooting spread direction")]
    [SerializeField]
    private SpreadDirection _spreadDirection;

    /// <summary>
    /// This is set by FireWeapon and decremented once per rocket, on both server and client. Firing
    /// stops when it reaches zero.
    /// </summary>
    protected int _remainingProjectilesToFire;

    /// <summary>
    /// The timer counts down in FixedUpdate. It starts at 0, so the first rocket fires on the first
    /// step after FireWeapon.
    /// </summary>
    protected float _timer;

    private float _currentAngle;

    private float _currentAngleOffset;

    [Tooltip("The delay amount between each rocket firing")]
    [SerializeField]
    private float _delayBetweenRockets = 0.1f;

    [SerializeField, Tooltip("The amount of rockets to fire")]
    private int _rocketAmountToFire = 5;

    [Tooltip("The firing angle cone")]
    [SerializeField]
    private float _firingCone = 30;

    #endregion

    #region Properties

    /// <summary>
    /// The angle offset for each angle
    /// </summary>
    public float AngleOffset
    {
        // Example: a 30 degree cone with 5 rockets gives a 6 degree step. With Left the angles are
        // -3, 3, 9, 15 and 21.
        get { return Mathf.Abs(this._firingCone / this.RocketAmountToFire); }
    }

    /// <summary>
    /// The amount of rockets to fire
    /// </summary>
    protected int RocketAmountToFire
    {
        get { return _rocketAmountToFire; }
    }

    /// <summary>
    /// Delay between each rocket
    /// </summary>
    protected float DelayBetweenRockets
    {
        get { return _delayBetweenRockets; }
    }

    #endregion

    #region Methods

    /// <summary>
    /// <see cref="TimedProjectileWeapon.Start" />
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // The component stays disabled so FixedUpdate does not fire until FireWeapon starts a
        // barrage.
        this.enabled = false;
    }

    /// <summary>
    /// Fire a barrage of rockets from the weapon
    /// </summary>
    /// <param name="isFirstExecution">Is it the first update function for this shoot weapon?</param>
    protected override void FireWeapon(bool isFirstExecution, Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput input)
    {
        // Only run once for shoot button
        if (!isFirstExecution || (!this.isServer && this.OwningBaseUnit != null && !this.OwningBaseUnit.IsMine))
        {
            // The barrage is started only on the first execution of a press. It runs on the
            // server, or on a client only for its own unit or an unowned weapon.
            return;
        }

        if (_spreadDirection == SpreadDirection.Left)
        {
            _currentAngle =  -AngleOffset / 2;
            _currentAngleOffset = AngleOffset;
        }

        if (_spreadDirection == SpreadDirection.Right)
        {
            _currentAngle = AngleOffset / 2;
            _currentAngleOffset = -AngleOffset;
        }

        
        this._remainingProjectilesToFire = this.RocketAmountToFire;
        this._timer = 0.0f;

        // Enabling the component lets FixedUpdate release the rockets one by one.
        this.enabled = true;
    }

    /// <summary>
    /// Rocket missle logic
    /// </summary>
    protected void FixedUpdate()
    {
        if (!this.CanFire())
        {
            return;
        }

        var ownerNetworkConnection = this.OwningBaseUnit != null ? OwningBaseUnit.NetworkController.GetNetworkConnection() : null;
        var newRocket = (RocketBarrageProjectile)Instantiate(this.ProjectilePrefab, this.FirePosition, this.FireRotation);

        // SetRocketForward must run before FireRocket, because the rocket's velocity is built from
        // the forward set here.
        this.SetRocketForward(newRocket, this._currentAngle);
        this.FireRocket(newRocket, ownerNetworkConnection);
        // TryStopFiring comes after FireRocket so the count already includes this rocket. The last
        // rocket disables the component in the same step.
        this.TryStopFiring();
        this.ResetTimer();
    }

    /// <summary>
    /// Reset the timer for rocket firinging
    /// </summary>
    protected void ResetTimer()
    {
        // Reset the timer after firing a rocket
        this._timer = this._delayBetweenRockets;
    }

    /// <summary>
    /// Check the time interval to fire rockets
    /// </summary>
    /// <returns>Can fire rockets?</returns>
    private bool CanFire()
    {
        // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step length.
        this._timer -= Time.deltaTime;

        if (this._timer < 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Try stopping this rocket
    /// </summary>
    protected virtual void TryStopFiring()
    {
        if (this._remainingProjectilesToFire > 0)
        {
            return;
        }

        this.enabled = false;
    }

    /// <summary>
    /// Fire the rocket
    /// </summary>
    /// <param name="rocketBarrageProjectile">The instantiated rocket projectile</param>
    /// <param name="ownerNetworkConnection">The connection of the owner</param>
    protected void FireRocket(RocketBarrageProjectile rocketBarrageProjectile, NetworkConnection ownerNetworkConnection)
    {
        rocketBarrageProjectile.Fire(this, ownerNetworkConnection, this.OwningBaseUnit);

        TryPlaySound(AbilitySoundType.OneShot);

        // A client keeps its rocket as a local instance. Only the server sets up the connection
        // data and spawns the rocket to the network.
        if (!this.isServer)
        {
            this._remainingProjectilesToFire--;
            return;
        }

        rocketBarrageProjectile.GetComponent<NetworkConnectionDataControl>().Setup(true, ownerNetworkConnection);

        NetworkServer.Spawn(rocketBarrageProjectile.gameObject);

        this._remainingProjectilesToFire--;
    }

    /// <summary>
    /// Sets the forwards to be the rotation with the offset angle,
    /// </summary>
    /// <param name="rocket">The rocket to adjust forward</param>
    /// <param name="currentAngle">The current angle this rocket should be shot at</param>
    protected virtual void SetRocketForward(RocketBarrageProjectile rocket, float currentAngle = 0.0f)
    {
        Vector3 newForwardDirection = Quaternion.Euler(new Vector3(0, currentAngle, 0)) * this.FireForwardDirection;
        rocket.SetRocketForward(newForwardDirection);
        // Each call advances the angle, so it must be called exactly once per rocket fired.
        _currentAngle += _currentAngleOffset;
    }

    #endregion
}
