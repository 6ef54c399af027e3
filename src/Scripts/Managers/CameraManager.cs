/*
 * Drives a game camera built from nested pivot transforms. Each Update moves the position pivot
 * after a follow target, tilts the rotation pivot and slides the distance pivot, with all three
 * smoothed by lerps and shaped by per-unit or per-cinematic CameraData. Offsets come from the
 * target's measured speed, the facing of a firing unit and the centroid of nearby monsters, and
 * the distance changes with speed and monster presence. Round-start and round-end events snap the
 * camera, switch targets and hand rotation and distance to a child Animator through triggers;
 * while that override lasts, ManualTimeScale feeds the global time scale, and it ends through
 * OnCinematicStateExit or a timeout coroutine. Callers can wait for a cinematic to finish through
 * promises backed by polling coroutines.
 */
namespace Assets.Scripts.Managers
{
    using Assets.Scripts.AnimatorScripts;
    using Assets.Scripts.Player.Controller;
    using Assets.Scripts.StateMachine;
    using Assets.Scripts.Types;
    using Assets.Scripts.Units;
    using Assets.Scripts.Utils;
    using RSG;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.Scripts.Networking.V2.Player;
    using UnityEngine;
    using UnityEngine.UI;

    public class CameraManager : MonoSingleton<CameraManager>
    {
        /// <summary>
        /// Raised once from InitializeCamera during Awake, after the default camera data is chosen
        /// and the event listeners are registered.
        /// </summary>
        public static event Action CameraInitialized;

        public Camera GameCamera { get { return _camera; } }

        /// <summary>
        /// Falls back to DefaultCameraData while no data has been chosen; the private update code
        /// reads _currentCameraData directly and relies on InitializeCamera having set it.
        /// </summary>
        public CameraData CurrentCameraData
        {
            get
            {
                if (_currentCameraData == null)
                {
                    return DefaultCameraData;
                }

                return _currentCameraData;
            }
        }

        public CameraData DefaultCameraData
        {
            get
            {
                if (_defaultCameraData == null)
                {
                    // Lazily picks the first Soldier entry of _unitDatas and caches it; if the
                    // list has none, Find returns null, nothing is cached and the search repeats
                    // on every access.
                    _defaultCameraData = _unitDatas.Find(unitData => unitData.UnitType == UnitType.Soldier);
                }
                return _defaultCameraData;
            }
        }

        /// <summary>
        /// Reads the y component of the rotation pivot's world quaternion, a value between -1 and
        /// 1, not an angle in degrees.
        /// </summary>
        public float CameraRotationY { get { return _rotationPivot.rotation.y; } }

        public Transform CurrentFollowTarget { get { return _followTarget; } }

        /// <summary>
        /// Reflects the monster list from the latest lookup; that list is only refreshed while the
        /// follow target is a non-monster unit.
        /// </summary>
        public bool IsAnyMonsterInRange { get { return MonstersInRange(); } }

        /// <summary>
        /// Membership test against the same list, so it is only as fresh as the last
        /// UpdateAverageMonsterPositionOffset.
        /// </summary>
        public bool IsMonsterInRange(BaseMonster baseMonster) { return _currentMonstersInRange.Contains(baseMonster); }

        public bool IsAnimatorOverriding { get { return _isAnimatorOverriding; } }

        /// <summary>
        /// Pass-through to the ManualTimeScaleController; UpdateCamera copies it into
        /// TimeScaleManager each frame while the animator override is on, and StopAnimatorOverride
        /// sets it back to 1.
        /// </summary>
        [HideInInspector]
        public float ManualTimeScale
        {
            get
            {
                return _manualTimeScaleController.ManualTimeScale;
            }

            set
            {
                _manualTimeScaleController.ManualTimeScale = value;
            }
        }

        /// <summary>
        /// Any nonzero value counts as an override, so StopOverrideZoom ends it by writing 0 and a
        /// requested zoom of exactly 0 cannot be expressed.
        /// </summary>
        private bool IsOverridingZoom { get { return !_overrideZoomValue.Equals(0); } }

        /// <summary>
        /// The pivots form the camera rig: the position pivot gets a world position, the rotation
        /// pivot gets local Euler angles and the distance pivot sits on its local back axis at the
        /// camera distance. The shake pivot is only read by LogStats here.
        /// </summary>
        [Header("Camera Pivot Transforms")]

        [Tooltip("The transform used as an X/Z position pivot for the camera")]
        [SerializeField]
        private Transform _positionPivot;

        [SerializeField]
        [Tooltip("The transform used as an X rotation pivot for the camera")]
        private Transform _rotationPivot;

        [SerializeField]
        [Tooltip("The transform used as a distance from target pivot for the camera")]
        private Transform _distancePivot;

        [Tooltip("The transform used as a shake pivot for the camera")]
        [SerializeField]
        private Transform _shakePivot;

        [Header("Camera")]

        [Tooltip("The Camera component")]
        [SerializeField]
        private Camera _camera;

        [SerializeField]
        [Tooltip("The component used to give animator access to time scale control")]
        private ManualTimeScaleController _manualTimeScaleController;

        /// <summary>
        /// Looked up by UnitType in UpdateCameraData(BaseUnit); the first Soldier entry also serves
        /// as the default data.
        /// </summary>
        [Tooltip("Per unit camera settings")]
        [SerializeField]
        [Header("Camera Datas")]
        private List<CameraData> _unitDatas = new List<CameraData>();

        /// <summary>
        /// Looked up by CinematicLabel in UpdateCameraData(CinematicLabel); when no entry matches,
        /// the default data is used.
        /// </summary>
        [Tooltip("Transform target camera settings")]
        [SerializeField]
        private List<CameraData> _cinematicDatas = new List<CameraData>();

        [Header("Debug")]
        [SerializeField]
        private CameraDebugUI _cameraDebugUi;

        [SerializeField]
        private Text _debugText;

        /// <summary>
        /// Multiplied by Time.deltaTime and CameraData.CameraFollowSpeed to form the per-frame
        /// position lerp factor; with 0.05, a follow speed of 10 and a 0.016 s frame, the camera
        /// closes 0.8% of the remaining gap per frame.
        /// </summary>
        [Header("Speed Modifiers")]

        [SerializeField]
        [Tooltip("Determines the rate at which the camera speed will lerp towards the unit speed value")]
        [Range(0.01f, 1)]
        private float _positionSmoothingModifier = 0.05f;

        /// <summary>
        /// Scaled by Time.deltaTime as the LerpAngle factor in UpdateCameraRotation; at 0.9 and 60
        /// frames per second each axis closes about 1.5% of its angular gap per frame.
        /// </summary>
        [Tooltip("Determines the rate at which the camera angle will lerp towards the target rotation value")]
        [Range(0.01f, 20)]
        [SerializeField]
        private float _angleSmoothingAccelerationModifier = 0.9f;

        /// <summary>
        /// While monsters are in range, UpdateCameraDistance multiplies its lerp speed by 1 minus
        /// this value, so 0.5 halves the zoom speed near monsters.
        /// </summary>
        [SerializeField]
        [Tooltip("The acceleration of smoothing when monsters are in range")]
        [Range(0, 1)]
        private float _monstersInRangeSmoothingModifier = 0.5f;

