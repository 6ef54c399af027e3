/*
 * Drives a mountable gatling turret that follows its gunner. The mountable unit reports gunner
 * attach and detach, and one GatlingTurretGunner is accepted at a time. While a gunner is attached
 * the component stays enabled, so Update copies the gunner's rotation onto the turret base. On
 * clients, fire input restarts a timed barrel spin that ramps up and down. The gunner hands over
 * its weapon's firing point through InitGatlingTurret, and detaching destroys that firing point.
 */
using System.Collections;
using Assets.Scripts.Units.Network;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component that houses the <see cref="GatlingTurret"/> unit logic.
/// </summary>
/// <seealso cref="UnityEngine.Networking.NetworkBehaviour" />
[NoNeedToSkip]
[RequireComponent(typeof(BaseNetworkedMountableUnit), typeof(Building))]
public class GatlingTurret : NetworkBehaviour
{
    #region Fields

    [SerializeField]
    private Transform _baseTurret;

    [SerializeField]
    private Transform _firingPointPosition;

    [SerializeField]
    private Transform _barrel;

    [Range(0f, 360f)]
    [SerializeField]
    [Tooltip("The base turret's rotation speed")]
    private float _baseTurretRotationSpeed = 2f;

    [Range(0f, 1f)]
    [SerializeField]
    [Tooltip("The time it takes to lerp the animation")]
    private float _animationLerpTime = 1f;

    [SerializeField]
    [Tooltip("The rotation speed for the barrel animation")]
    [Range(0f, 1000f)]
    private float _barrelRotationAnimationSpeed = 1000f;

    private Transform _currentFiringPoint;
    private Damageable _damageable;
    private GatlingTurretGunner _attachedGunner;
    private bool _animateBarrel;
    /// <summary>
    /// Ramps between 0 and 1 and scales the barrel spin speed.
    /// </summary>
    private float _animationTimeScale;

    #endregion Fields

    #region Properties

    public float BaseTurretRotationSpeed
    {
        get
        {
            return _baseTurretRotationSpeed;
        }
    }

    public Damageable Damageable
    {
        get
        {
            return _damageable;
        }
    }

    public BaseNetworkedMountableUnit NetworkedMountableUnit
    {
        get;
        private set;
    }

    #endregion Properties

    #region Methods

    void Awake()
    {
        _damageable = GetComponent<Damageable>();
        NetworkedMountableUnit = GetComponent<BaseNetworkedMountableUnit>();
        NetworkedMountableUnit.AttachedGunnerUnit += OnAttachedGunnerUnit;
    }

    public void InitGatlingTurret(Transform firingPoint)
    {
        _currentFiringPoint = firingPoint;
        // Reparenting with a zeroed local pose puts the weapon's firing point at the turret's
        // firing position and makes it move with the turret.
        _currentFiringPoint.SetParent(_firingPointPosition);
        _currentFiringPoint.localPosition = Vector3.zero;
        _currentFiringPoint.localRotation = Quaternion.identity;
    }

    private void OnAttachedGunnerUnit(BaseGunnerUnit gunnerUnit)
    {
        // A null gunner from the event means the seat was vacated.
        if (gunnerUnit == null)
        {
            DeassignGunner();
            return;
        }

        if (_attachedGunner != null)
        {
            Debug.LogError("Already has an attached gunner");
            return;
        }

        GatlingTurretGunner gunner = gunnerUnit as GatlingTurretGunner;

        if (gunner == null)
        {
            Debug.LogError("No GatlingTurretGunner found");
            return;
        }

        _attachedGunner = gunner;
        _attachedGunner.Damageable.Died += OnGunnerDied;
        // Enabling the component starts Update. DeassignGunner and the checks at the top of Update
        // switch it back off.
        enabled = true;
    }

    private void OnGunnerDied(Damageable damageable)
    {
        DeassignGunner();
    }

    private void DeassignGunner()
    {
        if (_currentFiringPoint != null)
        {
            Destroy(_currentFiringPoint.gameObject);
        }

        _attachedGunner = null;
        enabled = false;
    }

    [Client]
    private IEnumerator DisableTurretAnimation(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        _animateBarrel = false;
    }

    [Client]
    public void TryActivateTurretAnimation()
    {
        _animateBarrel = true;

        // Restarting the coroutine pushes the stop time back, so repeated firing within
        // _animationLerpTime keeps the barrel spinning.
        StopCoroutine("DisableTurretAnimation");
        StartCoroutine("DisableTurretAnimation", _animationLerpTime);
    }

    private void Update()
    {
        if (!_damageable.IsAlive || _attachedGunner == null || !_attachedGunner.Damageable.IsAlive || !_attachedGunner.gameObject || !_baseTurret || _baseTurret == null)
        {
            enabled = false;
            return;
        }

        // This runs on server and client alike, so the turret base matches the gunner's facing
        // everywhere.
        _baseTurret.rotation = _attachedGunner.transform.rotation;

        if (!isClient)
        {
            return;
        }

        TurretAnimation();
    }

    [Client]
    private void TurretAnimation()
    {
        if (_animateBarrel && _animationTimeScale < 1)
        {
            // Example: with _animationLerpTime at 1 and 60 frames per second, the scale rises by
            // about 1/60 each frame and reaches full speed in about a second.
            _animationTimeScale += Time.deltaTime / _animationLerpTime;
        }
        else if (!_animateBarrel && _animationTimeScale > 0)
        {
            _animationTimeScale -= Time.deltaTime / _animationLerpTime;
        }

        if (_animationTimeScale > 0)
        {
            // At full scale the barrel turns _barrelRotationAnimationSpeed degrees per second
            // about its local z axis.
            _barrel.Rotate(new Vector3(0, 0, _barrelRotationAnimationSpeed) * _animationTimeScale * Time.deltaTime, Space.Self);
        }
    }

    #endregion Methods
}
