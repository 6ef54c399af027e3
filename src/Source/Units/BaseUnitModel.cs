/*
 * Drives the client-side visuals of a unit's model: the Movement animator parameter, yaw-only
 * rotation of chosen transforms, ability placement with mirrored copies, and material, outline,
 * buff, stun, shield and stimpack effects. Awake caches references and, when not running as a
 * client, disables the component so Update and LateUpdate do nothing there. BindToUnit must then
 * supply the owning unit; until it does, Update and LateUpdate return early and SetupLocalUnit
 * keeps waiting. Several effects run as coroutines started on this component, so they need the
 * game object active in the hierarchy.
 */
namespace Assets.Scripts.Units
{
    using System.Collections;
    using System.Linq;
    using Abilities;
    using Abilities.Base;
    using FX;
    using Interfaces;
    using MideRel.Extensions;
    using MideRel.Utils;
    using LevelDesign.Terrain;
    using Types;
    using UnityEngine;
    using Utils;

    [Beebyte.Obfuscator.NoNeedToSkip]
    public class BaseUnitModel : MonoBehaviour, IResource<UnitType>
    {
        #region Members

        [SerializeField]
        [Tooltip("The type of unit this model is used for")]
        private UnitType _type;

        /// <summary>
        /// Indexed by ability index; an index past the end or a null entry means that ability has
        /// no container, and placement reports false.
        /// </summary>
        [SerializeField]
        [Tooltip("Specific containers for dynamic abilities, used for example when you want to place a visual model on an animated mesh")]
        protected Transform[] _abilityContainers;

        [SerializeField]
        [Tooltip("The effect showing this unit is buffed")]
        private GameObject _buffEffectGameObject;

        [Tooltip("The audio player for the buff effect")]
        [SerializeField]
        private AbilitySoundHandler _buffAbilitySoundHandler;


        [SerializeField]
        [Tooltip("The unit's material controller")]
        private MaterialController _materialController;

        [Tooltip("The unit's hit indication controller")]
        [SerializeField]
        private HitIndicationController _hitIndicationController;

        [SerializeField]
        [Tooltip("The duration of the fade in from white effect on teleport in animation")]
        private float _teleportInFadeDuration = 0.38f;

        [SerializeField]
        [Tooltip("The animator controlling this unit model")]
        private Animator _animator;

        /// <summary>
        /// Static transforms get their bind-time world rotation restored every LateUpdate, while
        /// dynamic ones keep their own rotation except yaw, which follows the unit; both arrays
        /// must be non-empty for either to apply.
        /// </summary>
        [Tooltip("Any transforms that should not rotate with the unit")]
        [SerializeField]
        private Transform[] _staticTransforms;

        [Tooltip("If we have any static transforms, which ones should rotate")]
        [SerializeField]
        private Transform[] _dynamicTransforms;

        [Tooltip("Blob shadow transform, for height offsett")]
        [SerializeField]
        private Transform _blobShadow;

        [Tooltip("Stun effect to play on unit when stunned")]
        [SerializeField]
        private ParticleSystem _stunEffect;

        /// <summary>
        /// Passed to the MovementParameterCalculator created in BindToUnit, which only air units
        /// and soldiers get.
        /// </summary>
        [Range(1, 15)]
        [SerializeField]
        [Tooltip("The size of the buffer recording movements, used to calculate the average speed across several frames")]
        private int _positionRecordBuffer = 5; // record 5 past positions and calculate movement speed

        [Tooltip("Conteiner for holding personal shield effect")]
        [SerializeField]
        private Transform _personalShieldEffectContainer;

        /// <summary>
        /// Searched in order by GetOverridedFiringPointForAbility; the first entry with a matching
        /// ability type wins.
        /// </summary>
        [SerializeField]
        private AbilityTypeToFiringPoint[] _overrideFiringPoints;

        /// <summary>
        /// World rotations of _staticTransforms captured in BindToUnit, index-aligned with that
        /// array, and only allocated when both transform arrays are non-empty.
        /// </summary>
        private Quaternion[] _originalStaticTransformsRotation;

        private const float BUFF_SCALE_DURATION = 0.25f;
        /// <summary>
        /// Only the x component of the buff effect's local scale is read in Awake; the show tween
        /// scales all three axes to this value.
        /// </summary>
        private float _buffEffectStartScale;