        /// <summary>
        /// Fixed per-frame lerp factor, not scaled by deltaTime, easing the movement offset toward
        /// its new direction and length.
        /// </summary>
        [SerializeField]
        [Tooltip("Determines the smoothing speed when movement begins after being stationary")]
        [Range(0, 1)]
        private float _movementOnsetSmoothingModifier = 0.05f;

        /// <summary>
        /// Scales the normalized speed before it picks a distance between minimum and maximum; at
        /// 0.05 even full speed moves the target only 5% of the way from minimum toward maximum.
        /// </summary>
        [SerializeField]
        [Tooltip("Modifies the smoothing speed of camera distance")]
        [Range(0, 1)]
        private float _movementDistanceSmoothingModifier = 0.05f;

        /// <summary>
        /// Shared by the movement-to-fire ratio tween and the smoothing-velocity tween started from
        /// SetFollowTarget(BaseUnit).
        /// </summary>
        [Header("Easing")]

        [SerializeField]
        [Tooltip("Indicates easing of camera position transition when a new follow target is set")]
        private AnimationCurve _transitionEasingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        /// <summary>
        /// This curve and the duration below shape the tween of _overrideBasePosition that
        /// SetFollowTarget(BaseUnit) starts while the RoundStartMonster cinematic is active.
        /// </summary>
        [SerializeField]
        [Tooltip("Indicates easing of camera position transition during the monster spawn animation")]
        private AnimationCurve _monsterSpawnCameraPositionAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [SerializeField]
        [Tooltip("Indicates duration of camera position transition during the monster spawn animation")]
        private float _monsterSpawnPositionTweenDuration = 3f;

        /// <summary>
        /// Army counterpart of the two fields above, used when the cinematic state is
        /// RoundStartArmy.
        /// </summary>
        [SerializeField]
        [Tooltip("Indicates easing of camera position transition during the army spawn animation")]
        private AnimationCurve _armySpawnCameraPositionAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [SerializeField]
        [Tooltip("Indicates duration of camera position transition during the army spawn animation")]
        private float _armySpawnPositionTweenDuration = 2.166f;

        /// <summary>
        /// OnPostInput sets _firingTimeout to Time.time plus this value on each fire input; the
        /// camera counts as firing until Time.fixedTime passes that value.
        /// </summary>
        [Header("Duration Variables")]

        [Range(0.04f, 3)]
        [Tooltip("How long after firing should we offset to facing direction")]
        [SerializeField]
        private float _firingCooldown = 0.3f;

        /// <summary>
        /// Length of the tween that moves _currentMovementToFireOffsetRatio toward
        /// _movementToFireOffsetRatio when firing starts.
        /// </summary>
        [SerializeField]
        [Tooltip("Duration of the transition to full firing offset")]
        [Range(0.04f, 3)]
        private float _movementToFireLerpDuration = 0.2f;

        /// <summary>
        /// Blend weight reached while firing: at 0.25 the offset is 75% movement offset and 25%
        /// firing offset, through the Lerp in CalculateTargetCameraPosition.
        /// </summary>
        [Header("Ratio Variables")]

        [SerializeField]
        [Tooltip("Indicates the weighted ratio between movement offset and firing offset. 0 indicates only movement offset matters. 1 indicates only firing offset matters")]
        [Range(0, 1)]
        private float _movementToFireOffsetRatio = 0.25f;

        /// <summary>
        /// Multiplies the Z part of the combined offset after Y is dropped, so offsets along world
        /// Z move the camera less than offsets along X; 0.6 turns a 10-unit Z offset into 6.
        /// </summary>
        [Range(0.01f, 1)]
        [SerializeField]
        [Tooltip("This determines the camera the compression of Z axis offsets")]
        private float _forwardOffsetVerticalCompressionRatio = 0.6f;

        /// <summary>
        /// Ceiling for one animator override: AnimatorOverrideManualTimeout forces
        /// OnCinematicStateExit once Time.time passes the start time plus this value, so an
        /// override started at 100 s ends at 115 s with the default.
        /// </summary>
        [Tooltip("The maximum duration to wait while animator override is enabled, before manually disabling the override")]
        [Range(0, 120)]
        [Header("Animator Override Parameters")]
        [SerializeField]
        private float _maximumAnimatorOverrideDuration = 15f;

        /// <summary>
        /// Read by ClampPositionToBounds and printed by LogStats.
        /// </summary>
        [HideInInspector]
        public Bounds Bounds;

        /// <summary>
        /// Passed to LerpSmoothingVelocity on every SetFollowTarget(BaseUnit): the smoothing
        /// velocity modifier eases to 1 over 4 seconds along _transitionEasingCurve.
        /// </summary>
        private const float ON_SET_FOLLOW_SMOOTH_LERPING_DURATION           = 4f;
        private const float ON_SET_FOLLOW_SMOOTH_LERPING_AMOUNT             = 1f;


        /// <summary>
        /// Transform whose position the camera tracks; while it is null or has a NaN coordinate,
        /// UpdateCamera skips all rig updates.
        /// </summary>
        private Transform _followTarget;

        /// <summary>
        /// Holder object created by SetFollowTarget(Vector3, ...) so a bare position can be
        /// followed as a transform; destroyed in InternalOnDestroy.
        /// </summary>
        private GameObject _dummyGameobject;

        /// <summary>
        /// Null when following a plain transform or position; that turns off the firing offset, the
        /// movement-to-fire blend, the artillery pivot and monster-driven zoom.
        /// </summary>
        private BaseUnit _followTargetBaseUnit;

        /// <summary>
        /// Replaced each frame by UnitUtils.GetMonstersInRadius while a non-monster unit is
        /// followed; whether it is empty decides MonstersInRange.
        /// </summary>
        private List<BaseUnit> _currentMonstersInRange = new List<BaseUnit>();

        private CinematicLabel _currentCinematicLabel;

        private CameraData _currentCameraData;

        private CameraData _defaultCameraData;

        /// <summary>
        /// Target displacement per second divided by CameraData.EmpiricMaxSpeed, so a length of 1
        /// means the empiric maximum speed.
        /// </summary>
        private Vector3 _speedPercentage;
        private Vector3 _targetMovementOffset;
        private Vector3 _targetFiringOffset;
        
        /// <summary>
        /// Vector from the follow target to the centroid of the monsters in range.
        /// </summary>
        private Vector3 _averageMonsterPositionOffset;
        
        /// <summary>
        /// Follow target position from the previous frame, used for the speed estimate;
        /// HardSetCameraValues resyncs it so a teleport does not read as speed.
        /// </summary>
        private Vector3 _lastFollowTargetPosition;
        
        private Vector3 _currentMonstersInRangeAveragePosition;
                
        /// <summary>
        /// Only used when _lerpCameraMovement is false, where the offset is smoothed instead of the
        /// whole position.
        /// </summary>
        private Vector3 _smoothedTargetPositionOffset;
        
        /// <summary>
        /// Smoothed world position written to the position pivot each frame.
        /// </summary>
        private Vector3 _targetCameraPosition;

