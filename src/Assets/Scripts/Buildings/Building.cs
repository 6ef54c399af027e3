using System;
using Assets.Scripts.FX;
using Assets.Scripts.Interfaces;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Types;
using UI.HealthBar;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base class for all building classes
/// </summary>
[RequireComponent(typeof(Damageable), typeof(Collider))]
public class Building : MonoBehaviour, IResource<BuildingType>, Assets.Scripts.UI.IHasUiElements
{
    /// <summary>
    /// The height of the building destruction model 
    /// </summary>
    [SerializeField, Tooltip("The height of the building destruction model")]
    private float _buildingDestructionHeight = 10.0f;

    /// <summary>
    /// The type of this building if it has a visual model assigned to it
    /// </summary>
    [SerializeField, Tooltip("The type of this building if it has a visual model assigned to it")]
    private BuildingType _type;

    /// <summary>
    /// Offset of UI elements
    /// </summary>
    [SerializeField, Tooltip("Offset of UI elements")]
    private Vector3 _uiOffset;

    /// <summary>
    /// Base building camera shake intensity
    /// </summary>
    [Tooltip("Base building camera shake intensity")] 
    [SerializeField]
    private float _baseShakeIntensity = 0.08f;

    /// <summary>
    /// Building camera shake decay
    /// </summary>
    [SerializeField, Tooltip("Building camera shake decay")]
    private float _shakeDecay = 0.006f;

    /// <summary>
    /// Max building camera shake distance
    /// </summary>
    [Tooltip("Max building camera shake distance")] 
    [SerializeField]
    private float _maxShakeDistance = 80.0f;

    /// <summary>
    /// The props detection radius size
    /// </summary>
    [Tooltip("The props detection radius size")]
    [SerializeField, Range(1.0f, 15.0f)]
    private float _propsDetectionRadius = 2.0f;

    /// <summary>
    /// Pivot point UI elements following after
    /// </summary>
    [Tooltip("Pivot point UI elements following after")]
    [SerializeField] private Transform _uiFollowingPivot;

    /// <summary>
    /// The amount of objects to emit on every destruction (min, max)
    /// </summary>
    [Tooltip("The amount of objects to emit on every destruction (min, max)")]
    [SerializeField, Header("From To Animations")] 
    private Vector2 _emissionCountMinMax = new Vector2(5, 10);
    
    /// <summary>
    /// The duration of the from to animation of each emitted object, in seconds
    /// </summary>
    [Tooltip("The duration of the from to animation of each emitted object, in seconds")] 
    [SerializeField, Range(0, 2)]
    private float _fromToAnimationDuration = 0.3f;