        private const float DEFAULT_OUTLINE_WIDTH = 1f;
        private const float ZERO_OUTLINE_WIDTH = 0f;

        /// <summary>
        /// Changed only when a buff scale tween completes, so it keeps its old value while a tween
        /// is running.
        /// </summary>
        private bool _isBuffedEffectFullyVisible = false;
        /// <summary>
        /// Non-null while a buff show or hide tween runs; SetBuffed relies on it to let a running
        /// tween be reversed midway.
        /// </summary>
        private Coroutine _buffEffectScaleCoroutine;
        private Coroutine _outlineTweenCoroutine;
        /// <summary>
        /// Keeps StimpackEffectLoop pulsing; cleared when the stimpack effect ends.
        /// </summary>
        private bool _isStimpackEffectActive;
        protected BaseUnit _unit;
        private MovementParameterCalculator _movementParameterCalculator;
        private BaseAircraftMovementController _baseAircraftMovementController;
        /// <summary>
        /// Refreshed only on the non-aircraft path of Update, after the speed has been computed
        /// from it.
        /// </summary>
        protected Vector3 _previousPosition;
        private bool _hasDynamicTransforms;
        private Transform _transform;
        /// <summary>
        /// Spawned on the first SetShieldVisual(true) and reused for every later activation.
        /// </summary>
        private PersonalShieldEffect _shieldEffect;


        #endregion

        public Animator Animator
        {
            get
            {
                return _animator;
            }

            set
            {
                _animator = value;
            }
        }

        public HitIndicationController HitIndicationController
        {
            get { return _hitIndicationController; }
        }

        public MaterialController MaterialController
        {
            get { return _materialController; }
        }

        public Transform BlobShadow
        {
            get
            {
                return _blobShadow;
            }
        }

        /// <summary>
        /// Falls back to this object's own transform when no container is assigned.
        /// </summary>
        private Transform PersonalShieldEffectContainer
        {
            get
            {
                if (_personalShieldEffectContainer == null)
                    return transform;
                else
                    return _personalShieldEffectContainer;
            }
        }

        #region MonoBehaviour

        protected virtual void Awake()
        {
            // Falls back to an Animator on this game object when none is assigned in the
            // inspector.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            if (_buffEffectGameObject != null)
            {
                _buffEffectStartScale = _buffEffectGameObject.transform.localScale.x;
            }
            // On the server the Animator is set to animate even when offscreen instead of being
            // culled.
            if (WelrenexNetworkManager.IsServer && Animator != null)
            {
                Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }

            // A disabled component receives no Update or LateUpdate calls; a process that is both
            // server and client stays enabled.
            if (!WelrenexNetworkManager.IsClient)
            {
                // No need to run this logic on server
                enabled = false;
            }
            // _transform must be cached before UpdatePreviousPosition, which reads it, so the
            // first frame's distance is measured from the starting position.
            _transform = transform;
            UpdatePreviousPosition();
        }

        private void Update()
        {
            // Nothing runs until BindToUnit has set the unit.
            if (_unit == null)
            {
                return;
            }

            // Air units with an enabled aircraft controller feed that controller from the
            // calculator; soldiers get their controller disabled in BindToUnit and take the
            // animator path below, as do units without a controller.
            if (_baseAircraftMovementController && _baseAircraftMovementController.enabled)
            {
                _movementParameterCalculator.CalculateMovementParameters(_transform, _unit);

                _baseAircraftMovementController.HandleAircraftMovement();
            }
            else
            {
                if (Animator == null)
                {
                    return;
                }

                float movementSpeed = CalculateMovementSpeed();

                Animator.TrySetFloat(AnimatorConsts.AnimatorParameterName.Movement, movementSpeed);

                // Refreshed after the speed is computed, so each frame compares against where the
                // model stood one frame earlier.
                UpdatePreviousPosition();
            }
        }