        /// <summary>
        /// Base position used during animator overrides other than the two round-start ones; set by
        /// HardSetCameraPosition and by the spawn tween.
        /// </summary>
        private Vector3 _overrideBasePosition;
        /// <summary>
        /// Target local position of the distance pivot, always on its back axis.
        /// </summary>
        private Vector3 _targetCameraOverrideDistance;
        private Vector3 _currentDistance;

        private bool _isFiring;
        /// <summary>
        /// True: the whole camera position is lerped, so it trails the target. False: only the
        /// offset is lerped, the camera tracks the base position exactly, and the movement offset
        /// is zero.
        /// </summary>
        private bool _lerpCameraMovement = true;
        private bool _isAnimatorOverriding;

        /// <summary>
        /// Time until which the camera counts as firing; compared with Time.fixedTime.
        /// </summary>
        private float _firingTimeout;
        private float _targetPositionSmoothingVelocityModifier;
        /// <summary>
        /// Target speed as a fraction of EmpiricMaxSpeed, clamped to 0..1; computed in
        /// UpdateTargetMovementOffset and reused for rotation and distance.
        /// </summary>
        private float _smoothedNormalizedVelocity;
        private float _currentMovementToFireOffsetRatio;
        /// <summary>
        /// Requested override camera distance; 0 means no override.
        /// </summary>
        private float _overrideZoomValue;
        private float _animatorOverrideStartTime;
        /// <summary>
        /// 1 when monsters are near a followed non-monster unit, else 0; it blends the distance
        /// limits and slows distance smoothing. The last computed _smoothingSpeedModifier also
        /// applies during zoom overrides.
        /// </summary>
        private float _monstersInRangeModifier;
        private float _smoothingSpeedModifier;
        private float _minimumDistanceFromTarget;
        private float _maximumDistanceFromTarget;
        private float _targetCameraDistance;
        
        /// <summary>
        /// Handles kept so a running tween can be stopped before a new one starts.
        /// </summary>
        private Coroutine _movementFireLerpCoroutine;
        private Coroutine _lerpValueCoroutine;
        private Coroutine _logCameraStatsCoroutine;
        private Coroutine _animatorOverrideTimeoutCoroutine;

        /// <summary>
        /// Distance debug text built each frame while logging is on and printed by LogStats.
        /// </summary>
        private string _cameraDistanceLogString;

        /// <summary>
        /// Unit whose death ends the zoom override, when one was passed to StartOverrideZoom.
        /// </summary>
        private Damageable _overrideZoomDamageable;

        /// <summary>
        /// Child Animator that drives the rig during cinematics; disabled in InternalInit and
        /// enabled only from StartAnimatorOverride until ForceAnimatorToEmptyState.
        /// </summary>
        private Animator _animator;

        /// <summary>
        /// Non-null while a cinematic trigger is active; UpdateCamera then skips rotation and
        /// distance so the animator controls them. Cleared in StopAnimatorOverride.
        /// </summary>
        private AnimatorConsts.AnimatorParameterName? _cinematicState;

        /// <summary>
        /// Set by LogStatsInterval; also turns on the per-frame position and distance logs.
        /// </summary>
        private bool _shouldLogCamera;

        /// <summary>
        /// InitializeCamera registers the gameplay listeners and raises CameraInitialized; the game
        /// state listener is added after it.
        /// </summary>
        protected override void Awake()
        {
            InitializeCamera();
            SubscribeStateMachineEvents();
        }

        private void SubscribeStateMachineEvents()
        {
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private void UnsubscribeFromStateMachineEvents()
        {
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// The network ServerStarted event is only hooked when a WelrenexNetworkManager instance
        /// exists at this moment; the other events are static and always hooked.
        /// </summary>
        private void RegisterEventListeners()
        {
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
            }
            Assets.Scripts.Lobby.Armory.ArmoryUiManager.VisibilityChanged += OnArmoryVisibilityChanged;
            Assets.Scripts.StateMachine.States.GameRunningState.RoundStartedClient += OnRoundStartedClient;
            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
            global::StateMachine.Base.BaseRoundOverState.ArmyWon += OnArmyWon;
            global::StateMachine.Base.BaseRoundOverState.MonstersWon += OnMonstersWon;
        }

        /// <summary>
        /// Removes the handlers added in RegisterEventListeners.
        /// </summary>
        private void ClearEventListeners()
        {
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }
            Assets.Scripts.Lobby.Armory.ArmoryUiManager.VisibilityChanged -= OnArmoryVisibilityChanged;
            Assets.Scripts.StateMachine.States.GameRunningState.RoundStartedClient -= OnRoundStartedClient;
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            global::StateMachine.Base.BaseRoundOverState.ArmyWon -= OnArmyWon;
            global::StateMachine.Base.BaseRoundOverState.MonstersWon -= OnMonstersWon;
        }

        /// <summary>
        /// Only Running turns the camera on; other states leave its enabled flag as it is.
        /// </summary>
        private void OnGameStateChanged(GameStateType gameState)
        {
            if (gameState == GameStateType.Running)
            {
                SetCameraActive(true);
            }
        }

        /// <summary>
        /// Takes the first Animator on this object or its children and disables it so it cannot
        /// move the pivots before a cinematic starts.
        /// </summary>
        protected override void InternalInit()
        {
            _animator = GetComponentInChildren<Animator>();
            _animator.enabled = false;
            
        }

        private void Update()         
        {            
            UpdateCamera();
        }

        /// <summary>
        /// Destroys the holder object and unhooks the static and network handlers so they no longer
        /// call into the destroyed component.
        /// </summary>
        protected override void InternalOnDestroy()
        {
            _logCameraStatsCoroutine = null;

            Destroy(_dummyGameobject);
            ClearEventListeners();
            UnsubscribeFromStateMachineEvents();
        }

        /// <summary>
        /// Per-frame order: time scale, target check, monster offset, position, then rotation and
        /// distance unless a cinematic owns them. Position keeps running during cinematics so the
        /// rig still follows its base.
        /// </summary>
        private void UpdateCamera()
        {
            if(IsAnimatorOverriding)
            {
                TimeScaleManager.SetTimeScale(ManualTimeScale);
            }

            // A NaN position would spread through every lerp and stay in the smoothed fields, so
            // such frames are skipped whole.
            if (_followTarget == null || 
                float.IsNaN(_followTarget.position.x) || 
                float.IsNaN(_followTarget.position.y) || 
                float.IsNaN(_followTarget.position.z))
                return;

            // Unity's object-to-bool conversion also treats a destroyed unit as false. Monster
            // targets skip the lookup, so their monster list and offset stay as last computed.
            if (_followTargetBaseUnit && !_followTargetBaseUnit.Type.IsMonsterUnitType())
            {
                UpdateAverageMonsterPositionOffset();
            }

            UpdateCameraPosition();

            if (_cinematicState != null)
            {
                return;
            }

            UpdateCameraRotation();
            UpdateCameraDistance();
        }