    /// <summary>
    /// The variance of duration of the from to animation of each emitted object, in seconds
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f), Tooltip("The variance of duration of the from to animation of each emitted object, in seconds")]
    private float _fromToAnimationDurationVariance = 0.2f;
    
    /// <summary>
    /// The interval between emissions in seconds
    /// </summary>
    [Tooltip("The interval between emissions in seconds")]
    [SerializeField, Range(0, 2)]
    private float _emissionInterval = 0.08f;

    protected BaseEffect HitEffect = default;

    /// <summary>
    /// This is only set in StartClient, and effects use it as their spawn point.
    /// </summary>
    protected Vector3 BuildingsDestructionPosition;

    protected bool DidPlayHalfWayHitAnimation = false;

    /// <summary>
    /// A global event raised when a <see cref="Building"/> is destroyed on the server
    /// </summary>
    public static event Action<Building> BuildingDestroyedOnServerGlobally;

    /// <summary>
    /// A global event raised when a <see cref="Building"/> is destroyed on the client
    /// </summary>
    public static event Action<Building> BuildingDestroyedOnClientGlobally;

    /// <summary>
    /// The <see cref="UiOffset"/> of the <see cref="Assets.Scripts.UI.IHasUiElements"/>
    /// </summary>
    public Vector3 UiOffset => _uiOffset;

    /// <summary>
    /// The associated pivot target transform
    /// </summary>
    public Transform FollowPivotedTarget => _uiFollowingPivot;

    /// <summary>
    /// The type of building
    /// </summary>
    public BuildingType Type => _type;

    /// <summary>
    /// The collider of the building
    /// </summary>
    public Collider Collider => _collider;

    /// <summary>
    /// The building's <see cref="Damageable"/>
    /// </summary>
    public Damageable Damageable => _damageable;

    /// <summary>
    /// The <see cref="MaterialController"/> of the building
    /// </summary>
    public MaterialController MaterialController => _materialController;

    /// <summary>
    /// True if the building is a defense point
    /// </summary>
    public bool IsDefensePoint => _isDefensePoint;
    
    /// <summary>
    /// This is assigned from outside through SetDestructionValue.
    /// </summary>
    public float DestructionValue { get; private set; }
    
    /// <summary>
    /// This selects which destruction and hit effects play, and is assigned through
    /// SetDestructionValueType.
    /// </summary>
    public DestructionValueType DestructionValueType { get; private set; }

    private Damageable _damageable = default;
    
    private BaseEffect _destructionEffect = default;
    
    private static GameObject _clientContainer;

    private Collider _collider = default;
    
    private MaterialController _materialController = default;

    private bool _isDefensePoint = false;

    private BaseHealthBar _baseHealthBar = default;

    private GameObject _buildingHpIndication = default;

    private float _standardizedDestructionValue;

    /// <summary>
    /// This static flag guards the single activeSceneChanged subscription shared by all buildings.
    /// </summary>
    private static bool _isListeningToSceneChange;

    /// <summary>
    /// Called on the client when the building dies
    /// </summary>
    /// <param name="damageable"></param>
    private void OnDiedOnClient(Damageable damageable)
    {
        // The collider is disabled first, so the dead building stops taking hits and blocking
        // physics while the effects play.
        _collider.enabled = false;

        // Subscribers are notified before the renderers are destroyed.
        BuildingDestroyedOnClientGlobally.SafeInvoke(this);
        PlayDestructionEffect();
        PlayFromBuildingToBarParticles();
        // Destroys the GameObject of every Renderer found, including inactive ones. Defense points
        // keep their visuals.
        DestroyVisualComponents();
        TryDestroyPropsInRadius();
    }

    /// <summary>
    /// Plays the from the building to the UI (progress bar) particles
    /// </summary>
    private void PlayFromBuildingToBarParticles()
    {
        // Without the game UI, for example outside a match scene, no particles are sent to the
        // bar.
        if (GameUIManager.instance == null)
        {
            return;
        }
            
        GameUIManager.instance.CityDestructionProgressUi.PlayFromToBarParticles(transform.position, _standardizedDestructionValue);
    }
    
    /// <summary>
    /// Tries to destroy the props in radius, if there are any. If there are not clear. 
    /// </summary>
    private void TryDestroyPropsInRadius()
    {
        var y = transform.position.y + _collider.bounds.center.y;
        var center = new Vector3(transform.position.x, y, transform.position.z);
        
        // The mask 1 << 27 (134217728) limits the cast to physics layer 27 only. Colliders on that
        // layer without a CityProp are skipped below.
        var colliders = PhysicsCastingUtil.SphereCast(center, _propsDetectionRadius, 1 << 27);
        foreach (var cityCollider in colliders)
        {
            var cityProp = cityCollider.GetComponent<CityProp>();
            if (cityProp == null)
            {
                continue;
            }

            var normalizedDirection = (cityCollider.transform.position - transform.position).normalized;
            // Dropping y keeps props pushed horizontally, and the vector is not renormalized. For
            // example, (0.6, 0.8, 0) becomes (0.6, 0, 0), with length 0.6.
            var normalizedProjectedDirection = new Vector3(normalizedDirection.x, 0.0f, normalizedDirection.z); 
            cityProp.Animate(normalizedProjectedDirection);
        }
    }

    /// <summary>
    /// Called when there is a building hit indicator controller predicted death
    /// </summary>
    private void HitIndicationControllerOnPredictedDeath()
    {
        // Defense points never show the predicted-death effect. The result shares the
        // _destructionEffect field, so OnDestroy recycles whichever effect was stored last.
        if (EffectManager.Instance == null || IsDefensePoint)
        {
            return;
        }

        _destructionEffect =
            EffectManager.Instance.InstantiateAndPlayEffect(EffectType.BuildingDestructionPrediction,
                BuildingsDestructionPosition);
    }

    /// <summary>
    /// Plays the destruction effect of this building
    /// </summary>
    private void PlayDestructionEffect()
    {
        // Defense points get neither a destruction effect nor camera shake from here.
        if (_isDefensePoint)
        {
            return;
        }

        if (EffectManager.Instance != null)
        {
            GetDestructionEffect();
            SetEffectTransform(_destructionEffect);
        }
        
        // Shake only applies while the local player controls a unit.
        if (PlayerControllerClient.Me && PlayerControllerClient.Me.Unit)
        {
            CameraShake.instance.ShakeByDistance(transform, _baseShakeIntensity, _maxShakeDistance, _shakeDecay);
        }
    }

    /// <summary>
    /// Sets the effect's location
    /// </summary>
    /// <param name="baseEffect"></param>
    private void SetEffectTransform(BaseEffect baseEffect)
    {
        if (baseEffect == null)
        {
            return;
        }

        var box = _collider as BoxCollider;
        // Colliders that are not boxes fall back to the transform's local scale alone.
        var scale = box ? Vector3.Scale(box.size, transform.localScale) : transform.localScale;
        
        // Footprint comes from the collider, while height is a tenth of the configured destruction
        // height. For example, a box of size (2, 1, 3) with local scale (2, 1, 1) and height 10
        // gives (4, 1, 3).
        baseEffect.transform.localScale = new Vector3(scale.x, _buildingDestructionHeight * 0.1f, scale.z);
        baseEffect.transform.rotation = transform.rotation;
    }

    /// <summary>
    /// Gets the destruction effect based on the buildings size
    /// </summary>
    private void GetDestructionEffect()
    {
        if (IsDefensePoint)
        {
            _destructionEffect =
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.DefensePointDestruction,
                    BuildingsDestructionPosition);
            return;
        }

        switch (DestructionValueType)
        {
            case DestructionValueType.Normal:
                _destructionEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.SmallBuildingDestruction, BuildingsDestructionPosition);
                break;
            
            case DestructionValueType.Large:
                _destructionEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.LargeBuildingDestruction, BuildingsDestructionPosition);
                break;
            
            case DestructionValueType.Hero:
                _destructionEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.HeroBuildingDestruction, BuildingsDestructionPosition);
                break;
        }
    }

    protected virtual void GetHitEffect()
    {
        switch (DestructionValueType)
        {
            case DestructionValueType.Normal:
            case DestructionValueType.Large:
                HitEffect = EffectManager.Instance.InstantiateAndPlayEffect(EffectType.BuildingHit,
                    BuildingsDestructionPosition);
                break;

            case DestructionValueType.Hero:
                break;
        }
    }

    /// <summary>
    /// Destroys the visual components of the building
    /// </summary>
    private void DestroyVisualComponents()
    {
        if (_isDefensePoint)
        {
            return;
        }

        var particles = GetComponentsInChildren<Renderer>(true);
        
        foreach (var particle in particles)
        {
            Destroy(particle.gameObject);
        }
    }

    /// <summary>
    /// On the server, death only disables the collider and raises the global server event.
    /// </summary>
    private void DamageableOnDiedServerSide(Damageable damageable)
    {
        _collider.enabled = false;
        BuildingDestroyedOnServerGlobally.SafeInvoke(this);
    }
    
    /// <summary>
    /// Sets the destruction value type for this building
    /// </summary>
    /// <param name="destructionValueType"></param>
    public void SetDestructionValueType(DestructionValueType destructionValueType)
    {
        DestructionValueType = destructionValueType;
    }
    
    /// <summary>
    /// Sets the destruction value for this building
    /// </summary>
    /// <param name="destructionValue"></param>
    public void SetDestructionValue(float destructionValue, float normalizedDestructionValue)
    {
        DestructionValue = destructionValue;
        // The square root lifts mid-range values toward 1 for inputs in [0, 1], so smaller
        // buildings still send a visible amount to the progress bar. For example, 0.25 becomes 0.5
        // and 0.04 becomes 0.2.
        _standardizedDestructionValue = (float)Math.Sqrt(normalizedDestructionValue);
    }
    
    private void Start()
    {
        // Without a network manager, neither start runs. No Died handlers are attached and the
        // scene-change subscription is skipped.
        if (!WelrenexNetworkManager.Instance)
        {
            return;
        }
        
        // A host is both client and server, so it runs both starts.
        if (WelrenexNetworkManager.IsClient)
        {
            StartClient();
        }
        
        if (WelrenexNetworkManager.IsServer)
        {
            StartServer();
        }

        // The flag is static, so all buildings share one scene-change subscription instead of
        // adding one per instance.
        if (!_isListeningToSceneChange)
        {
            _isListeningToSceneChange = true;
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }
    }

    /// <summary>
    /// Starts the building on the server
    /// </summary>
    private void StartServer()
    {
        NetworkedBuildingManager.Instance.RegisterBuildingForInfluenceMaskManager(this);
        
        // Removing before adding keeps exactly one server handler, even if StartServer runs more
        // than once.
        _damageable.Died -= DamageableOnDiedServerSide;
        _damageable.Died += DamageableOnDiedServerSide;
    }
    
    /// <summary>
    /// Starts the building on the client
    /// </summary>
    private void StartClient()
    {
        // Effects spawn at ground level (y = 0) under the building, whatever its own height.
        BuildingsDestructionPosition =
            new Vector3(transform.position.x, 0, transform.position.z);

        _damageable.Died += OnDiedOnClient;
        
        SetupBuildingHealthBar();

        if (_damageable.HitIndicationController != null && !IsDefensePoint)
        {
            _damageable.HitIndicationController.PredictedDeath += HitIndicationControllerOnPredictedDeath;
        }
    }

    /// <summary>
    /// Sets up the health bar 
    /// </summary>
    private void SetupBuildingHealthBar()
    {
        // A building with 1 life or less gets no health bar. Because Damaged is only subscribed
        // below, it also never plays hit effects.
        if (Damageable.DynamicLifeAmount.Amount <= 1.0f)
        {
            return;
        }

        _baseHealthBar = Damageable.TrySetupHealthBar();

        if (_baseHealthBar == null)
        {
            return;
        }
            
        // The bar stays hidden while the building is at full life.
        _baseHealthBar.SetShouldShowHealthBar(Damageable.LifeRatio != 1.0f);
            
        Damageable.Damaged += OnDamaged;
    }

    /// <summary>
    /// Called when the target building gets damaged
    /// </summary>
    /// <param name="damageable"></param>
    private void OnDamaged(Damageable damageable)
    {
        TrySetShouldShowHealthBar();
        PlayHitEffectForBuildings();
    }

    /// <summary>
    /// Plays the hit particle effect only for buildings, not city walls
    /// </summary>
    private void PlayHitEffectForBuildings()
    {
        // Normal buildings never play a hit effect. Hero buildings reach GetHitEffect, which
        // assigns nothing for them, so HitEffect keeps its previous value.
        if (DestructionValueType == DestructionValueType.Normal)
        {
            return;
        }
        
        PlayHitEffect();
    }
    
    /// <summary>
    /// Plays the hit effect
    /// </summary>
    private void PlayHitEffect()
    {
        if (EffectManager.Instance == null)
        {
            return;
        }

        GetHitEffect();
        SetEffectTransform(HitEffect);
    }

    /// <summary>
    /// Tries to set show show health bar
    /// </summary>
    private void TrySetShouldShowHealthBar()
    {
        if (_baseHealthBar == null)
        {
            return;
        }
        
        // Once damaged, the bar is shown for every building except defense points.
        _baseHealthBar.SetShouldShowHealthBar(!IsDefensePoint);
    }

    private static void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
    {
        // The handler unsubscribes itself and resets the flag, so the first building started in
        // the next scene subscribes again.
        SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
        _isListeningToSceneChange = false;
        // Clearing the static events drops every subscriber, so handlers from the previous scene
        // never see buildings of the new one.
        BuildingDestroyedOnClientGlobally = null;
        BuildingDestroyedOnServerGlobally = null;
    }

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _damageable = GetComponent<Damageable>();
        // Checked once here, so a DefensePoint added later is not noticed.
        _isDefensePoint = GetComponent<DefensePoint>() != null;
        _materialController = GetComponent<MaterialController>();
    }

    private void OnDestroy()
    {
        // Pooled effects outlive the building, so they are returned and deactivated here.
        if (_destructionEffect != null)
        {
            _destructionEffect.RecycleEffect();
            _destructionEffect.gameObject.SetActive(false);
        }
        
        if (HitEffect != null)
        {
            HitEffect.RecycleEffect();
            HitEffect.gameObject.SetActive(false);
        }

        if (Damageable != null)
        {
            Damageable.Damaged -= OnDamaged;
        }

        // This runs for every instance, including client-only ones that never registered in
        // StartServer.
        NetworkedBuildingManager.Instance.RemoveBuildingForInfluenceMaskManager(this);
    }
}
