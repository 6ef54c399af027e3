using System;
using Assets.Scripts.Data;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UI.HealthBar;
using UnityEngine;

/// <summary>
/// Manages the total and current life of the unit.
/// </summary>
#pragma warning disable 618
[JsonObject(MemberSerialization.OptIn)]
#pragma warning restore 618
[Skip]
public sealed class Damageable : MonoBehaviour
{
    /// <summary>
    /// Raised only when a killing blow comes with a non-null damager; the ability type is whatever
    /// the caller passed to Damage, AbilityType.None by default.
    /// </summary>
    public delegate void KilledByUnitDelegate(AbilityType abilityType, BaseUnit killerUnit);

    [JsonProperty]
    [SerializeField]
    private DynamicDamageAmount _dynamicLifeAmount;

    [SerializeField] private MonsterBlood _monsterBlood;
    [SerializeField] private HitIndicationController _hitIndicationController;

    private float _startingLife;
    private bool _isInvulnerable;
    private bool _isKilling;

    private BaseHealthBar _healthBar;

    private Building _building;

    public DynamicDamageAmount DynamicLifeAmount
    {
        get { return _dynamicLifeAmount; }
    }

    public event Action Healed;

    public BaseHealthBar HealthBar
    {
        get { return _healthBar; }
    }

    public bool IsInvulnerable
    {
        get { return _isInvulnerable; }
    }

    public float LifeRatio { get; private set; }
    private float _currentLife;

    public float CurrentLife
    {
        get { return _currentLife; }
        private set
        {
            // Out-of-range values are logged but still stored, so callers must clamp before
            // assigning.
            if (value > _startingLife)
                Debug.LogErrorFormat("New life of {0} ({1}->{2}) is larger than StartingLife ({3})", name, _currentLife,
                    value, _startingLife);
            if (value < 0)
                Debug.LogErrorFormat("CurrentLife of {0} ({1}->{2}) is smaller than 0", name, _currentLife, value);

            _currentLife = value;
            // Recomputed on every write, e.g. 30 of 120 gives 0.25. Changing the maximum alone
            // does not refresh it, and a starting life of 0 makes the float division give infinity
            // or NaN.
            LifeRatio = _currentLife / _startingLife;
        }
    }

    public bool IsAlive
    {
        // Zero counts as dead, so a unit whose starting life is 0 is dead from Awake on.
        get { return CurrentLife > 0f; }
    }

    public bool DidSuicide { get; private set; }

    public float StartingLife
    {
        get { return _startingLife; }
    }

    public BaseUnit BaseUnit { get; private set; }
    public Building Building { get; private set; }

    public MonsterBlood MonsterBlood
    {
        get { return _monsterBlood; }
    }

    public HitIndicationController HitIndicationController
    {
        get
        {
            // The serialized controller takes priority; otherwise it falls back to the unit's
            // model, and null when neither exists.
            if (_hitIndicationController != null)
                return _hitIndicationController;
            if (BaseUnit == null || BaseUnit.VisualController.BaseUnitModel == null)
                return null;

            return BaseUnit.VisualController.BaseUnitModel.HitIndicationController;
        }
    }

    #region Actions

    /// <summary>
    /// Will be emitted after this <see cref="Damageable"/> gets healed or damaged
    /// </summary>
    public event Action<Damageable, float> HealthChanged;

    /// <summary>
    /// Will be emitted after the maximum life of this <see cref="Damageable"/> changes
    /// </summary>
    public event Action<Damageable, float> MaxHealthChanged;

    private event Action<Damageable> _died;
    public event Action<Damageable> Damaged;
    public event Action<Damageable> DynamicLifeSet;

    public event Action Suicided;
    public event KilledByUnitDelegate KilledByUnit;

    /// <summary>
    /// Will be immediately invoked, when a <see cref="Damageable"/> already died and you subscribe.
    /// </summary>
    public event Action<Damageable> Died
    {
        add
        {
            if (value == null)
                return;

            // A subscriber added after death runs at once and is not stored. The starting-life
            // check stops a unit with no configured life from firing on subscribe.
            if (_startingLife > 0f && _currentLife <= 0f)
                value(this);
            else
                _died += value;
        }
        remove
        {
            if (value == null || _died == null)
                return;

            _died -= value;
        }
    }

    /// <summary>
    /// When true, every event is cleared right after Died fires, so no listener hears anything
    /// after death.
    /// </summary>
    [HideInInspector] public bool ClearEventListenersOnDeath = true;

    #endregion

    /// <summary>
    /// Makes this <see cref="Damageable"/> invulnerable
    /// </summary>
    public void SetInvulnerability(bool isInvulnerable)
    {
        _isInvulnerable = isInvulnerable;
    }