        private void UpdateAverageMonsterPositionOffset()
        {
            // Reads _currentCameraData directly, which InitializeCamera and UpdateCameraData set
            // before any frame runs.
            _currentMonstersInRange = UnitUtils.GetMonstersInRadius(_followTarget.position, _currentCameraData.MaximumMonsterLookupRange);
            // With an empty list, GetAveragePosition divides by zero and yields NaN; the offset is
            // only applied in CalculateTargetCameraPosition behind MonstersInRange, so that value
            // goes unused.
            _currentMonstersInRangeAveragePosition = GetAveragePosition(_currentMonstersInRange);
            _averageMonsterPositionOffset = _currentMonstersInRangeAveragePosition - _followTarget.position;
        }

        /// <summary>
        /// The offset steps must come before CalculateTargetCameraPosition, and the last-position
        /// store after it, so the next frame's speed is measured from this frame's position.
        /// </summary>
        private void UpdateCameraPosition()
        {
            UpdateTargetMovementOffset();
            UpdateTargetShootingOffset();

            HandleMovementToFireOffsetRatio();

            CalculateTargetCameraPosition();

            _positionPivot.position = _targetCameraPosition;
            _lastFollowTargetPosition = _followTarget.position;

            ClampPositionToBounds();
        }

        private void CalculateTargetCameraPosition()
        {
            Vector3 basePosition;

            // During animator overrides the base comes from _overrideBasePosition, except in the
            // two round-start cinematics, which use the live follow target.
            if (_isAnimatorOverriding 
                && _cinematicState != AnimatorConsts.AnimatorParameterName.RoundStartArmy
                && _cinematicState != AnimatorConsts.AnimatorParameterName.RoundStartMonster)
            {
                basePosition = _overrideBasePosition;
            }
            else
            {
                // set artillery pivot
                if( _followTargetBaseUnit != null && _followTargetBaseUnit.ArtilleryController.IsArtilleryMode )
                {
                    // Artillery mode: the first Lerp end lies behind the follow target along the
                    // unit's forward by the target's local offset length, and the modifier slides
                    // between it and the target. With length 10 and modifier 0.3, the base sits 7
                    // units behind the follow target.
                    basePosition = Vector3.Lerp(
                        (_followTarget.position - _followTargetBaseUnit.transform.forward * _followTarget.localPosition.magnitude), 
                        _followTarget.position, 
                        _currentCameraData.ArtilleryToCursorModifier);
                }
                else
                {
                    basePosition = _followTarget.position;
                }
            }

            // Blend of movement and firing offsets by the current ratio; 0 gives the pure movement
            // offset.
            Vector3 targetPositionOffset = Vector3.Lerp(_targetMovementOffset, _targetFiringOffset, _currentMovementToFireOffsetRatio);

            if(!_currentCameraData.UnitType.IsMonsterUnitType() && MonstersInRange())
            {
                // Pulls the offset toward the monster centroid by
                // CameraPositionToMonstersAverageModifier; with 0.5 and monsters centred 8 units
                // east of the target, the offset moves 4 units east. The check uses the camera
                // data's unit type, not the unit's.
                targetPositionOffset = Vector3.Lerp(targetPositionOffset, targetPositionOffset + _averageMonsterPositionOffset, _currentCameraData.CameraPositionToMonstersAverageModifier);
            }

            // Flattens the offset to the ground plane, compresses Z and adds the data's fixed
            // offset: (2, 5, 10) with ratio 0.6 becomes (2, 0, 6) plus PositionOffset.
            targetPositionOffset = new Vector3(
                targetPositionOffset.x,
                0,
                targetPositionOffset.z * _forwardOffsetVerticalCompressionRatio) + _currentCameraData.PositionOffset;


            // Logs every frame while logging is on; without a unit a zero forward vector is
            // logged.
            if (_shouldLogCamera)
            {
                LogPositionStats(
                    basePosition, 
                    (!_followTargetBaseUnit ? Vector3.zero : _followTargetBaseUnit.transform.forward), 
                    _followTarget.localPosition.magnitude, 
                    _followTarget.position, 
                    _currentCameraData.ArtilleryToCursorModifier, 
                    targetPositionOffset, 
                    _targetMovementOffset, 
                    _targetFiringOffset, 
                    _currentMovementToFireOffsetRatio, 
                    _currentMonstersInRange, 
                    _currentMonstersInRangeAveragePosition, 
                    _averageMonsterPositionOffset);
            }

            // LERPING
            if (_lerpCameraMovement)
            {
                // Vector3.Lerp clamps its factor to 1, so a very long frame or high follow speed
                // snaps straight to the target.
                _targetCameraPosition = Vector3.Lerp(_targetCameraPosition, basePosition + targetPositionOffset, Time.deltaTime * _positionSmoothingModifier * _currentCameraData.CameraFollowSpeed);
            }
            else
            {
                // Only the offset is smoothed; the base is added unsmoothed, so the camera moves
                // rigidly with the target.
                _smoothedTargetPositionOffset = Vector3.Lerp(_smoothedTargetPositionOffset, targetPositionOffset, Time.deltaTime * _positionSmoothingModifier * _currentCameraData.CameraFollowSpeed);
                _targetCameraPosition = basePosition + _smoothedTargetPositionOffset;
            }
        }

        /// <summary>
        /// Drives _currentMovementToFireOffsetRatio; a new tween only starts when the firing state
        /// flips, so steady firing or idling starts nothing.
        /// </summary>
        private void HandleMovementToFireOffsetRatio()
        {
            // Without a unit there is no firing, so any tween is stopped and the blend returns to
            // pure movement.
            if (_followTargetBaseUnit == null)
            {
                if (_movementFireLerpCoroutine != null)
                {
                    StopCoroutine(_movementFireLerpCoroutine);
                }

                _isFiring = false;
                _currentMovementToFireOffsetRatio = 0;

                return;
            }

            bool isFiring = Time.fixedTime < _firingTimeout;

            if (_isFiring == isFiring)
                return;

            if (_movementFireLerpCoroutine != null)
            {
                StopCoroutine(_movementFireLerpCoroutine);
            }

            _isFiring = isFiring;

            Action<float> action = delegate (float f) { _currentMovementToFireOffsetRatio = f; };
            // Firing start tweens from the current ratio to _movementToFireOffsetRatio over
            // _movementToFireLerpDuration; firing end passes 0 for both ends, so the ratio goes to
            // 0.
            _movementFireLerpCoroutine = StartCoroutine(LerpFromToByCurve(_isFiring ? _currentMovementToFireOffsetRatio : 0, _isFiring ? _movementToFireOffsetRatio : 0, _movementToFireLerpDuration, _transitionEasingCurve, action));
        }

        private void UpdateTargetMovementOffset()
        {
            // Displacement per second over EmpiricMaxSpeed; a zero deltaTime is replaced with
            // 0.00001 to avoid dividing by zero. Moving 0.1 units in 0.02 s with EmpiricMaxSpeed
            // 10 gives a length of 0.5.
            _speedPercentage = (_followTarget.position - _lastFollowTargetPosition) / _currentCameraData.EmpiricMaxSpeed / (!Time.deltaTime.Equals(0) ? Time.deltaTime : 0.00001f);

            // Clamped to 0..1, so anything faster than the empiric maximum counts as full speed.
            _smoothedNormalizedVelocity = Mathf.Clamp01(_speedPercentage.magnitude);

            // Offset length between MinForwardOffset and MaxForwardOffset by speed; with 1 and 5
            // and speed 0.5 it is 3.
            float forwardOffsetMagnitude = Mathf.Lerp(_currentCameraData.MinForwardOffset, _currentCameraData.MaxForwardOffset, _smoothedNormalizedVelocity);

            // Direction is the movement direction, and a normalized zero vector stays zero, so a
            // still target lets the offset decay toward zero; in non-lerping mode the offset is
            // forced to zero.
            _targetMovementOffset = !_lerpCameraMovement ? Vector3.zero : Vector3.Lerp(_targetMovementOffset, _speedPercentage.normalized * forwardOffsetMagnitude, _movementOnsetSmoothingModifier);
        }

