/*
 * Server-spawned bomb that explodes after a fixed duration while each client shows a countdown.
 * The server stores its network timestamp in a SyncVar and schedules Explode. Clients subtract
 * their measured delay from the duration, drive the timer particle systems with the remaining
 * time, and play a tick sound once per whole second. On explosion the server plays the effect,
 * applies area damage attributed to the owner's artillery weapon, asks the owning client to apply
 * the same damage, and destroys the object. The weapon is looked up in Bind on the server and in
 * OnAssignedToLocalPlayer on the owning client.
 */
using System.Collections;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PhysicsCastData))]
public class TimedBomb : PlayerOwnedServerObject
{
    #region Unity Variables

    [Tooltip("The layers to be damaged by this ability"), SerializeField]
    private LayerMask _damageMask;

    [Tooltip("What effect to generate on explosion"), SerializeField]
    private EffectType _explosionEffectType = EffectType.TimedBomb;

    /// <summary>
    /// Seconds until the server explodes the bomb; the client countdown starts from this value
    /// minus the network delay.
    /// </summary>
    [Range(0.1f, 10f)]
    [Tooltip("How long should the bomb take to explode"), SerializeField]
    private float _duration;

    [SerializeField, Tooltip("Dynamic damage amount the ability causes")]
    private DynamicDamageAmount _dynamicDamageAmount;

    [Tooltip("The particle systems to display the remaining time before exploding")]
    [SerializeField]
    private ParticleSystem[] _timerParticleSystems;

    /// <summary>
    /// Used with the duration to choose the spritesheet frame the countdown starts on.
    /// </summary>
    [Tooltip("The highest digit on the particle system's spritesheet")]
    [SerializeField]
    private int _timerSpritesheetMaxDigit = 5;

    #endregion

    #region Fields

    /// <summary>
    /// Network timestamp set on the server at spawn; clients read it in OnStartClient to work out
    /// how late they received the bomb.
    /// </summary>
    [SyncVar]
    private int _serverTimestampSyncVar = 0;

    private PhysicsCastData _physicsCastData;
    
    private ActivatedTapArtilleryProjectileWeapon _activatedTapArtilleryProjectileWeapon;
    /// <summary>
    /// Client-side seconds remaining; it feeds the particle lifetimes and the per-second sound, and
    /// is clamped at zero.
    /// </summary>
    private float _adjustedDuration;
    private AbilitySoundHandler _soundHandler;

    #endregion

    #region Methods

    private void Awake()
    {
        _physicsCastData = GetComponent<PhysicsCastData>();
        // May be null; Update checks for that before playing.
        _soundHandler = GetComponent<AbilitySoundHandler>();
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // Find the time difference from the server
        float delayInSeconds = NetworkUtil.GetDelayForLocalPlayer(_serverTimestampSyncVar);

        // Example: a duration of 3 and a delay of 0.2 s leave 2.8 s, so the countdown is shortened
        // by the time the spawn took to arrive.
        _adjustedDuration = _duration - delayInSeconds;
        this.SetTimers();
    }

    [ClientCallback]
    private void Update()
    {
        if (!NetworkClient.active)
        {
            return;
        }

        if ( !isClient )
        {
            return;
        }

        // Example: 2.05 s left gives 3; after a 0.1 s frame, 1.95 gives 2, so the whole-second
        // value changed and the tick plays once.
        int previousFloor = Mathf.CeilToInt(this._adjustedDuration);
        this._adjustedDuration -= Time.deltaTime;

        if (this._adjustedDuration <= 0f)
        {
            // Disabling the component stops further Update calls once the countdown is over.
            this.enabled = false;
            this._adjustedDuration = 0f;
        }
        else if (this._soundHandler != null && previousFloor != Mathf.CeilToInt(this._adjustedDuration))
        {
            // Fire on floor change every second only
            this._soundHandler.PlayOneShotClip();
        }
    }
    #region Client