        /// <summary>
        /// Returns a 0 to 1 animator value: the distance moved since the last frame divided by 30%
        /// of the distance the unit's current speed covers in one frame. Example: speed 10 and
        /// deltaTime 0.02 give a divisor of 0.06, so moving 0.03 yields 0.5 and moving 0.1 clamps
        /// to 1. A mech with an active ForwardBoosters modifier reports 0.
        /// </summary>
        protected virtual float CalculateMovementSpeed()
        {
            float movementSpeed = 0f;

            if (_unit.Type == UnitType.Mech)
            {
                // When a mech is moving forwards, the movement speed needs to be reset to zero, because the way the mech moves.
                if (_unit.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.ForwardBoosters) > 0)
                {
                    movementSpeed = 0;
                }
                else // otherwise, the movement speed is determined from the previous type of movements added together.
                {
                    float diff = Vector3.Distance(transform.position, _previousPosition);
                    movementSpeed = Mathf.Clamp01((diff / (_unit.MovementController.CalculatedMovementSpeed * Time.deltaTime * 0.3f)));
                }
            }
            else // In other cases, a simpler method is used to determine movement speed.
            {
                float diff = Vector3.Distance(transform.position, _previousPosition);
                movementSpeed = Mathf.Clamp01((diff / (_unit.MovementController.CalculatedMovementSpeed * Time.deltaTime * 0.3f)));
            }

            return movementSpeed;
        }

        private void UpdatePreviousPosition()
        {
            _previousPosition = _transform.position;
        }

        private void LateUpdate()
        {
            // Returns unless both arrays are non-empty, the same condition under which BindToUnit
            // allocated the saved rotations, so the indexes below line up. Running in LateUpdate
            // applies these rotations after the Animator has posed the model this frame.
            if (_unit == null || _staticTransforms.Length == 0 || _dynamicTransforms.Length == 0 || !_unit.isClient)
            {
                return;
            }

            // Only the unit's world yaw is used; the dynamic transforms keep their own pitch and
            // roll.
            Vector3 unitRotation = _unit.transform.eulerAngles;

            // rotate static transforms back to where they were
            for (int i = 0; i < _staticTransforms.Length; i++)
            {
                _staticTransforms[i].rotation = _originalStaticTransformsRotation[i];
            }

            // rotate dynamic transforms to where they should be
            for (int i = 0; i < _dynamicTransforms.Length; i++)
            {
                Transform dynamicTransform = _dynamicTransforms[i];
                var euler = dynamicTransform.eulerAngles;
                // keep dynamic rotation but update y
                euler.y = unitRotation.y;
                dynamicTransform.eulerAngles = euler;
            }
        }

        #endregion

        /// <summary>
        /// BindToUnit binds this Mecanim component to the specified Prototype component.
        /// </summary>
        /// <param name="unit">Unit which to bind to</param>
        public void BindToUnit(BaseUnit unit)
        {
            // A null unit leaves any earlier binding in place.
            if (unit == null)
            {
                return;
            }

            _unit = unit;

            // On non-clients only _unit is stored; the calculator and saved rotations are never
            // set up.
            if (!WelrenexNetworkManager.IsClient)
            {
                // No need to run this logic on server
                enabled = false;
                return;
            }

            // Soldiers get the movement calculator like air units, but their aircraft controller
            // is then disabled, so Update drives them through the animator path.
            bool shouldUseFlyingParameters = _unit.Type.Equals(UnitType.Soldier);

            if (UnitTypeExtensions.IsAirUnitType(_unit.Type) || shouldUseFlyingParameters)
            {
                // Seeded with the unit's current position and exposed through MovementCalculator.
                _movementParameterCalculator = new MovementParameterCalculator(_positionRecordBuffer, _unit.transform.position);
                _baseAircraftMovementController = GetComponent<BaseAircraftMovementController>();
                if (shouldUseFlyingParameters)
                {
                    _baseAircraftMovementController.enabled = false;
                }
            }

            _hasDynamicTransforms = _staticTransforms.Length > 0 && _dynamicTransforms.Length > 0;
            if (_hasDynamicTransforms)
            {
                // Captured once here and restored by LateUpdate every frame, so static transforms
                // keep the world orientation they had when bound.
                _originalStaticTransformsRotation = new Quaternion[_staticTransforms.Length];
                for (int i = 0; i < _staticTransforms.Length; i++)
                {
                    _originalStaticTransformsRotation[i] = _staticTransforms[i].rotation;
                }
            }
        }

        public void SetupLocalUnit()
        {
            // Waits until BindToUnit has set _unit, with 5 passed as the wait limit, then tries
            // the health-state subscriptions, so this may be called before binding.
            PromiseUtils.WaitForCondition(() => _unit != null, 5f)
                .Done(TrySetupLocalUnitHealthStateAnimationLogic);
        }

