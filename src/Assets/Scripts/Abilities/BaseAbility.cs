using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities.Base;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using Types;
using Units;

namespace Assets.Scripts.Abilities
{
    /// <summary>
    /// Base class for all abilities.
    /// </summary>
    [RequireComponent(typeof(Cooldown))]
    [Beebyte.Obfuscator.Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BaseAbility : MonoBehaviour, IResource<AbilityType>
    {
        #region Events

        /// <summary>
        /// Should the ability be activated now?
        /// 
        /// This call is not bullet-proof and can pass even if the ability does not activate.
        /// </summary>
        public event Action Activated;

        /// <summary>
        /// Should the ability be deactivated now?
        /// This is a "Manual" deactivation and defaults to when the Ability has hit its cooldown or capacity durations.
        /// </summary>
        public event Action Deactivated;

        public event Action ActivatedClientEffects;

        public event Action<float> RampupRatioChanged;

        /// <summary>
        /// The argument is true when activation becomes disabled.
        /// </summary>
        public event Action<bool> AbilityActiveStateChanged;

        #endregion

        #region Constants

        /// <summary>
        /// Multiplier from ability range to camera zoom distance.
        /// </summary>
        private const float RangeToZoomModifier = 3f;

        #endregion

        #region Serialized Properties

        /// <summary>
        /// The type of this ability (to be recognized throughout our logic)
        /// </summary>
        [Tooltip("The type of this ability (to be recognized throughout our logic)")] [SerializeField] [JsonProperty]
        private AbilityType _type;

        /// <summary>
        /// Whether this ability is flagged as an ultimate ability
        /// </summary>
        [Tooltip("Whether this skill is flagged as an ultimate ability")] [SerializeField] [JsonProperty]
        private bool _isUltimate;

        [Tooltip("Whether we should spawn the ability's AbilityModel from the resource folder")]
        [SerializeField]
        [JsonProperty]
        private bool _modelEnabled = true;

        /// <summary>
        /// How should we sync this ability activation over the network
        /// </summary>
        [Tooltip("How should we sync this ability's activation over the network")] [SerializeField] [JsonProperty]
        private AbilitySyncType _abilitySyncType;

        /// <summary>
        /// Name of the resource file to load the image for the ability's button
        /// </summary>
        [Tooltip("Name of the resource file to load the image for the ability's button")]
        [SerializeField]
        [JsonProperty]
        private AbilityImageType _buttonImage = AbilityImageType.BarrelFire;

        /// <summary>
        /// Is this ability a hold and release ability
        /// </summary>
        [Tooltip("Is this ability a hold and release ability")] [SerializeField] [JsonProperty]
        public bool IsHoldRelease;

        /// <summary>
        /// The time it takes for the weapon to ramp up before it actually fires. 0 = immediate
        /// </summary>
        [Tooltip("The time it takes for the weapon to ramp up before it actually fires. 0 = immediate")]
        [SerializeField]
        [JsonProperty]
        [Range(0, 5)]
        private float _rampupTime;

        /// <summary>
        /// The container to place the ability model in
        /// </summary>
        [Tooltip("The container to place the ability model in")] [SerializeField]
        private Transform _modelContainer;

        /// <summary>
        /// The force this ability has on death ragdoll physics (Visual only)
        /// </summary>
        [Tooltip("The force this ability has on death ragdoll physics (Visual only)")]
        [Range(0, 100)]
        [SerializeField]
        [JsonProperty]
        private float _ragdollForceMultiplier;

        /// <summary>
        /// The additive force to apply on ragdoll physics if multiplier is greater than 0 (Visual only)
        /// </summary>
        [Tooltip("The additive force to apply on ragdoll physics if multiplier is greater than 0 (Visual only)")]
        [SerializeField]
        [JsonProperty]
        private Vector3 _ragdollForceAdd = Vector3.zero;

        /// <summary>
        /// Should we attempt to show range indication on the ability for the local player
        /// </summary>
        [Tooltip("Should we attempt to show range indication on the ability for the local player")]
        [SerializeField]
        [JsonProperty]
        private bool _shouldTryToShowLocalPlayerRange = true;

        /// <summary>
        /// Should we attempt to apply lag compensation for this ability on the server?
        /// </summary>
        [Tooltip(
            "Should we try to apply lag compensation on this ability on the server? (Child classes might hard override this)")]
        [SerializeField]
        private bool _shouldLagCompensate;

        /// <summary>
        /// The maximum capacity this weapon has (0 = capacity disabled)
        /// </summary>
        [Tooltip("The maximum capacity this weapon has (0 = capacity disabled)")] [Range(0, 200)] [SerializeField]
        [JsonProperty]
        private float _maximumCapacity;

        /// <summary>
        /// If has capacity, how much capacity is recharged every second
        /// </summary>
        [Tooltip("If has capacity, how much capacity is recharged every second")]
        [SerializeField]
        [JsonProperty]
        [Range(0.01f, 50)]
        private float _capacityRechargePerSecond = 10;

        /// <summary>
        /// If has capacity, how much time should the ability be "down" if the player uses it fully
        /// </summary>
        [Tooltip("If has capacity, how much time should the ability be \"down\" if the player uses it fully")]
        [SerializeField]
        [Range(0.01f, 50)]
        [JsonProperty]
        private float _capacityDepletedDownTime = 1;

        [SerializeField] private bool _shouldPlayOwnSoundIfNested;

        [SerializeField] private bool _isSoundEnabled = true;


        #endregion

        private AbilitySoundHandler _abilitySoundHandler;

        private bool _isAbilityActivationDisabled;
        public bool IsAbilityActivationDisabled => _isAbilityActivationDisabled;

        private bool _isActivated;
        private float _accumelatedRampupTime;

        private RangeIndicator _rangeIndicator;
        protected virtual bool ShouldLagCompensate => _shouldLagCompensate;
        public float MaximumCapacity => _maximumCapacity;

        private float _currentCapacity;

        public float CurrentCapacity
        {
            get => _currentCapacity;
            set => _currentCapacity = value;
        }

        public bool ShouldTryToShowLocalPlayerRange => _shouldTryToShowLocalPlayerRange;

        public int Level { get; private set; }

        public float RagdollForceMultiplier => _ragdollForceMultiplier;

        public Vector3 RagdollForceAdd => _ragdollForceAdd;

        public bool IsUltimate => _isUltimate;

        public BaseAbilityModel BaseAbilityModel { get; private set; }

        private float AccumelatedRampupTime
        {
            get => _accumelatedRampupTime;

            set
            {
                _accumelatedRampupTime = value;
                // The listeners receive ramp-up progress as a ratio between 0 and 1, not seconds.
                RampupRatioChanged.SafeInvoke(Mathf.Clamp01(_accumelatedRampupTime / _rampupTime));
            }
        }

        public virtual float SoundVolumeMultiplier => MonoSingleton<SoundManager>.instance.AbilitySoundMultiplier;

        protected float ActiveTime =>
            AbilityUtil.CalculateActiveTime(Cooldown.CurrentCooldown, Cooldown.CooldownTime);

        public AbilitySyncType AbilitySyncType => _abilitySyncType;

        public AbilityImageType ButtonImage => _buttonImage;

        private NetworkIdentity _owningNetworkIdentity;

        protected NetworkIdentity OwningNetworkIdentity
        {
            get
            {
                if (_owningNetworkIdentity == null)
                {
                    _owningNetworkIdentity = TryGetOwningNetworkIdentity();
                }

                return _owningNetworkIdentity;
            }
            private set => _owningNetworkIdentity = value;
        }

        public bool IsAutomatedUnit { get; private set; }

        private BaseUnit _owningBaseUnit;

        public BaseUnit OwningBaseUnit
        {
            get
            {
                // The implicit Unity bool check prevents touching the transform of a destroyed
                // component while looking up the parent unit.
                if (_owningBaseUnit == null && this)
                {
                    _owningBaseUnit = transform.GetComponentInParents<BaseUnit>();
                }

                return _owningBaseUnit;
            }
            private set => _owningBaseUnit = value;
        }

        private Cooldown _cooldown;

        public Cooldown Cooldown
        {
            get
            {
                if (_cooldown == null)
                {
                    // Always present on the same object because of RequireComponent, so the lookup
                    // runs once and is cached.
                    _cooldown = GetComponent<Cooldown>();
                }

                return _cooldown;
            }
        }

        public bool IsCurrentlyActive { get; protected set; }

        private bool _isHolding;
        public bool IsHolding => _isHolding;

        public void SetIsHolding(bool isHolding, bool isFirstExecution, PlayerInputCommandInput inputMessage)
        {
            // OnHoldStatusChanged runs before the field is updated, so overrides still see the
            // previous value through IsHolding.
            if (_isHolding != isHolding)
            {
                OnHoldStatusChanged(isHolding, isFirstExecution, inputMessage);
            }

            _isHolding = isHolding;
        }

        /// <summary>
        /// A hold-release ability with no ramp-up time is not a charge-release weapon.
        /// </summary>
        private bool IsChargeReleaseWeapon => IsHoldRelease && _rampupTime > 0;

        protected bool DidActiveTimeJustPassed(float activeTimeToCheck) =>
            AbilityUtil.DidTimeJustPass(activeTimeToCheck, Cooldown.CurrentCooldown, Cooldown.CooldownTime);

        protected bool isClient => WelrenexNetworkManager.IsClient;

        protected bool isServer => OwningNetworkIdentity.isServer;

        protected bool isMine => OwningBaseUnit != null && OwningBaseUnit.IsMine;

        /// <summary>
        /// Method to be invoked in order to start off the Ability's logic.
        /// </summary>
        /// <param name="isFirstExecution">
        ///     Whether this is the first time this logic was executed (Used for
        ///     network logic cases).
        /// </param>
        /// <param name="input">Input of the client requesting input logic.</param>
        protected abstract void ActivateLogic(bool isFirstExecution, PlayerInputCommandInput input);

        protected abstract void ActivateClientEffects(PlayerInputCommandInput input);

        /// <summary>
        /// The ability assigned as this' owner (not to be confused with OwningBaseUnit
        /// </summary>
        public BaseAbility OwningAbility {get; private set;}

        public void BindToRangeIndicator(RangeIndicator rangeIndicator)
        {
            _rangeIndicator = rangeIndicator;
        }

        protected void SetRangeIndicatorForcfullyActive(bool isActive)
        {
            if (_rangeIndicator == null)
            {
                return;
            }

            _rangeIndicator.SetForcefullyActivateState(isActive);
        }

        /// <summary>
        /// Method to be executed once on the base ability instance in order to initialize
        /// its level.
        ///
        /// Note: Unit instance may have specific stat modifiers assigned to the ability,
        ///       but they will not be applying here.
        /// </summary>
        public void Init(int level)
        {
            Level = level;
            // Capacity starts full at initialisation.
            _currentCapacity = _maximumCapacity;

            // Includes inactive children and this component itself, so every nested ability shares
            // the owner's level.
            var nestedAbilities = gameObject.GetComponentsInChildren<BaseAbility>(true);
            foreach (var nestedAbility in nestedAbilities)
            {
                nestedAbility.Level = level;
            }
        }

        protected virtual void OnHoldStatusChanged(bool isHolding, bool isFirstExecution,
            PlayerInputCommandInput inputMessage)
        {
            TryHandleChargeReleaseWeaponStoppedHolding(isHolding, isFirstExecution, inputMessage);
        }

        private void TryHandleChargeReleaseWeaponStoppedHolding(bool isHolding, bool isFirstExecution,
            PlayerInputCommandInput inputMessage)
        {
            if (!IsChargeReleaseWeapon)
            {
                return;
            }

            if (isHolding)
            {
                TryZoomOutToAbilityRange();
                return;
            }

            if (isClient)
            {
                StopZoom();
            }

            _isActivated = false;

            Deactivated.SafeInvoke();

            // Releasing before the charge is full fires nothing, and the accumulated time is kept
            // rather than reset. Deactivated has already been raised above, so listeners see the
            // release even when no shot follows.
            if (_accumelatedRampupTime < _rampupTime)
            {
                return;
            }

            // Reset before ActivationFlow so the next hold starts charging from zero.
            _accumelatedRampupTime = 0;

            ActivationFlow(isFirstExecution, inputMessage);
        }

        /// <summary>
        /// Method to be invoked with a patch of logic to be executed in case lag compensation is being applied
        /// </summary>
        /// <param name="input">Input that requested the ability activation.</param>
        /// <param name="lagCompensationLogic">
        /// Logic to execute if the logic is supposed to pass through lag compensation.
        /// The passed bool represents whether the lag compensation had passed and
        /// is considered good - otherwise the network is being laggy.
        /// </param>
        /// <param name="addedDelay">Delay to apply on the lag compensation in addition to the base lag compensation delay</param>
        protected void LagCompensateAction(PlayerInputCommandInput input,
            CobraLagCompensationManager.LagCompensationLogicDelegate lagCompensationLogic,
            float addedDelay = 0)
        {
            if (lagCompensationLogic == null)
            {
                return;
            }

            // Running on client or server without lag compensation match
            if (OwningBaseUnit == null || !isServer || !ShouldLagCompensate
                                       || OwningBaseUnit.PlayerController == null
                                       || OwningBaseUnit.PlayerController.ServerController == null
                                       || OwningBaseUnit.PlayerController.ServerController.IsBot
                                       || input == null)
            {
                lagCompensationLogic.Invoke(false);
                return;
            }

            // Every unit type that is not an army type is compensated as a monster.
            var unitMeta = OwningBaseUnit.Type.IsArmyUnitType()
                ? UnitMetaType.Army
                : UnitMetaType.Monster;

            CobraLagCompensationManager.ApplyLagCompensation(unitMeta, input, lagCompensationLogic, addedDelay);
        }

        protected float GetActivationRemoteDelay()
        {
            // Remote delay only applies on the server for human players with a live connection.
            // Everywhere else it is 0.
            if (OwningBaseUnit == null || !isServer)
            {
                return 0;
            }

            PlayerControllerServer serverController = OwningBaseUnit.PlayerController.ServerController;
            if (serverController.IsBot || serverController.connectionToClient == null)
            {
                return 0;
            }

            return NetworkUtil.GetPingInSeconds(serverController.connectionToClient);
        }

        protected int GetActivationRemoteDelayFrames()
        {
            var activationDelay = GetActivationRemoteDelay();
            // Rounded up so the delay always covers the full ping. A 0.1 second ping at a 0.02
            // fixed step gives 5 frames, and 0.11 gives 6.
            return Mathf.CeilToInt(activationDelay / Time.fixedDeltaTime);
        }

        /// <summary>
        /// This ability activation can is meant to come from outside logic,
        /// and will force the ability to activate at its turn, as if
        /// the "Activate" was tapped manually.
        /// </summary>
        /// <param name="isFirstExecution">Whether this is the first time this logic was executed (Used for network logic cases).</param>
        public void ForceActivate(bool isFirstExecution = true, PlayerInputCommandInput input = null)
        {
            // Sets the cooldown directly and goes straight to ActivationFlow. Ramp-up, the
            // disabled flag and the capacity check are all bypassed, but one unit of capacity is
            // still spent.
            Cooldown.CurrentCooldown = Cooldown.CooldownTime;
            ActivationFlow(isFirstExecution, input);
        }

        /// <summary>
        /// Used for nested abilities or overriding ownership (Bots)
        /// </summary>
        public void OverrideOwner(BaseUnit newOwner, bool isAutomatedUnit = false)
        {
            OwningBaseUnit = newOwner;
            IsAutomatedUnit = isAutomatedUnit;
        }

        /// <summary>
        /// Used for nested abilities (Bots)
        /// </summary>
        public void OverrideOwningNetworkIdentity(NetworkIdentity newNetworkIdentity)
        {
            OwningNetworkIdentity = newNetworkIdentity;
        }

        public void SetOwningAbility(BaseAbility owningAbility)
        {
            OwningAbility = owningAbility;
        }

        protected virtual void Awake()
        {
            if (_modelEnabled)
            {
                BaseAbilityModel = GameResourceManager.AbilityModelResourceManager.Instantiate(Type);
                if (BaseAbilityModel != null)
                {
                    // Falls back to this transform when no container is assigned.
                    BaseAbilityModel.transform.SetParent(_modelContainer == null ? transform : _modelContainer);

                    // For model to look as its more or less where we want it during debugging
                    BaseAbilityModel.transform.localPosition = Vector3.zero;
                    BaseAbilityModel.transform.localRotation = Quaternion.identity;
                    BaseAbilityModel.transform.localScale = Vector3.one;
                }
            }

            // Client effects are torn down on every deactivation, and only on clients.
            if (WelrenexNetworkManager.IsClient)
            {
                Deactivated += DeactivateClientEffects;
            }
        }

        public void SetOverridenFiringPoint(Transform firingPoint)
        {
            if (BaseAbilityModel == null)
            {
                return;
            }

            // Only weapon models have a firing point to override. Other model types ignore the
            // call.
            if (BaseAbilityModel.IsWeaponModel)
            {
                var weaponModel = (BaseWeaponModel) BaseAbilityModel;
                if (weaponModel != null)
                {
                    weaponModel.SetFiringPoint(firingPoint);
                }
            }
        }

        protected void TryPlaySound(AbilitySoundType type, float autoStopLoopDuration = 0)
        {
            if (!isClient || !_isSoundEnabled)
            {
                return;
            }

            // Nested abilities route their sound to the owning ability unless flagged to play
            // their own. The call repeats up the chain of owners.
            if (OwningAbility != null && !_shouldPlayOwnSoundIfNested)
            {
                OwningAbility.TryPlaySound(type, autoStopLoopDuration);
                return;
            }

            if (_abilitySoundHandler == null)
            {
                return;
            }

            switch (type)
            {
                case AbilitySoundType.OneShot:
                    _abilitySoundHandler.PlayOneShotClip();
                    break;
                case AbilitySoundType.StartLoop:
                    _abilitySoundHandler.StartLoopSequence(autoStopLoopDuration);
                    break;
                case AbilitySoundType.EndLoop:
                    _abilitySoundHandler.StopLoopSequence();
                    break;
                default:
                    // Any sound type not listed here throws instead of being ignored.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        protected virtual void Start()
        {
            // Protect ourselves against premature Start() calls before AbilitySystem is activated,
            // in which the ability will start and fail to run additional conditional logic
            if (transform.parent == null)
            {
                Debug.LogError("BaseAbility is expected to be nested under owner parent!", gameObject);
                Destroy(this);
                return;
            }

            SetupAbilityDeactivationCheck();

            _abilitySoundHandler = GetComponent<AbilitySoundHandler>();

            // Abilities nested under a CompositeAbility skip owner, network and death setup here.
            // The sound handler and deactivation hook above are still set up.
            var compositeAbility = transform.GetComponentInParents<CompositeAbility>();
            if (compositeAbility)
            {
                // We expect the wrapping Composite ability to initialize us properly
                return;
            }

            OwningNetworkIdentity = TryGetOwningNetworkIdentity();

            if (OwningNetworkIdentity == null)
            {
                return;
            }

            if (OwningBaseUnit == null)
            {
                OwningBaseUnit = transform.GetComponentInParents<BaseUnit>();
            }

            if (OwningBaseUnit != null)
            {
                var owningBaseUnitDamageable = OwningBaseUnit.Damageable;

                if (owningBaseUnitDamageable == null)
                {
                    Debug.LogErrorFormat(
                        "BaseAbility with OwningBaseUnit.Damageable is null! Unit: {0}, Name: {1}",
                        OwningBaseUnit.Type, OwningBaseUnit.PlayerName);
                }
                else
                {
                    TrySetupHealthStateRelatedLogic();

                    // On death the listeners get a final ramp-up ratio of 0 and a deactivation, so
                    // charge indicators and active state are cleared.
                    owningBaseUnitDamageable.Died += delegate(Damageable _)
                    {
                        // Fake last ramp up ratio
                        RampupRatioChanged.SafeInvoke(0);
                        Deactivated.SafeInvoke();
                    };
                }

                if (BaseAbilityModel != null)
                {
                    BaseAbilityModel.OwningBaseUnit = OwningBaseUnit;
                }

                TryRegisterMonsterShock();
            }
        }

        private void TryRegisterMonsterShock()
        {
            if (!OwningBaseUnit.Type.IsMonsterUnitType())
            {
                return;
            }

            var monster = OwningBaseUnit as BaseMonster;
            if (monster == null || monster.Shock == null)
            {
                return;
            }

            monster.Shock.ShockStateChanged += OnShockStateChanged;

            // Unhooks from the shock event when the monster dies so the dead unit no longer drives
            // this ability.
            monster.Damageable.Died += delegate { monster.Shock.ShockStateChanged -= OnShockStateChanged; };
        }

        private void OnShockStateChanged(bool isShocked)
        {
            SetAbilityActivationState(!isShocked);
        }

        private void TrySetupHealthStateRelatedLogic()
        {
            if (!OwningBaseUnit.Type.IsArmyUnitType() || OwningBaseUnit.UnitHealthStateManager == null)
            {
                return;
            }

            var abilitySlot = AbilityUtil.GetAbilitySlot(Type);

            // Subscription happens only when the ability has a slot and that slot is not 2.
            // Abilities without a slot, and slot 2, ignore health states.
            var shouldSubscribeHealthStateEvents =
                !abilitySlot.HasValue || abilitySlot.Value == 2;
            if (shouldSubscribeHealthStateEvents)
            {
                return;
            }

            SubscribeToHealthStateRelatedEvents();
        }

        private void SubscribeToHealthStateRelatedEvents()
        {
            OwningBaseUnit.UnitHealthStateManager.UnitHealthStateChanged += OnUnitHealthStateChanged;

            // This is basically a deregister since the ability is probably useless by now
            OwningBaseUnit.Damageable.Died += OnUnitDied;
        }

        private void OnUnitDied(Damageable damageable)
        {
            if (OwningBaseUnit != null && OwningBaseUnit.UnitHealthStateManager != null)
            {
                OwningBaseUnit.UnitHealthStateManager.UnitHealthStateChanged -= OnUnitHealthStateChanged;
            }

            // Re-enabled on death so the ability is not left blocked by a Critical state that no
            // longer updates.
            SetAbilityActivationState(true);
        }

        private void OnUnitHealthStateChanged(UnitHealthStateData unitHealthStateData)
        {
            // Only the Critical health state blocks activation. Every other state re-enables it.
            SetAbilityActivationState(unitHealthStateData.UnitHealthStateType != UnitHealthStateType.Critical);
        }

        protected virtual void SetupAbilityDeactivationCheck()
        {
            // Any deactivation, including a manual one, clears IsCurrentlyActive.
            Deactivated +=
                delegate { IsCurrentlyActive = false; };
        }

        private NetworkIdentity TryGetOwningNetworkIdentity()
        {
            var networkIdentity = transform.GetComponentInParents<NetworkIdentity>();

            if (networkIdentity == null)
            {
                Debug.LogError("BaseAbility is expected to be nested under NetworkIdentity!", gameObject);
                // Destroying the component does not return null early, so callers still receive
                // the null identity and must check it.
                Destroy(this);
            }

            return networkIdentity;
        }

        /// <summary>
        /// Ticks ability phase each tick.
        /// </summary>
        /// <param name="isFirstExecution">
        /// Whether this is the first time the logic has been
        /// executed (used for network execution).
        /// </param>
        public void Tick(bool isFirstExecution)
        {
            // Charging runs first so the ramp-up ratio is updated before the other per-tick steps.
            TryChargeHeldChargeReleaseWeapon();

            Cooldown.ManualRechargeTick();

            TryIncreaseCapacity();

            // Runs after the cooldown tick, so queued actions are matched against this tick's
            // cooldown value.
            TryRunQueuedActions(isFirstExecution);

            InternalTick(isFirstExecution);
        }

        protected void QueueAction(float activeTime, QueuedAbilityAction.QueuedAbilityDelegate action)
        {
            // Queued times are measured against the cooldown, so they must lie between 0 and
            // CooldownTime inclusive.
            if (activeTime < 0 || activeTime > Cooldown.CooldownTime)
            {
                Debug.LogErrorFormat("Attempted to set queued action to time {0} on ability {1}, while cooldown is {2}!",
                    activeTime, name, Cooldown.CooldownTime);
                return;
            }

            if (action == null)
            {
                Debug.LogErrorFormat("Attempted to queue null action in {0}!", name);
                return;
            }

            // Zero means run now: the action is invoked at once with isFirstExecution forced to
            // true instead of being queued.
            if (activeTime == 0)
            {
                action.Invoke(true);
                return;
            }

            _queuedActions.Add(new QueuedAbilityAction(activeTime, action));
        }

        private List<QueuedAbilityAction> _queuedActions = new List<QueuedAbilityAction>();

        private void TryRunQueuedActions(bool isFirstExecution)
        {
            if (_queuedActions.Count == 0)
            {
                return;
            }

            // Snapshot with ToArray before removing, because removing from the list while
            // enumerating it would throw. Actions whose time has not passed stay queued for later
            // ticks.
            var queuedActionsToInvoke = _queuedActions.Where(action => DidActiveTimeJustPassed(action.Time)).ToArray();

            foreach (var queuedAction in queuedActionsToInvoke)
            {
                _queuedActions.Remove(queuedAction);
                queuedAction.Action.Invoke(isFirstExecution);
            }
        }

        private void TryChargeHeldChargeReleaseWeapon()
        {
            if (!IsChargeReleaseWeapon || !IsHolding)
            {
                return;
            }

            // Refreshed every held tick with a lifetime of two fixed steps, so the modifier lasts
            // while the button is held and lapses within two steps of release.
            OwningBaseUnit.TemporalStatModifiers.AddTemporalStatModifier(TemporalStatModifierType.Speed,
                Time.fixedDeltaTime * 2,
                0);

            _isActivated = true;
            // Activated is raised on every held tick while charging, which is why ActivationFlow
            // skips raising it again for charge-release weapons.
            if (!TryHandleRampup())
            {
                Activated.SafeInvoke();
            }
        }

        private void TryIncreaseCapacity()
        {
            // Nothing recharges once the maximum is reached. With capacity disabled the maximum is
            // 0, so this returns as soon as the current value is not below 0.
            if ((IsCurrentlyActive && _maximumCapacity <= 0) || _currentCapacity >= _maximumCapacity)
            {
                return;
            }

            // Recharge is scaled by frame time and capped at the maximum. At 10 per second and a
            // 0.02 second step, each call adds 0.2.
            _currentCapacity =
                Mathf.Min(_currentCapacity + (_capacityRechargePerSecond * Time.deltaTime), _maximumCapacity);
        }

        /// <summary>
        /// Used for internal ability logic to be ticked each Unity tick
        /// </summary>
        /// <param name="isFirstExecution">
        /// Whether this is the first time the logic has been
        /// executed (used for network execution).
        /// </param>
        protected virtual void InternalTick(bool isFirstExecution)
        {
        }

        /// <summary>
        /// Should we activate the ability this tick?
        /// </summary>
        /// <param name="isFirstExecution">
        /// Whether this is the first time the logic has been
        /// executed (used for network execution).
        /// </param>
        /// <returns>Whether we activated the ability on this tick.</returns>
        // ReSharper disable once UnusedParameter.Global, we allow child class to override the input pass
        public virtual bool TryActivate(bool isFirstExecution, PlayerInputCommandInput input = null)
        {
            // Charge-release weapons fire only on release through SetIsHolding, never through this
            // path.
            if (IsChargeReleaseWeapon)
            {
                return false;
            }

            if (!TryProgressActivationLogic(isFirstExecution))
            {
                return false;
            }

            ActivationFlow(isFirstExecution, input);

            return true;
        }

        private bool TryProgressActivationLogic(bool isFirstExecution)
        {
            // A disabled ability is treated as a tick without activation, so ramp-up decays and
            // any active state is torn down.
            if (_isAbilityActivationDisabled)
            {
                NoActivation(isFirstExecution);
                return false;
            }

            // Zoom out only on the transition into the activated state, not on every held tick.
            if (!_isActivated)
            {
                TryZoomOutToAbilityRange();
            }

            _isActivated = true;

            // Ramp-up runs before the cooldown, so the cooldown is not asked to activate while the
            // ability is still warming up.
            if (!TryHandleRampup())
            {
                Activated.SafeInvoke();
                return false;
            }

            if (!Cooldown.TryActivate())
            {
                return false;
            }

            // Capacity is checked only when it is enabled, meaning a maximum above zero.
            if (_maximumCapacity > 0 && _currentCapacity < 1)
            {
                return false;
            }

            return true;
        }

        private void TryZoomOutToAbilityRange()
        {
            // Zoom only applies to the local human player's own unit on a client.
            if (!isClient || !isMine || IsAutomatedUnit || OwningBaseUnit == null)
            {
                return;
            }

            var range = AbilityUtil.GetAbilityRange(this);

            ZoomOut(range);
        }

        private bool TryHandleRampup()
        {
            // Hold-release abilities never pass this check. Each call only adds to the ramp-up and
            // returns false, while non-hold abilities pass once the ramp-up is full or when there
            // is none.
            if (!IsHoldRelease)
            {
                if (_rampupTime <= 0 || AccumelatedRampupTime >= _rampupTime)
                {
                    return true;
                }
            }

            AccumelatedRampupTime = Mathf.Clamp(AccumelatedRampupTime + Time.deltaTime,
                0f, _rampupTime);
            return false;
        }

        protected virtual void SetAbilityActivationState(bool isActive)
        {
            var previousState = _isAbilityActivationDisabled;

            _isAbilityActivationDisabled = !isActive;

            // The event fires only on an actual change, and its argument is the disabled flag, so
            // true means activation is now blocked.
            if (previousState == _isAbilityActivationDisabled)
            {
                return;
            }

            AbilityActiveStateChanged.SafeInvoke(_isAbilityActivationDisabled);
        }

        /// <summary>
        /// Called when the ability is not activated this tick.
        /// </summary>
        /// <param name="isFirstExecution">
        /// Whether this is the first time the logic has been
        /// executed (used for network execution).
        /// </param>
        public virtual void NoActivation(bool isFirstExecution)
        {
            DecreamentRampupTime(isFirstExecution);

            if (!_isActivated)
            {
                return;
            }

            if (isClient)
            {
                StopZoom();
            }

            _isActivated = false;

            Deactivated.SafeInvoke();
        }

        private void DecreamentRampupTime(bool isFirstExecution)
        {
            // Ramp-up only drains on the first execution of a tick, so replayed network ticks do
            // not drain it twice.
            if (!isFirstExecution || AccumelatedRampupTime <= 0)
            {
                return;
            }

            AccumelatedRampupTime = Mathf.Clamp(AccumelatedRampupTime - Time.deltaTime,
                0f, _rampupTime);
        }

        private void ActivationFlow(bool isFirstExecution, PlayerInputCommandInput input)
        {
            if (_maximumCapacity > 0)
            {
                // Each activation spends exactly one unit of capacity, which is why
                // TryProgressActivationLogic refuses to activate below 1.
                _currentCapacity--;

                if (_currentCapacity < 1 && _capacityDepletedDownTime > 0)
                {
                    // Once capacity drops below one, it is pushed negative so the normal recharge
                    // rate doubles as a lockout. With a down time of 1 and a recharge of 10 per
                    // second, capacity becomes -10, takes 1 second to climb back to 0 and another
                    // 0.1 seconds to reach the 1 needed to activate again.
                    _currentCapacity = -(_capacityDepletedDownTime * _capacityRechargePerSecond);
                }
            }

            IsCurrentlyActive = true;

            ActivateLogic(isFirstExecution, input);

            // Charge-release weapons already raised Activated on every charging tick.
            if (!IsChargeReleaseWeapon)
            {
                Activated.SafeInvoke();
            }

            // Client sound and effects play only once per activation, not on network replays.
            if(isFirstExecution && isClient)
            {
                TryPlaySound(AbilitySoundType.OneShot, 0);

                ActivateClientEffects(input);
                ActivatedClientEffects.SafeInvoke();
            }
        }

        protected void StopZoom()
        {
            MonoSingleton<CameraManager>.instance.StopOverrideZoom();
        }

        protected void ZoomOut(float amount)
        {
            // Ability range is scaled into camera distance. A range of 5 becomes a zoom of 15.
            amount *= RangeToZoomModifier;

            var minimumZoom = MonoSingleton<CameraManager>.instance.CurrentCameraData.MinimumCameraDistance;

            // Ranges that scale below the camera's minimum distance leave the zoom untouched.
            // Larger ones are capped at the maximum distance.
            if (amount < minimumZoom)
            {
                return;
            }

            //Cap the zoom to the max camera zoom
            amount = Mathf.Min(MonoSingleton<CameraManager>.instance.CurrentCameraData.MaximumCameraDistance, amount);

            MonoSingleton<CameraManager>.instance.StartOverrideZoom(amount, OwningBaseUnit.Damageable);
        }

        /// <summary>
        /// Stops the ability, in case of special logic under this ability.
        /// Otherwise the ability will be deactivated.
        /// </summary>
        /// <param name="isFirstExecution">Whether this is the first time the logic has been
        ///     executed (used for network execution)</param>
        public virtual void StopLogic(bool isFirstExecution)
        {
        }

        protected virtual void DeactivateClientEffects()
        {
        }

        protected virtual void InternalOnDestroy()
        {
        }

        protected void OnDestroy()
        {
            // All event subscribers are dropped on destroy so outside listeners neither keep this
            // component referenced nor get called on it afterwards. Subclass cleanup runs
            // afterwards.
            Activated = null;
            ActivatedClientEffects = null;
            Deactivated = null;
            RampupRatioChanged = null;
            AbilityActiveStateChanged = null;

            InternalOnDestroy();
        }

        public AbilityType Type => _type;
    }
}