    [Server]
    public override void Bind(BaseUnit owner)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void TimedBomb::Bind(BaseUnit)' called on client");
            return;
        }
        base.Bind(owner);
        // The server needs this weapon for the damage call in ExplodeCoroutine.
        _activatedTapArtilleryProjectileWeapon = owner.Abilities.GetAbility<ActivatedTapArtilleryProjectileWeapon>();
    }

    [Client]
    protected override void OnAssignedToLocalPlayer(BaseUnit unit)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void TimedBomb::OnAssignedToLocalPlayer(BaseUnit)' called on server");
            return;
        }

        base.OnAssignedToLocalPlayer(unit);
        // The owning client resolves the same weapon so that TargetOwnerExplosion has it when the
        // server calls it.
        _activatedTapArtilleryProjectileWeapon = unit.Abilities.GetAbility<ActivatedTapArtilleryProjectileWeapon>();
    }

    #endregion

    private void SetTimers()
    {
        // Example: max digit 5 and duration 3 give startFrame 0.4 and inverse 0.6. The curve then
        // runs from 0.4 at the start of a particle's life to 0.99 at its end, with tangents of
        // 0.6π out and 0.4π in.
        float startFrame = (_timerSpritesheetMaxDigit - _duration) / _timerSpritesheetMaxDigit;
        float inverse = (1 - startFrame);

        // Curve from default value of 0, 1 to the remaining time
        Keyframe start = new Keyframe(0, startFrame, 0, Mathf.PI * inverse);
        Keyframe end = new Keyframe(1, 0.99f, Mathf.PI * (1 - inverse), 0);

        var animationCurve = new AnimationCurve(start, end);

        for (int i = 0; i < _timerParticleSystems.Length; i++)
        {
            ParticleSystem ps = _timerParticleSystems[i];

            var main = ps.main;
            // The lifetime uses the delay-adjusted time so the frame curve ends when the countdown
            // does.
            main.startLifetime = this._adjustedDuration;

            var textureSheetAnimation = ps.textureSheetAnimation;
            textureSheetAnimation.frameOverTime = new ParticleSystem.MinMaxCurve(1,animationCurve);

            ps.Play();
        }
    }

    #region Server

    public override void OnStartServer()
    {
        base.OnStartServer();

        // Stamped at spawn so that clients can compare it against their own clock.
        this._serverTimestampSyncVar = NetworkTransport.GetNetworkTimestamp();

        // Explode is invoked by name, so renaming that method silently stops the bomb from
        // exploding.
        Invoke("Explode", this._duration);
    }

    [TargetRpc(channel = 1)]
    private void TargetOwnerExplosion(NetworkConnection ownerNetworkConnection)
    {
        // Runs on the owner's client and repeats there the damage the server already applied.
        DamageManager.ApplyExplosiveDamage(this._activatedTapArtilleryProjectileWeapon, this.transform.position, this._physicsCastData.ActualRange, this._dynamicDamageAmount.CalculatedDamage, (int)this._damageMask, this.Owner);
    }

    private void Explode()
    {
        this.StartCoroutine(this.ExplodeCoroutine());
    }

    private IEnumerator ExplodeCoroutine()
    {
        if (EffectManager.Instance != null)
        {
            // The range doubles as the effect scale; the owner's netId is sent when there is an
            // owner, otherwise an empty id.
            EffectManager.Instance.PlayEffectOnClients(this._explosionEffectType, this.transform.position, this._physicsCastData.ActualRange, 0, this.Owner ? this.Owner.netId : new NetworkInstanceId());
        }

        DamageManager.ApplyExplosiveDamage(this._activatedTapArtilleryProjectileWeapon, this.transform.position, this._physicsCastData.ActualRange, this._dynamicDamageAmount.CalculatedDamage, (int)this._damageMask, this.Owner);

        if (this.Owner != null)
        {
            NetworkConnection ownerConnection = this.Owner.NetworkController.GetNetworkConnection();
            if (ownerConnection != null)
            {
                TargetOwnerExplosion(ownerConnection);
                // One frame passes between the owner call and the destroy; without an owner
                // connection, the object is destroyed in the same frame.
                yield return null;
            }
        }

        NetworkServer.Destroy(this.gameObject);
    }
    #endregion

    #endregion
}