        /// <summary>
        /// Units of non-army types are skipped as well, so only owned army units react to health
        /// state and death.
        /// </summary>
        private void TrySetupLocalUnitHealthStateAnimationLogic()
        {
            // Only local client registers itself for health state events
            if (!_unit.IsMine || !_unit.Type.IsArmyUnitType())
            {
                return;
            }

            _unit.UnitHealthStateManager.UnitHealthStateChanged += OnUnitHealthStateChanged;
            _unit.Damageable.Died += OnUnitDied;
        }

        /// <summary>
        /// Detaches the health-state handler and stops any looping hit indication, so a later
        /// Critical state can no longer restart it after death.
        /// </summary>
        private void OnUnitDied(Damageable damageable)
        {
            if (_unit != null && _unit.UnitHealthStateManager != null)
            {
                _unit.UnitHealthStateManager.UnitHealthStateChanged -= OnUnitHealthStateChanged;
            }

            if (HitIndicationController != null)
            {
                HitIndicationController.Stop();
            }
        }

        private void OnUnitHealthStateChanged(global::Units.UnitHealthStateData unitHealthStateData)
        {
            if (HitIndicationController == null)
            {
                return;
            }

            // Critical loops the hit indication; any other state stops it, including a return from
            // Critical.
            if (unitHealthStateData.UnitHealthStateType == global::Types.UnitHealthStateType.Critical)
            {
                HitIndicationController.PlayIndicationLooped();
            }
            else
            {
                HitIndicationController.Stop();
            }
        }

        public void SetStunEffect(bool isStunned)
        {
            // This check lets the base SetStunEffectInternal use _stunEffect without testing it
            // again.
            if (_stunEffect == null)
            {
                return;
            }
            
            SetStunEffectInternal(isStunned);
        }

        public void SetShockEffect(bool isShocked)
        {
            Animator.TrySetBool(AnimatorConsts.AnimatorParameterName.Shock, isShocked);
        }

        protected virtual void SetStunEffectInternal(bool isStunned)
        {
            if (isStunned)
            {
                // Passing true plays or stops child particle systems as well.
                _stunEffect.Play(true);
            }
            else
            {
                _stunEffect.Stop(true);
            }
        }

        #region IResource<UnitType> Implementation

        public UnitType Type
        {
            get
            {
                return _type;
            }
        }

        #endregion

        /// <summary>
        /// Fixes the position relative to this unit's parent.
        /// This needs to be applied as soon as this component is bound to a Unit.
        /// </summary>
        public void ApplyOffset()
        {
            // The model sits at its parent's origin except for height, raised by the sidewalk
            // terrain's bevel offset; the blob shadow is placed afterwards because it reads this
            // new position.
            Vector3 localPosition = Vector3Util.Zero;
            localPosition.y = GlobalTerrainParametersManager.GetTerrainParametersWithType(TerrainType.Sidewalk).BevelOffsetAmount;

            transform.localPosition = localPosition;

            SetBlobShadowOffset();
        }

        private void SetBlobShadowOffset()
        {
            if (!_blobShadow)
            {
                return;
            }

            // The shadow takes the model's world x and z but a fixed world height from
            // UnitVisualsManager.
            Vector3 blobShadowPosition = transform.position;
            blobShadowPosition.y = MonoSingleton<UnitVisualsManager>.instance.BlobShadowYOffset;
            _blobShadow.position = blobShadowPosition;

            if (Type.IsAirUnitType())
            {
                // Air unit shadows move under the model's parent; multiplying by the model's local
                // scale first keeps their size, e.g. shadow scale 2 under a model scaled 0.5
                // becomes 1 under the parent. SetParent keeps the world position.
                Vector3 lossyScale = Vector3.Scale(_blobShadow.localScale, transform.localScale);

                _blobShadow.SetParent(transform.parent);
                _blobShadow.localScale = lossyScale;
            }
        }

        /// <summary>
        /// Returns null when no blob shadow is assigned or it has no Renderer.
        /// </summary>
        public Renderer GetBlobShadowRenderer()
        {
            if (_blobShadow != null)
            {
                return _blobShadow.gameObject.GetComponent<Renderer>();
            }

            return null;
        }