    private void Awake()
    {
        // Awake uses the serialized amount; InitDynamicLife later replaces it and resets to the
        // new maximum.
        _startingLife = _dynamicLifeAmount.CalculatedDamage;
        if (_startingLife <= 0f)
            Debug.LogWarning("Starting life is 0 or less.", gameObject);

        BaseUnit = GetComponent<BaseUnit>();
        Building = GetComponent<Building>();

        // Fills life and raises HealthChanged with the whole amount as the delta, since life
        // starts at 0.
        ResetHealth();
    }

    private const string DEFAULT_HEALTH_BAR_PATH = "UI/Health Bar Canvas";
    private const string DEFAULT_HEALTH_BAR_PREFAB_PATH = "UI/Health Bar Canvas";
    private const string DEFENSE_POINT_HEALTH_BAR_PREFAB_PATH = "UI/Defense Point Health Bar Canvas";

    public BaseHealthBar TrySetupHealthBar()
    {
        // Health bars exist only on clients; the server always gets null.
        if (!WelrenexNetworkManager.IsClient)
            return null;

        // Repeated calls reuse the bar already created.
        if (_healthBar != null)
            return _healthBar;


        // Defense points get their own bar prefab; everything else uses the default.
        var prefabPath = GetComponent<DefensePoint>() != null
            ? DEFENSE_POINT_HEALTH_BAR_PREFAB_PATH
            : DEFAULT_HEALTH_BAR_PREFAB_PATH;
        var healthBarPrefab = Resources.Load<BaseHealthBar>(prefabPath);
        _healthBar = Instantiate(healthBarPrefab);

        // Without a GameUIManager the bar stays at the scene root.
        if (MonoSingleton<GameUIManager>.instance != null)
            _healthBar.transform.SetParent(MonoSingleton<GameUIManager>.instance.UnitCanvasContainer, false);

        var iHasUiElements = GetComponent<IHasUiElements>();
        var uiOffset = iHasUiElements != null ? iHasUiElements.UiOffset : Vector3Util.Zero;
        var transformToFollow = iHasUiElements != null && iHasUiElements.FollowPivotedTarget != null
            ? iHasUiElements.FollowPivotedTarget
            : transform;

        // This bar follows the target and is destroyed on death, unlike bars passed to
        // SetHealthBar.
        var healthBarData = new HealthBarData(this, transformToFollow, uiOffset, destroyOnDeath: true, follow: true);

        _healthBar.SetTarget(healthBarData);
        return _healthBar;
    }

    public void SetHealthBar(BaseHealthBar healthBar)
    {
        _healthBar = healthBar;

        // Bars passed in from outside neither follow nor get destroyed on death.
        var healthBarData = new HealthBarData(this, transform, default(Vector3), destroyOnDeath: false, follow: false);

        _healthBar.SetTarget(healthBarData);
    }

    public void SetVisibility(bool isVisible)
    {
        if (_healthBar == null)
            return;

        _healthBar.SetVisibility(isVisible);
    }

    public void InitDynamicLife(UnitMetaType unitMetaType, float amount)
    {
        _dynamicLifeAmount = new DynamicDamageAmount(unitMetaType, amount);

        // MaxHealthChanged fires before the reset, so listeners see the new maximum before the new
        // current life.
        ChangeMaxLife(_dynamicLifeAmount.CalculatedDamage);

        if (_startingLife <= 0f)
            Debug.LogWarning("Starting life is 0 or less.", gameObject);

        ResetHealth();

        DynamicLifeSet.SafeInvoke(this);
    }

    /// <summary>
    /// this gives you full power to set the health of the unit to whatever value you want
    /// </summary>
    public void SetHealth(float newHealth, float max)
    {
        // The delta is taken before the maximum changes; a newHealth above max is logged by the
        // setter but still applied.
        float relative = newHealth - CurrentLife;

        ChangeMaxLife(max);
        CurrentLife = newHealth;

        HealthChanged.SafeInvoke(this, relative);
    }

    /// <summary>
    /// Resets the life to its starting value.
    /// </summary>
    public void ResetHealth()
    {
        // E.g. from 40 back to a starting life of 100 reports +60.
        float relative = _startingLife - CurrentLife;
        CurrentLife = _startingLife;

        HealthChanged.SafeInvoke(this, relative);
    }

    public void ChangeMaxLife(float newLife)
    {
        // Only the maximum changes: current life is kept even if it is now above it, and
        // HealthChanged is not raised.
        _startingLife = newLife;

        MaxHealthChanged.SafeInvoke(this, newLife);
    }

