/*
 * A temporary spherical barrier, sized by _range, that shows its damage visually and reports which
 * damageables are inside it. On the server it kills itself after _maxLifetime. Once dead, it waits
 * _destroyedAnimationsDuration before destroying the networked object. On clients, health changes
 * emit hit particles and toggle crack objects by the fraction of health lost. Death triggers the
 * destroyed animation and particles and stops the looping ability sound. GetProtectedDamageables
 * lets other code ask what the shield currently covers.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

[Skip, RequireComponent(typeof(SphereCollider), typeof(Damageable))]
[JsonObject(MemberSerialization.OptIn)]
public class EnergyShield : BaseSpawnable
{
    [JsonProperty, SerializeField, Header("Logic")]
    private LayerMask _protectionLayerMask;

    [SerializeField, Range(1, 50)]
    private float _range = 15f;

    [SerializeField, Range(1, 20), JsonProperty]
    private float _maxLifetime = 5;

    [Tooltip("The delay before destroying this object, after its health reaches 0 (this time is for playing animations)")]
    [SerializeField]
    float _destroyedAnimationsDuration = 1;

    [Tooltip("The gameobjects displaying the barrier's damaged states (additive)"), SerializeField, Header("Visual")]
    private GameObject[] _cracksGameObjects;

    [Tooltip("This particle system emits when the shield is hit / destroyed"), SerializeField]
    private ParticleSystem _shieldHitParticleSystem;

    [Tooltip("The amount of particles to release from above particle system, when the shield receives damage equal to its max health"), SerializeField]
    private int _shieldHitMaxParticleCount;

    [Tooltip("This particle system emits one particle when cracks appear or the shield is destroyed"), SerializeField]
    private ParticleSystem _shockwaveParticleSystem;

    private SphereCollider _sphereCollider;
    private Animator _animator;

    protected override void Awake()
    {
        base.Awake();

        _sphereCollider = GetComponent<SphereCollider>();
        _animator = GetComponentInChildren<Animator>();
    }

    protected override void OnSimpleAttributesApplied()
    {
        base.OnSimpleAttributesApplied();

        // The whole object scales with _range, which also scales the sphere collider used by
        // GetProtectedDamageables.
        transform.localScale = Vector3.one * _range;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Damageable.HealthChanged += DamageableOnHealthChanged;
        Damageable.Died += OnDiedClient;

        // Runs the handler once at start so the cracks match any health already lost before this
        // client started the object.
        DamageableOnHealthChanged(Damageable, Damageable.CurrentLife);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        Damageable.Died += OnDiedServer;
        // Lifetime expiry goes through Damageable.Kill, so it takes the same death path as damage.
        Invoke("AutoDestroy", _maxLifetime);
    }

    private void AutoDestroy()
    {
        Damageable.Kill(false);
    }

    [Client]
    private void DamageableOnHealthChanged(Damageable damageable, float deltaHealth)
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void EnergyShield::DamageableOnHealthChanged(Damageable,System.Single)' called on server");
            return;
        }
        // The particle count follows remaining life: 20 max particles at 60 of 100 life emits
        // (int)(20*60/100) = 12.
        if (damageable.CurrentLife < damageable.StartingLife)
        {
            _shieldHitParticleSystem.Emit((int)(_shieldHitMaxParticleCount * damageable.CurrentLife / Damageable.StartingLife));
        }

        // A dead shield keeps its current cracks; OnDiedClient handles the death visuals.
        if (!damageable.IsAlive)
        {
            return;
        }

        // Cracks grow in equal bands of lost health. With 3 crack objects there are 4 bands, so at
        // 60 of 100 life the index is floor(0.4*4) = 1 and only the first crack shows. At 20 life
        // it is floor(0.8*4) = 3 and all three show.
        int index = Mathf.FloorToInt((1 - damageable.CurrentLife / damageable.StartingLife) * (_cracksGameObjects.Length + 1));
        for (int i = 0; i < _cracksGameObjects.Length; i++)
        {
            GameObject crackObject = _cracksGameObjects[i];
            // Only objects whose state must change are touched. Each change, showing or hiding,
            // emits one shockwave particle, so hits within the same band emit none.
            if (crackObject.activeInHierarchy == i < index)
            {
                continue;
            }

            crackObject.SetActive(i < index);
            _shockwaveParticleSystem.Emit(1);
        }

    }

    private void OnDiedServer(Damageable damageable)
    {
        // Destruction is delayed so clients have time to play the destroyed animation.
        StartCoroutine(DestroyedDelayed());
    }

    private void OnDiedClient(Damageable damageable)
    {
        AbilitySoundHandler abilitySoundHandler = GetComponent<AbilitySoundHandler>();
        if (abilitySoundHandler != null) abilitySoundHandler.StopLoopSequence();

        // The destroyed animation trigger is set on the Animator found among children in Awake.
        _animator.SetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.Destroyed]);
        _shieldHitParticleSystem.Emit(_shieldHitMaxParticleCount / 3);
        _shockwaveParticleSystem.Emit(1);
    }

    private IEnumerator DestroyedDelayed()
    {
        yield return new WaitForSeconds(_destroyedAnimationsDuration);
        NetworkServer.Destroy(gameObject);
    }

    public List<Damageable> GetProtectedDamageables()
    {
        // The radius is the collider radius times the X scale, which matches the uniform scale set
        // from _range.
        Collider[] hitColliders = PhysicsCastingUtil.SphereCast(transform.position, _sphereCollider.radius * transform.localScale.x, (int)_protectionLayerMask);

        if (hitColliders == null || hitColliders.Length == 0)
        {
            // Returns null rather than an empty list when nothing is hit.
            return null;
        }

        // The list is created only when the first Damageable is found, so hits with no Damageable
        // also lead to a null return.
        List<Damageable> damageables = null;

        foreach (Collider hitCollider in hitColliders)
        {
            Damageable damageable = hitCollider.GetComponent<Damageable>();
            if (damageable == null)
            {
                continue;
            }

            if (damageables == null)
            {
                damageables = new List<Damageable>();
            }

            damageables.Add(damageable);
        }

        return damageables;
    }
}