        /// <summary>
        /// Moves the given transform into the container for abilityIndex and puts a flipped clone
        /// into each AbilityMirrorContainer child whose slot matches the slot type derived from
        /// army status and index. Returns false, placing nothing, when no container exists.
        /// </summary>
        public bool TryPlaceAbilityModelOnlyInContainer(Transform abilityTransform, AbilityType abilityType, int abilityIndex, BaseUnit unit)
        {
            var container = GetContainerForAbilityType(abilityType, abilityIndex);
            
            if (container == null)
            {
                return false;
            }

            PlaceAbility(abilityTransform, container);
            
            AbilitySlotType abilitySlotType = AbilityUtil.GetAbilitySlotType(_type.IsArmyUnitType(), abilityIndex);
            var mirrorAbilityContainers = this.GetComponentsInChildren<AbilityMirrorContainer>();
            foreach (var container1 in mirrorAbilityContainers)
            {
                if (container1.AbilitySlot != abilitySlotType)
                    continue;

                // Each mirror gets its own clone, placed with unit scale and then given x scale
                // -1, so (1,1,1) becomes (-1,1,1).
                var newAbilityObject = Instantiate(abilityTransform);
                this.PlaceAbility(newAbilityObject.transform, container1.transform);

                var localScale = newAbilityObject.transform.localScale;
                localScale.x = localScale.x * -1;

                newAbilityObject.transform.localScale = localScale;

                // With several matching mirror containers, the original model ends up pointing at
                // the copy under the last one bound.
                BaseAbilityModel originalAbilityModel = abilityTransform.GetComponentInChildren<BaseAbilityModel>();
                if (originalAbilityModel != null)
                {
                    BindMirrorAbilityModelToAbilityModel(originalAbilityModel, container1, unit);
                }
            }

            return true;
        }

        /// <summary>
        /// Links the original model to the first ability model found under the mirror container and
        /// gives that copy the owning unit; does nothing if either model is missing. PlaceAbility
        /// has already removed the container's old children, so the lookup finds the new copy.
        /// </summary>
        private static void BindMirrorAbilityModelToAbilityModel(BaseAbilityModel abilityModel, AbilityMirrorContainer abilityMirrorContainer,
            BaseUnit unit)
        {
            var mirrorModel = abilityMirrorContainer.GetComponentInChildren<BaseAbilityModel>();
            if (abilityModel != null && mirrorModel != null)
            {
                abilityModel.MirrorAbilityModel = mirrorModel;
                mirrorModel.OwningBaseUnit = unit;
            }
        }

        /// <summary>
        /// Returns the firing point of the first override whose ability type matches, or null when
        /// the array is null or empty or no entry matches.
        /// </summary>
        public virtual Transform GetOverridedFiringPointForAbility(AbilityType abilityType)
        {
            if (_overrideFiringPoints.IsNullOrEmpty())
            {
                return null;
            }

            var fittingPoint =
                _overrideFiringPoints.FirstOrDefault(point => point.AbilityType == abilityType);

            return fittingPoint?.FiringPoint;
        }

        /// <summary>
        /// Like TryPlaceAbilityModelOnlyInContainer, but moves the ability object itself into the
        /// container, and each matching mirror receives only a clone of the ability's model rather
        /// than of the whole ability.
        /// </summary>
        public bool TryPlaceAbilityInContainer(BaseAbility ability, int abilityIndex, BaseUnit unit)
        {
            var container = GetContainerForAbilityType(ability.Type, abilityIndex);
            if (container == null)
            {
                return false;
            }
           
            PlaceAbility(ability.transform, container);

            AbilitySlotType abilitySlotType = AbilityUtil.GetAbilitySlotType(_type.IsArmyUnitType(), abilityIndex);
            var mirrorAbilityContainers = this.GetComponentsInChildren<AbilityMirrorContainer>();
            foreach (var container1 in mirrorAbilityContainers)
            {
                if (container1.AbilitySlot != abilitySlotType)
                    continue;

                this.MirrorAbilityModel(ability, container1.transform);

                BindMirrorAbilityModelToAbilityModel(ability.BaseAbilityModel, container1, unit);
            }

            return true;
        }