        private void UpdateTargetShootingOffset()
        {
            if (_followTargetBaseUnit)
            {

                // Points along the unit model's facing, scaled by FiringOffset; it only counts
                // through the movement-to-fire ratio.
                _targetFiringOffset = _followTargetBaseUnit.VisualController.Model.forward * _currentCameraData.FiringOffset;
            }
            else
            {
                _targetFiringOffset = Vector3.zero;
            }
        }

        /// <summary>
        /// Chooses between the two rotations by monster presence, then pushes toward the in-range
        /// rotation with speed, so at full speed the in-range rotation is used either way.
        /// </summary>
        private void UpdateCameraRotation()
        {
            Vector3 monstersInRangeRotation = _currentCameraData.MonstersInRangeRotation;

            Vector3 targetRotation = MonstersInRange() ? monstersInRangeRotation : _currentCameraData.MonstersNotInRangeRotation;

            var interpolatedTargetRotation = Vector3.Lerp(targetRotation, monstersInRangeRotation, _smoothedNormalizedVelocity);

            var currentRotation = _rotationPivot.localEulerAngles;
            // LerpAngle takes the short way around 360, so turning from 350 to 10 degrees passes
            // through 0 rather than 180.
            var x = Mathf.LerpAngle(currentRotation.x, interpolatedTargetRotation.x, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var y = Mathf.LerpAngle(currentRotation.y, interpolatedTargetRotation.y, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var z = Mathf.LerpAngle(currentRotation.z, interpolatedTargetRotation.z, Time.deltaTime * _angleSmoothingAccelerationModifier);
            var smoothedRotation = new Vector3(x, y, z);

            _rotationPivot.localEulerAngles = smoothedRotation;
        }

        /// <summary>
        /// A zoom override replaces the computed distance; otherwise both limits shift to
        /// MonstersInRangeCameraDistance while monsters are near a non-monster unit, and speed
        /// picks a value between them.
        /// </summary>
        private void UpdateCameraDistance()
        {
            if (IsOverridingZoom)
            {
                _targetCameraOverrideDistance = Vector3.back * _overrideZoomValue;
            }
            else
            {
                _monstersInRangeModifier = _followTargetBaseUnit != null && MonstersInRange() && !_followTargetBaseUnit.Type.IsMonsterUnitType() ? 1f : 0f;
                _smoothingSpeedModifier = 1f - (_monstersInRangeSmoothingModifier) * _monstersInRangeModifier;

                _minimumDistanceFromTarget = Mathf.Lerp(_currentCameraData.MinimumCameraDistance, _currentCameraData.MonstersInRangeCameraDistance, _monstersInRangeModifier);
                _maximumDistanceFromTarget = Mathf.Lerp(_currentCameraData.MaximumCameraDistance, _currentCameraData.MonstersInRangeCameraDistance, _monstersInRangeModifier);

                // Example: minimum 10, maximum 20, no monsters, full speed and modifier 0.05 give
                // 10.5; with monsters both limits equal MonstersInRangeCameraDistance, so speed no
                // longer matters.
                _targetCameraDistance = Mathf.Lerp(_minimumDistanceFromTarget, _maximumDistanceFromTarget, _smoothedNormalizedVelocity * _movementDistanceSmoothingModifier);
                _targetCameraOverrideDistance = Vector3.back * _targetCameraDistance;
            }            

            _currentDistance = _distancePivot.localPosition;
            // The whole local position is lerped, so any sideways offset on the distance pivot
            // also decays toward the back axis.
            _distancePivot.localPosition = Vector3.Lerp(_currentDistance, _targetCameraOverrideDistance, Time.deltaTime * _smoothingSpeedModifier * _currentCameraData.CameraFollowSpeed);

            if (_shouldLogCamera)
            {
                _cameraDistanceLogString = "Camera distance:" + Environment.NewLine +
                    "monstersInRangeModifier: " + _monstersInRangeModifier + Environment.NewLine +
                    "smoothingSpeedModifier: " + _smoothingSpeedModifier + Environment.NewLine +
                    "minimumDistanceFromTarget: " + _minimumDistanceFromTarget + Environment.NewLine +
                    "maximumDistanceFromTarget: " + _maximumDistanceFromTarget + Environment.NewLine +
                    "distance:" + _targetCameraDistance + Environment.NewLine +
                    "currentDistance: " + _currentDistance + Environment.NewLine +
                    "targetDistance: " + _targetCameraOverrideDistance;
            }
        }

        /// <summary>
        /// Plain arithmetic mean of unit positions; an empty list divides by zero.
        /// </summary>
        private Vector3 GetAveragePosition(List<BaseUnit> units)
        {
            Vector3 averagePosition = Vector3.zero;

            foreach (BaseUnit unit in units)
            {
                averagePosition += unit.transform.position;
            }

            averagePosition /= units.Count;

            return averagePosition;
        }

        /// <summary>
        /// True when the last lookup found at least one monster.
        /// </summary>
        private bool MonstersInRange()
        {
            return _currentMonstersInRange.Count != 0;
        }

        private void ClampPositionToBounds()
        {
            Vector3 temp = _positionPivot.position;
            temp.Set(
                Mathf.Clamp(_positionPivot.position.x, Bounds.min.x, Bounds.max.x),
                _positionPivot.position.y,
                Mathf.Clamp(_positionPivot.position.z, Bounds.min.z, Bounds.max.z));
        }

        /// <summary>
        /// Calls with isFirstExecution false and inputs without Fire1 are ignored; otherwise the
        /// firing window is restarted.
        /// </summary>
        private void OnPostInput(PlayerInputCommandInput input, bool isFirstExecution)
        {
            if (!isFirstExecution || !input.IsFire1)
            {
                return;
            }

            _firingTimeout = Time.time + _firingCooldown;
        }

        /// <summary>
        /// Stops any running smoothing tween before starting one from the current value, so two
        /// tweens never write the field at once.
        /// </summary>
        private void LerpSmoothingVelocity(float targetValue, float lerpDuration, AnimationCurve lerpCurve)
        {
            if (_lerpValueCoroutine != null)
            {
                StopCoroutine(_lerpValueCoroutine);
            }

            Action<float> action = delegate (float f) { _targetPositionSmoothingVelocityModifier = f; };
            _lerpValueCoroutine = StartCoroutine(LerpFromToByCurve(_targetPositionSmoothingVelocityModifier, targetValue, lerpDuration, lerpCurve, action));
        }

        /// <summary>
        /// Samples the curve at elapsed/duration each frame, then writes the exact end value. Time
        /// advances after the write, so with duration 0.2 and 0.05 s frames it writes at 0, 0.25,
        /// 0.5 and 0.75, then writes to. A zero or negative duration writes to at once. Scaled
        /// deltaTime means a slowed time scale stretches the tween.
        /// </summary>
        private IEnumerator LerpFromToByCurve(float from, float to, float duration, AnimationCurve curve, Action<float> action)
        {
            if (curve == null)
            {
                curve = AnimationCurve.Linear(0, 0, 1, 1);
            }

            float time = 0;

            while (time < duration)
            {
                action(Mathf.Lerp(from, to, curve.Evaluate(time / duration)));
                time += Time.deltaTime;
                yield return null;
            }

            action(to);
            _lerpValueCoroutine = null;
        }

        /// <summary>
        /// Vector3 version with the same timing; used for the round-start base-position tween.
        /// </summary>
        private IEnumerator LerpFromToByCurve(Vector3 from, Vector3 to, float duration, AnimationCurve curve, Action<Vector3> action)
        {
            if (curve == null)
            {
                curve = AnimationCurve.Linear(0, 0, 1, 1);
            }

            float time = 0;

            while (time < duration)
            {
                action(Vector3.Lerp(from, to, curve.Evaluate(time / duration)));
                time += Time.deltaTime;
                yield return null;
            }

            action(to);
            _lerpValueCoroutine = null;
        }

        /// <summary>
        /// A null unit selects the default data with whole-position lerping on.
        /// </summary>
        private void UpdateCameraData(BaseUnit unit)
        {
            if (unit == null)
            {
                _currentCameraData = DefaultCameraData;
                _lerpCameraMovement = true;
                return;
            }

            // Matches on the type of the follow field; callers pass that same field.
            _currentCameraData = _unitDatas.Find(x => x.UnitType == _followTargetBaseUnit.Type);

            // Whole-position lerping only for the local player's own unit, and not when its data
            // is the HumveeGunner entry; other units get rigid tracking.
            _lerpCameraMovement = _followTargetBaseUnit.IsMine && (_currentCameraData == null || _currentCameraData.UnitType != UnitType.HumveeGunner);

            if (_currentCameraData == null)
            {
                _currentCameraData = DefaultCameraData;
            }
        }

        /// <summary>
        /// Cinematic data replaces whatever unit data was chosen, with lerping on; no match falls
        /// back to the default.
        /// </summary>
        private void UpdateCameraData(CinematicLabel cinematicLabel)
        {
            _currentCameraData = _cinematicDatas.Find(x => x.CinematicLabel == cinematicLabel);

            _lerpCameraMovement = true;

            if (_currentCameraData == null)
            {
                _currentCameraData = DefaultCameraData;
            }
        }

        /// <summary>
        /// On a host that is not a client, this component removes itself; Destroy(this) removes
        /// only the component, not its GameObject.
        /// </summary>
        private void OnServerStarted()
        {
            if (WelrenexNetworkManager.IsClient)
            {
                return;
            }

            Destroy(this);
        }

        /// <summary>
        /// The camera is off while the armory is shown and on again when it hides.
        /// </summary>
        private void OnArmoryVisibilityChanged(bool isVisible)
        {
            SetCameraActive(!isVisible);
        }

        /// <summary>
        /// Runs from Awake, so DefaultCameraData depends on _unitDatas already being filled from
        /// serialized data.
        /// </summary>
        private void InitializeCamera()
        {
            _currentCameraData = DefaultCameraData;

            RegisterEventListeners();

            CameraInitialized.SafeInvoke(true);
        }

        /// <summary>
        /// When the unit that asked for the zoom dies, the override ends.
        /// </summary>
        private void OnOverridingUnitDied(Damageable damageable)
        {
            _overrideZoomDamageable = null;
            StopOverrideZoom();
        }

        /// <summary>
        /// Checks at each end of frame until the override ends or its time runs out; Time.time is
        /// scaled, so a slowed time scale lengthens the wait in real time. An override still on
        /// afterwards is forced off.
        /// </summary>
        private IEnumerator AnimatorOverrideManualTimeout()
        {
            while (_isAnimatorOverriding && _animatorOverrideStartTime + _maximumAnimatorOverrideDuration > Time.time)
            {
                yield return new WaitForEndOfFrame();
            }

            if (_isAnimatorOverriding)
            {
                Debug.LogError("Manually exiting camera animator override - this should not happen - camera animator state probably lacks OnExit behaviour");
                OnCinematicStateExit();
            }
        }

        /// <summary>
        /// Only a local player with a monster selection gets the monster spawn cinematic; the
        /// first-spawn flag is cleared before it starts.
        /// </summary>
        private void OnRoundStartedClient()
        {
            if (PlayerControllerClient.Me == null ||
                PlayerControllerClient.Me.UnitSelectionControllerClient == null)
                return;

            if (!PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
            {
                return;
            }

            PlayerControllerClient.Me.IsFirstSpawnInRound = false;
            InitiateMonsterSpawnCinematicSequence();
        }

        /// <summary>
        /// Snaps the rig onto the monster objective, keeping the current rotation and distance,
        /// then triggers RoundStartMonster; a missing objective logs a warning and does nothing.
        /// </summary>
        public void InitiateMonsterSpawnCinematicSequence()
        {
            if (GameObjectiveManager.MonsterObjective == null || GameObjectiveManager.MonsterObjective.ActiveTarget == null)
            {
                Debug.LogWarning("Unable to InitiateMonsterSpawnCinematicSequence because MonsterObjective and/or ActiveTarget is null");
                return;
            }

            HardSetCameraValues(GameObjectiveManager.MonsterObjective.ActiveTarget.position, _rotationPivot.eulerAngles, _distancePivot.localPosition.magnitude);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.RoundStartMonster);
        }

        /// <summary>
        /// Army counterpart, snapping to the army objective and triggering RoundStartArmy.
        /// </summary>
        public void InitiateArmySpawnCinematicSequence()
        {
            if (GameObjectiveManager.ArmyObjective == null || GameObjectiveManager.ArmyObjective.ActiveTarget == null)
            {
                Debug.LogWarning("Unable to InitiateArmySpawnCinematicSequence because ArmyObjective and/or ActiveTarget is null");
                return;
            }

            Vector3 position = GameObjectiveManager.ArmyObjective.ActiveTarget.position;

            HardSetCameraValues(position, _rotationPivot.eulerAngles, _distancePivot.localPosition.magnitude);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.RoundStartArmy);
        }

        /// <summary>
        /// Assumes PlayerControllerClient.Me is set when the local unit spawns.
        /// </summary>
        private void OnLocalUnitSpawned()
        {
            SetFollowTarget(PlayerControllerClient.Me.Unit);
        }

        /// <summary>
        /// Follows the last monster's position through a holder object, keeping the current
        /// cinematic label, then triggers ArmyWon.
        /// </summary>
        private void OnArmyWon()
        {
            SetFollowTarget(MonsterSpawnManager.GetLastDeadOrAliveMonsterPosition(), _currentCinematicLabel);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.ArmyWon);
        }