    /// <summary>
    /// Will apply damage when 'amount' is lower than the current life.
    /// When 'amount' is higher than the current life, the unit will be healed with the amount of life difference.
    ///
    /// E.g.:
    /// CurrentLife = 150;
    /// SetHealth(100) will apply damage (-50)
    /// SetHealth(150) will not apply anything
    /// SetHealth(185) will apply healing (35)
    /// </summary>
    public void SetHealth(float health)
    {
        // Exact float comparison. Lowering goes through Damage with ignoreInvulnerability true, so
        // SetHealth also hurts invulnerable units, and shield and death handling still apply.
        float difference = health - CurrentLife;
        if (difference == 0f)
            return;

        if (difference > 0f)
            Heal(difference);
        else
            Damage(Mathf.Abs(difference), true);
    }

    /// <summary>
    /// Heals this unit by the provided amount.
    /// Won't overheal.
    /// Amount will be clamped between 0 and <see cref="StartingLife"/> - <see cref="CurrentLife"/>.
    /// </summary>
    /// <param name="amount">The amount of life to replenish.</param>
    public void Heal(float amount)
    {
        // Dead units cannot be healed, and nothing fires at full life.
        if (!IsAlive || amount <= 0)
            return;
        if (CurrentLife >= StartingLife)
            return;

        // E.g. at 80 of 100, healing 50 adds only 20, and the events report 20.
        var healAmount = Mathf.Clamp(amount, 0, StartingLife - CurrentLife);
        CurrentLife += healAmount;

        Healed.SafeInvoke();
        HealthChanged.SafeInvoke(this, healAmount);
    }

    /// <summary>
    /// Applies an instant amount of damage to the Damageable.
    /// </summary>
    public bool Damage(float damageAmount, bool ignoreInvulnerability = false,
        AbilityType killingAbilityType = AbilityType.None, BaseUnit damager = null)
    {
        // `!this` is Unity's destroyed-object check. False means no damage was applied.
        if (!this || !IsAlive || damageAmount <= 0 || (!ignoreInvulnerability && _isInvulnerable))
            return false;

        Shield shield = GetComponent<Shield>();

        // The shield absorbs first unless Kill is running. A fully absorbed hit returns true
        // without raising HealthChanged or Damaged.
        if (shield != null && !_isKilling)
        {
            damageAmount = shield.Damage(damageAmount);

            if (damageAmount <= 0)
                return true;
        }

        var oldLife = CurrentLife;
        // Clamped at 0, so the reported delta is at most the remaining life, e.g. 30 life hit for
        // 50 reports -30.
        CurrentLife = Mathf.Clamp(CurrentLife - damageAmount, 0, StartingLife);

        HealthChanged.SafeInvoke(this, CurrentLife - oldLife);
        Damaged.SafeInvoke(this);

        if (IsAlive)
            return true;

        // Order on death: KilledByUnit, then Died, then clearing listeners.
        if (damager != null && KilledByUnit != null)
            KilledByUnit(killingAbilityType, damager);

        _died.SafeInvoke(this);
        if (ClearEventListenersOnDeath)
            ClearEventListeners();

        return true;
    }

    /// <summary>
    /// Heals this unit by a percentage of its full life.
    /// </summary>
    /// <param name="percent">The relative percentage of life healed.</param>
    public void HealRelative(float percent)
    {
        // Percent is clamped to 0..1, e.g. 0.25 of 200 heals up to 50.
        Heal(StartingLife * Mathf.Clamp01(percent));
    }

    /// <summary>
    /// Applies damage to this Damageable relative to its full life
    /// </summary>
    /// <param name="percent">The percentage of life the Damageable should lose</param>
    public bool DamageRelative(float percent)
    {
        // Goes through normal Damage, so invulnerability and shields apply.
        return Damage(StartingLife * Mathf.Clamp01(percent));
    }

    /// <summary>
    /// Kills the Damageable dead
    /// </summary>
    public bool Kill(bool isSuicide = false)
    {
        // Suicided fires and DidSuicide is set even if the unit is already dead and the kill
        // returns false.
        if (isSuicide)
        {
            Suicided.SafeInvoke();
            DidSuicide = true;
        }

        // Invulnerability is dropped for good, not only for this hit.
        SetInvulnerability(false);
        // Makes Damage skip the shield; finally resets it even if a listener throws.
        _isKilling = true;
        try
        {
            return DamageRelative(1);
        }
        finally
        {
            _isKilling = false;
        }
    }

    private void OnDestroy()
    {
        if (!SceneUtil.IsPlaying)
            return;
        // A unit destroyed while alive is killed first, so Died listeners run before everything is
        // cleared.
        if (BaseUnit && IsAlive)
            Kill();

        ClearEventListeners();

        if (_healthBar)
            Destroy(_healthBar.gameObject);
    }

    private void ClearEventListeners()
    {
        _died = null;
        HealthChanged = null;
        MaxHealthChanged = null;
        Damaged = null;
        DynamicLifeSet = null;
        Suicided = null;
        KilledByUnit = null;
    }
}