        /// <summary>
        /// Wraps a clone of the ability's model in a new empty parent, places that parent in the
        /// mirror container and negates its x scale, so the clone appears flipped through its
        /// parent while its own local transform stays identity.
        /// </summary>
        private void MirrorAbilityModel(BaseAbility ability, Transform mirrorTransform)
        {
            var myEmptyGameObject = new GameObject("Mirror Empty Parent");
            myEmptyGameObject.transform.position = ability.transform.position;
            myEmptyGameObject.transform.localScale = ability.transform.localScale;
            myEmptyGameObject.transform.rotation = ability.transform.localRotation;

            var newModel = Instantiate(ability.BaseAbilityModel);
            newModel.transform.SetParent(myEmptyGameObject.transform);
            newModel.transform.localPosition = Vector3.zero;
            newModel.transform.localScale = Vector3.one;
            newModel.transform.rotation = Quaternion.identity;

            this.PlaceAbility(myEmptyGameObject.transform, mirrorTransform);

            var localScale = myEmptyGameObject.transform.localScale;
            localScale.x = localScale.x * -1;

            myEmptyGameObject.transform.localScale = localScale;
        }

        /// <summary>
        /// Looks the container up by index only; abilityType is not read here but is passed on to
        /// overrides.
        /// </summary>
        protected virtual Transform GetContainerForAbilityType(AbilityType abilityType, int abilityIndex)
        {
            if (abilityIndex >= _abilityContainers.Length || _abilityContainers[abilityIndex] == null)
                return null;

            return _abilityContainers[abilityIndex];
        }

        /// <summary>
        /// Coroutines can't be started on an inactive game object, hence the check. The additive
        /// white tint fades from 1 to 0 over _teleportInFadeDuration, 0.38 seconds by default.
        /// </summary>
        public void TryTweenTeleportEffectAdditiveFadeout()
        {
            if (!gameObject.activeInHierarchy || !MaterialController)
            {
                return;
            }

            StartCoroutine(MaterialController.TweenAdditive(Color.white, 1, 0, _teleportInFadeDuration));
        }

        /// <summary>
        /// Switches the targeted highlight on/off
        /// The targeted highlight is the same as you see on enemies that are in your mech's weapons range
        /// This has some presets like duration and strength
        /// </summary>
        /// <param name="isTargeted">If set to <c>true</c> is targeted.</param>
        public void SetTargeted(bool isTargeted)
        {
            // Width, colour, duration and ease all come from the UnitVisualsManager singleton; if
            // it is missing, an error is logged and the outline stays as it is.
            if (MonoSingleton<UnitVisualsManager>.instance == null)
            {
                Debug.LogError($"UnitMaterialManager is null, type: {Type}");
                return;
            }

            SetOutline(isTargeted, MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineTweenDuration,
                MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineWidth,
                MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineColor,
                MonoSingleton<UnitVisualsManager>.instance.TargetedOutlineTweenEase);
        }

        /// <summary>
        /// Switches the buffed effect on/off
        /// EffectType: UnitBuffedEffect
        /// from Effect prefab constants
        /// </summary>
        /// <param name="isBuffed">If set to <c>true</c> is buffed.</param>
        public void SetBuffed(bool isBuffed)
        {
            // Skips when the requested state is already fully reached and no tween runs. A running
            // tween always lets the call through, so SetBuffed(false) halfway through the show
            // tween (flag still false, coroutine set) shrinks the effect from its current scale.
            if (!_buffEffectGameObject)
            {
                return;
            }

            if (_isBuffedEffectFullyVisible == isBuffed && _buffEffectScaleCoroutine == null)
            {
                return;
            }

            if (WelrenexNetworkManager.IsClient)
            {
                HandleBuffedAnimation(isBuffed);
                HandleBuffedSound(isBuffed);
            }
        }

        private void HandleBuffedSound(bool isBuffed)
        {
            // A missing handler logs an error but doesn't undo the visual change
            // HandleBuffedAnimation has already started.
            if (_buffAbilitySoundHandler == null)
            {
                Debug.LogError("Buff ability sound handler missing");
                return;
            }
            if (isBuffed)
            {
                _buffAbilitySoundHandler.StartLoopSequence(0f);
            }
            else
            {
                _buffAbilitySoundHandler.StopLoopSequence();
            }
        }