        private void OnMonstersWon()
        {
            SetFollowTarget(GameObjectiveManager.MonsterObjective.ActiveTarget, _currentCinematicLabel);
            SetCinematicState(AnimatorConsts.AnimatorParameterName.MonstersWon);
        }

        /// <summary>
        /// Any meta type other than Army plays the monsters-won sequence.
        /// </summary>
        public void ActivateWonAnimation(UnitMetaType unitMetaType)
        {
            switch(unitMetaType)
            {
                case UnitMetaType.Army:
                    OnArmyWon();
                    break;

                default:
                    OnMonstersWon();
                    break;
            }
        }

        /// <summary>
        /// Resyncs the last target position and zeroes speed so the next frame neither reads the
        /// jump as movement nor uses a stale speed for rotation or distance.
        /// </summary>
        private void HardSetCameraValues(Vector3 position, Vector3 rotation, float distance)
        {
            if (_followTarget)
            {
                _lastFollowTargetPosition = _followTarget.position;
            }

            _smoothedNormalizedVelocity = 0;
            HardSetCameraPosition(position);
            HardSetCameraRotation(rotation);
            HardSetCameraDistance(distance);
        }

        /// <summary>
        /// Writes the pivot, the override base and the lerp state together, so the next frame
        /// starts from here instead of sliding back.
        /// </summary>
        private void HardSetCameraPosition(Vector3 position)
        {
            _positionPivot.position = position;
            _overrideBasePosition = position;
            _targetCameraPosition = position;
        }

        private void HardSetCameraRotation(Vector3 rotation)
        {
            _rotationPivot.eulerAngles = rotation;
        }

        /// <summary>
        /// Only the magnitude is used; the pivot is placed on its local back axis.
        /// </summary>
        private void HardSetCameraDistance(float distance)
        {
            _distancePivot.localPosition = Vector3.back * distance;
        }

        /// <summary>
        /// Enables and Rebinds the Animator before a cinematic trigger reaches it, starts the
        /// timeout coroutine and allows time scale changes.
        /// </summary>
        private void StartAnimatorOverride()
        {
            _isAnimatorOverriding = true;
            _animatorOverrideStartTime = Time.time;
            _animatorOverrideTimeoutCoroutine = StartCoroutine(AnimatorOverrideManualTimeout());

            _animator.enabled = true;
            _animator.Rebind();

            TimeScaleManager.SetCanManipulateTimeScale(true, false);
        }

        /// <summary>
        /// The timeout is stopped first, the state cleared so UpdateCamera resumes rotation and
        /// distance, then the animator is forced empty and disabled and the time scale reset.
        /// </summary>
        private void StopAnimatorOverride()
        {
            if (_animatorOverrideTimeoutCoroutine != null)
            {
                StopCoroutine(_animatorOverrideTimeoutCoroutine);
                _animatorOverrideTimeoutCoroutine = null;
            }

            _cinematicState = null;
            ForceAnimatorToEmptyState();
            _isAnimatorOverriding = false;
            ManualTimeScale = 1f;
            TimeScaleManager.SetCanManipulateTimeScale(false, true);
        }