        /// <summary>
        /// Coroutine for the caller to start: fades UV offset opacity in over 0.2 s while the
        /// fresnel pulse loop runs, waits effectDuration counted from the start of the fade-in,
        /// then fades out over 0.2 s and clears the flag. Without a MaterialController it ends at
        /// once.
        /// </summary>
        public IEnumerator ActivateStimpackEffect(float effectDuration, float effectFresnelStrength, float effectFresnelLoopDuration, float effectUvOffsetAdditiveOpacity)
        {
            if (!MaterialController)
            {
                yield break;
            }

            var fadeInTime = 0.2f;
            var fadeOutTime = 0.2f;

            _isStimpackEffectActive = true;
            this.StartCoroutine(StimpackEffectLoop(effectFresnelStrength, effectFresnelLoopDuration));
            
            // activate effect
            this.StartCoroutine(MaterialController.TweenMaterialProperty(MaterialProperty.UVOffsetOpacity, 0f,
                effectUvOffsetAdditiveOpacity, fadeInTime));


            // deactivate
            yield return new WaitForSeconds(effectDuration);

            StartCoroutine(MaterialController.TweenMaterialProperty(MaterialProperty.UVOffsetOpacity,
                effectUvOffsetAdditiveOpacity, 0f , fadeOutTime));
            // StimpackEffectLoop checks this flag only between full cycles, so the fresnel may
            // keep pulsing for up to one more loop duration.
            _isStimpackEffectActive = false;
        }

        /// <summary>
        /// Destroys every existing child of the container, then reparents the ability and resets
        /// its local position, rotation and scale. DestroyImmediate is needed because Destroy is
        /// deferred to the end of the frame, so childCount would not drop and the loop would not
        /// end; it also keeps later lookups from finding old models.
        /// </summary>
        private void PlaceAbility(Transform ability, Transform container)
        {
            // Remove old ability
            while (container.childCount > 0)
            {
                DestroyImmediate(container.GetChild(0).gameObject);
            }

            ability.transform.SetParent(container);
            ability.transform.localPosition = Vector3Util.Zero;
            ability.transform.localRotation = Quaternion.identity;
            ability.transform.localScale = Vector3Util.One;
        }

        /// <summary>
        /// Each cycle raises fresnel strength from 0 to the given strength and back, each half
        /// taking half the loop duration, so a loop duration of 1 gives 0.5 s up and 0.5 s down.
        /// Yielding the tween enumerator waits for it to finish.
        /// </summary>
        private IEnumerator StimpackEffectLoop(float effectFresnelStrength, float effectFresnelLoopDuration)
        {
            while (_isStimpackEffectActive)
            {
                yield return MaterialController.TweenMaterialProperty(MaterialProperty.FresnelStrength, 0,
                    effectFresnelStrength, effectFresnelLoopDuration / 2f, TweenEases.EaseType.easeInOutCirc);

                yield return MaterialController.TweenMaterialProperty(MaterialProperty.FresnelStrength,
                    effectFresnelStrength, 0, effectFresnelLoopDuration / 2f, 
                    TweenEases.EaseType.easeInOutCirc);
            }
        }


        /// <summary>
        /// Spawns the shield effect once under PersonalShieldEffectContainer and afterwards only
        /// activates or deactivates it; a removal before any spawn does nothing. Mechs get the mech
        /// shield type, all other units the unit shield.
        /// </summary>
        public void SetShieldVisual(bool added, bool immediate = false)
        {
            if (added)
            {
                if (_shieldEffect == null)
                {
                    // Without an EffectManager nothing is spawned and the call returns quietly.
                    if (EffectManager.Instance == null)
                        return;

                    EffectType type = Type == UnitType.Mech ? EffectType.MechShield : EffectType.UnitShield;
                    // The scale is the type's shield scale times the parent's x scale, so the
                    // model must have a parent; e.g. shield scale 2 under a parent scaled 1.5
                    // gives 3.
                    _shieldEffect = EffectManager.Instance.SpawnNetworkedScaledEffect(type, Vector3.zero,
                        EffectManager.Instance.GetShieldScaleByType(Type) * transform.parent.localScale.x, false,
                        Quaternion.identity, PersonalShieldEffectContainer) as PersonalShieldEffect;

                    // Spawned inactive, so Activate is what shows it.
                    _shieldEffect.gameObject.SetActive(false);
                }

                _shieldEffect.Activate();
            }
            else if (_shieldEffect != null)
            {
                _shieldEffect.Deactivate();
            }
        }