        /// <summary>
        /// Sets the ForceEmpty trigger, then disables the animator; SetCinematicState resets that
        /// trigger before setting its own.
        /// </summary>
        private void ForceAnimatorToEmptyState()
        {
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ForceEmpty]);
            _animator.enabled = false;
        }

        /// <summary>
        /// Only toggles the Camera component; Update keeps moving the rig.
        /// </summary>
        public void SetCameraActive(bool isActive)
        {
            _camera.enabled = isActive;
        }

        /// <summary>
        /// Tests that the projected pixel coordinates lie strictly inside the screen rectangle; a
        /// point exactly on an edge counts as outside.
        /// </summary>
        public bool IsPositionInCameraView(Vector3 position)
        {
            Vector3 screenPoint = GameCamera.WorldToScreenPoint(position);
            return screenPoint.x > 0 && screenPoint.x < Screen.width && screenPoint.y > 0 && screenPoint.y < Screen.height;
        }

        /// <summary>
        /// A null unit logs an error and keeps the previous target. The camera follows the unit's
        /// CameraFollowTarget transform, not its root.
        /// </summary>
        public void SetFollowTarget(BaseUnit unit)
        {
            if (unit == null)
            {
                Debug.LogError("Camera manager's Set Follow Target was called with a null unit");
                return;
            }

            _followTargetBaseUnit = unit;
            _followTarget = _followTargetBaseUnit.CameraController.CameraFollowTarget;
            UpdateCameraData(_followTargetBaseUnit);

            LerpSmoothingVelocity(ON_SET_FOLLOW_SMOOTH_LERPING_AMOUNT, ON_SET_FOLLOW_SMOOTH_LERPING_DURATION, _transitionEasingCurve);

            // During a round-start cinematic, _overrideBasePosition is tweened from the current
            // pivot position to the new target with the matching spawn curve and duration.
            if(_cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy
                || _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartMonster)
            {
                var transitionDuration = _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy ? _armySpawnPositionTweenDuration : _monsterSpawnPositionTweenDuration;
                var curve = _cinematicState == AnimatorConsts.AnimatorParameterName.RoundStartArmy ? _armySpawnCameraPositionAnimationCurve : _monsterSpawnCameraPositionAnimationCurve;
                Action<Vector3> action = delegate (Vector3 v) { _overrideBasePosition = v; };
                StartCoroutine(LerpFromToByCurve(_positionPivot.position, _followTarget.position, transitionDuration, curve, action));
            }
        }

        /// <summary>
        /// Clearing the unit first selects the default data; the cinematic label lookup that
        /// follows then overrides it.
        /// </summary>
        public void SetFollowTarget(Transform followTransform, CinematicLabel cinematicLabel)
        {
            _followTarget = followTransform;
            _followTargetBaseUnit = null;
            UpdateCameraData(_followTargetBaseUnit);
            
            SetCinematicLabel(cinematicLabel);

            _lerpCameraMovement = true;
        }

        /// <summary>
        /// Wraps the position in a new holder object so the transform-based update code can follow
        /// it.
        /// </summary>
        public void SetFollowTarget(Vector3 followPosition, CinematicLabel cinematicLabel)
        {
            _dummyGameobject = new GameObject();
            _dummyGameobject.transform.position = followPosition;
            _followTarget = _dummyGameobject.transform;
            _followTargetBaseUnit = null;
            UpdateCameraData(_followTargetBaseUnit);
            
            SetCinematicLabel(cinematicLabel);

            _lerpCameraMovement = true;
        }

        /// <summary>
        /// Stores the label and swaps in its cinematic camera data.
        /// </summary>
        public void SetCinematicLabel(CinematicLabel cinematicLabel)
        {
            _currentCinematicLabel = cinematicLabel;
            UpdateCameraData(_currentCinematicLabel);
        }

        /// <summary>
        /// Ignored in the UnitPreview client state. The animator state is expected to end the
        /// override through OnCinematicStateExit; if it does not, AnimatorOverrideManualTimeout
        /// does.
        /// </summary>
        public void SetCinematicState(AnimatorConsts.AnimatorParameterName parameterName)
        {
            if (GameManager.ClientState == ClientStateType.UnitPreview) return;

            _cinematicState = parameterName;

            StartAnimatorOverride();
            _animator.TryResetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ForceEmpty]);
            _animator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[parameterName]);
        }

        /// <summary>
        /// Ends the animator override and gives rotation and distance back to UpdateCamera.
        /// </summary>
        public void OnCinematicStateExit()
        {
            StopAnimatorOverride();
        }

        /// <summary>
        /// If a cinematic is running, resolves when it ends; otherwise waits for one to start and
        /// then end. If no cinematic ever starts, the promise stays pending.
        /// </summary>
        public IPromise WaitForCinematicStateToComplete()
        {
            var promise = new Promise();

            if(_isAnimatorOverriding)
            {
                InternalWaitForCinematicStateToComplete().Done(() =>
                {
                    promise.Resolve();
                });

                return promise;
            }

            Promise.Sequence(
                InternalWaitForCinematicStateToBegin, 
                InternalWaitForCinematicStateToComplete).Done(() =>
                    {
                        promise.Resolve();
                    });

            return promise;
        }

        /// <summary>
        /// Each promise is settled by a coroutine on this component that checks
        /// _isAnimatorOverriding every frame.
        /// </summary>
        private IPromise InternalWaitForCinematicStateToBegin()
        {
            return new Promise((resolve, reject) =>
            {
                StartCoroutine(InternalCheckIfCinematicStateHasBegun(resolve));
            });
        }

        private IPromise InternalWaitForCinematicStateToComplete()
        {
            return new Promise((resolve, reject) =>
            {
                StartCoroutine(InternalCheckIfCinematicStateHasCompleted(resolve));
            });
        }

        private IEnumerator InternalCheckIfCinematicStateHasBegun(Action resolve)
        {
            while(!_isAnimatorOverriding)
            {
                yield return null;
            }

            resolve();
        }

        private IEnumerator InternalCheckIfCinematicStateHasCompleted(Action resolve)
        {
            while(_isAnimatorOverriding)
            {
                yield return null;
            }

            resolve();
        }

        /// <summary>
        /// Hooks the unit's PostInput so its fire inputs feed the firing offset; null units and
        /// bots are refused.
        /// </summary>
        public void SetPlayerOwnedUnit(BaseUnit baseUnit)
        {
            if (baseUnit == null)
            {
                Debug.LogError("Attempted to set CameraManager player owned unit reference with a null object reference");
                return;
            }

            if (baseUnit.PlayerController.ServerController.IsBot)
            {
                Debug.LogWarning("Bot player attempted to register with CameraManager as player owned unit");
                return;
            }

            baseUnit.PostInput += OnPostInput;
        }

        /// <summary>
        /// A nonzero targetZoom replaces the computed distance; given a Damageable, the override
        /// also ends when it dies.
        /// </summary>
        public void StartOverrideZoom(float targetZoom, Damageable unitDamageable = null)
        {
            _overrideZoomValue = targetZoom;

            if (unitDamageable == null)
                return;

            _overrideZoomDamageable = unitDamageable;
            _overrideZoomDamageable.Died += OnOverridingUnitDied;
        }

        /// <summary>
        /// The computed distance takes over on the next frame.
        /// </summary>
        public void StopOverrideZoom()
        {
            _overrideZoomValue = 0;
        }

        /// <summary>
        /// Starts periodic logging; the flag it sets also enables the per-frame position and
        /// distance logs.
        /// </summary>
        public void LogCameraStats(float interval = 0.6f)
        {
            _logCameraStatsCoroutine = StartCoroutine(LogStatsInterval(interval));
        }

        /// <summary>
        /// Clearing the flag also ends the per-frame logs.
        /// </summary>
        public void StopLogCameraStats()
        {
            StopCoroutine(_logCameraStatsCoroutine);
            _logCameraStatsCoroutine = null;
            _shouldLogCamera = false;
        }

        /// <summary>
        /// The loop ends once StopLogCameraStats clears the flag.
        /// </summary>
        private IEnumerator LogStatsInterval(float interval)
        {
            _shouldLogCamera = true;

            while (_shouldLogCamera)
            {
                LogStats();
                yield return new WaitForSeconds(interval);
            }
        }

        /// <summary>
        /// Prints every input of the position calculation in one error-level log entry.
        /// </summary>
        private void LogPositionStats(
            Vector3 basePosition, 
            Vector3 followTargetBaseUnitForward, 
            float followTargetLocalPosMag,
            Vector3 followTargetPos,
            float artilleryToCursorMod,
            Vector3 targetPosOffset,
            Vector3 targetMovementOffset,
            Vector3 targetFiringOffset,
            float currMovementToFireOffsetRatio,
            List<BaseUnit> currMonstersInRange,
            Vector3 currMonstersInRangeAveragePos,
            Vector3 averageMonsterPositionOffset)
        {
            Debug.LogErrorFormat(
                "Vector3 basePosition {0}, " +
                "Vector3 followTargetBaseUnitForward {1}, " +
                "float followTargetLocalPosMag {2}, " +
                "Vector3 followTargetPos {3}, " +
                "float artilleryToCursorMod {4}, " +
                "Vector3 targetPosOffset {5}, " +
                "Vector3 targetMovementOffset {6}, " +
                "Vector3 targetFiringOffset {7}, " +
                "float currMovementToFireOffsetRatio {8}, " +
                "List<BaseUnit> currMonstersInRange {9}, " +
                "Vector3 currMonstersInRangeAveragePos {10}, " +
                "Vector3 averageMonsterPositionOffset {11}",
                basePosition,
                followTargetBaseUnitForward,
                followTargetLocalPosMag,
                followTargetPos,
                artilleryToCursorMod,
                targetPosOffset,
                targetMovementOffset,
                targetFiringOffset,
                currMovementToFireOffsetRatio,
                currMonstersInRange,
                currMonstersInRangeAveragePos,
                averageMonsterPositionOffset);
        }

        /// <summary>
        /// Snapshot of the rig; with no unit the type shows RpgSoldier and with no target the
        /// position shows zero. The distance text is the last one built, so it is stale while a
        /// cinematic skips UpdateCameraDistance.
        /// </summary>
        private void LogStats()
        {
            Debug.Log("CAMERA LOG START --------------------");

            string logString = "Camera stats:" + Environment.NewLine +
                "Position: {0}" + Environment.NewLine +
                "Rotation: {1}" + Environment.NewLine +
                "Distance: {2}" + Environment.NewLine +
                "Shake rotation: {3}" + Environment.NewLine +
                "Follow unit type: {4}" + Environment.NewLine +
                "Follow target position: {5}" + Environment.NewLine +
                "Monsters in range: {6}" + Environment.NewLine +
                "Smoothed Normalized Velocity: {7}" + Environment.NewLine +
                "Bounds: {8}";

            Debug.LogFormat(logString,
                _positionPivot.position,
                _rotationPivot.rotation,
                _distancePivot.localPosition,
                _shakePivot.localRotation,
                _followTargetBaseUnit == null ? UnitType.RpgSoldier : _followTargetBaseUnit.Type,
                _followTarget == null ? Vector3.zero : _followTarget.position,
                MonstersInRange(),
                _smoothedNormalizedVelocity,
                Bounds);


            Debug.Log(_cameraDistanceLogString);
            Debug.Log("-------------------- CAMERA LOG END");
        }
    }
}