        /// <summary>
        /// Colour is applied only when showing and only if the material has that property; without
        /// a width property nothing more happens. A duration of exactly 0 sets the width at once,
        /// to the given width or 0. Otherwise a tween runs from the current width to the target,
        /// started on the helper object rather than on this component.
        /// </summary>
        private void SetOutline(bool visible, float duration = 0f, float width = DEFAULT_OUTLINE_WIDTH,
            Color color = new Color(), TweenEases.EaseType easeType = TweenEases.EaseType.linear)
        {
            if (!_materialController || _materialController == null)
            {
                return;
            }
            
            if (visible && _materialController.HasMaterialProperty(MaterialProperty.OutlineColor))
            {
                _materialController.SetMaterialProperty(MaterialProperty.OutlineColor, color);
            }

            if (!_materialController.HasMaterialProperty(MaterialProperty.OutlineWidth))
            {
                return;
            }

            if (duration.Equals(0f))
            {
                _materialController.SetMaterialProperty(MaterialProperty.OutlineWidth, !visible ? ZERO_OUTLINE_WIDTH : width);
            }
            else
            {
                if (_outlineTweenCoroutine != null)
                {
                    StopCoroutine(_outlineTweenCoroutine);
                }

                _outlineTweenCoroutine = JBMonoHelper.HelperGameObject.StartCoroutine(
                    _materialController.TweenMaterialProperty(MaterialProperty.OutlineWidth, 
                        _materialController.GetFloatMaterialPropertyValue(MaterialProperty.OutlineWidth), 
                        !visible ? 0 : width, duration, easeType));
            }
        }

        /// <summary>
        /// Stops any running buff tween first, so show and hide never run together. Showing
        /// restarts from zero scale and grows uniformly to the Awake scale over 0.25 s, e.g. a
        /// start x of 1.5 gives (1.5,1.5,1.5); on an inactive object it is skipped, since no
        /// coroutine can start there.
        /// </summary>
        private void HandleBuffedAnimation(bool isBuffed)
        {
            if (_buffEffectScaleCoroutine != null)
            {
                StopCoroutine(_buffEffectScaleCoroutine);
            }

            if (isBuffed)
            {
                if (!gameObject.activeInHierarchy)
                {
                    return;
                }

                _buffEffectGameObject.SetActive(true);
                _buffEffectGameObject.transform.localScale = Vector3.zero;
                _buffEffectScaleCoroutine = StartCoroutine(FastTween.Tween(Vector3.zero, Vector3.one * _buffEffectStartScale,
                    BUFF_SCALE_DURATION, targetScale =>
                    {
                        _buffEffectGameObject.transform.localScale = targetScale;
                    }, TweenEases.EaseType.easeInOutCirc, () => 
                    {
                        _isBuffedEffectFullyVisible = true;
                        _buffEffectScaleCoroutine = null;
                    }));
            }
            else
            {
                // An inactive object can't run the shrink tween, so the effect is just switched
                // off; _isBuffedEffectFullyVisible keeps its old value in that case.
                if (!gameObject.activeInHierarchy)
                {
                    _buffEffectGameObject.SetActive(false);
                    return;
                }

                // Shrinking starts from the current scale, which may be partway through a show
                // tween.
                _buffEffectScaleCoroutine = StartCoroutine(FastTween.Tween(_buffEffectGameObject.transform.localScale, Vector3.zero,
                    BUFF_SCALE_DURATION, targetScale =>
                    {
                        _buffEffectGameObject.transform.localScale = targetScale;
                    }, TweenEases.EaseType.easeInOutCirc, () => 
                    {
                        // The flag and handle are reset before the object is hidden, so a later
                        // SetBuffed sees a finished state.
                        _isBuffedEffectFullyVisible = false;
                        _buffEffectScaleCoroutine = null;
                        _buffEffectGameObject.SetActive(false);
                    }));
            }
        }

        /// <summary>
        /// Null unless BindToUnit ran on a client for an air unit or soldier.
        /// </summary>
        public MovementParameterCalculator MovementCalculator
        {
            get { return _movementParameterCalculator; }
        }

        /// <summary>
        /// Looked up lazily here too, so it is found even when BindToUnit never fetched it, as on
        /// non-client processes or for ground units.
        /// </summary>
        public BaseAircraftMovementController AircraftMovementController
        {
            get
            {
                if (_baseAircraftMovementController == null)
                {
                    _baseAircraftMovementController = GetComponent<BaseAircraftMovementController>();
                }

                return _baseAircraftMovementController;
            }
        }
    }
}
