/*
 * Builds and keeps up a per-unit influence map for server-side units, then rebuilds a set of
 * weighted masks for it on a timer. Start waits until the unit has a player controller and has
 * registered all its abilities, then calls Init. Init drops clients and non-bot AI players, reads
 * the bot reaction time, derives a collision layer mask and calls InitMaps. InitMaps asks the
 * shared manager for a map, registers this unit as an influencer and subscribes to the map's
 * post-scan event and the manager's full-reset event. FixedUpdate fills _influenceMasks through
 * UpdateMasks, and OnPostInfluenceMapScan hands that array to the map at most once per frame.
 */
using System;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Assets.Scripts.AI.Behaviors;
using Beebyte.Obfuscator;
using Pathfinding;
using UnityEngine;
using Utils;

/// <summary>
/// Summary: Directive for an influence map.
/// </summary>
[NoNeedToSkip]
public class InfluenceMapDirectives : MonoBehaviour
{
    /// <summary>
    /// If left empty, Start falls back to GetComponent; every later step dereferences it, so a
    /// GameObject without a BaseUnit fails in Start.
    /// </summary>
    [Tooltip("Base Unit. Defaults to the same GameObject if not set")]
    [SerializeField]
    private BaseUnit _unit;

    /// <summary>
    /// Set only by InitMaps, so it stays null on clients, for AI players whose controller is not a
    /// bot, and when _createInfluenceMap is false.
    /// </summary>
    public AstarInfluenceMap InfluenceMap { get; private set; }

    /// <summary>
    /// Order matters: slot i of _influenceMasks belongs to directive i, and the lookup methods scan
    /// backwards, so the last directive of a MaskType wins.
    /// </summary>
    [SerializeField]
    [Tooltip("Masks needed for the graph")]
    private InfluenceMaskDirective[] _influenceMaskDirectives;

    /// <summary>
    /// Fixed-time stamp; FixedUpdate does nothing until Time.fixedTime reaches it.
    /// </summary>
    private float _nextUpdateTime;

    [Tooltip("Debug Final Map")]
    [SerializeField]
    private bool _debugAll;
    /// <summary>
    /// Frame of the last mask application, so a second scan event in the same frame does not apply
    /// the masks again.
    /// </summary>
    private int _lastFrameScan;

    /// <summary>
    /// Added only for AI players in InitMaps; a full reset destroys it and adds a new one.
    /// </summary>
    public Seeker PathSeeker { get; private set; }

    /// <summary>
    /// First BaseWeapon found in the children during Init; when null, the range and line-of-fire
    /// directives log a warning and leave their slot as it was.
    /// </summary>
    private BaseWeapon _baseWeapon;

    [Tooltip("Should be turned off when no influence map is needed")]
    [SerializeField]
    private bool _createInfluenceMap = true;
    /// <summary>
    /// When true, Init requires the controller to be a bot and reads bot parameters, and InitMaps
    /// adds the Seeker and FunnelModifier.
    /// </summary>
    [SerializeField]
    [Tooltip("Should be false on non-player AIs (like minions)")]
    private bool _isAiPlayer = true;

    [SerializeField]
    [Range(.5f, 4f)]
    [Tooltip("Graph's node size")]
    private float _nodeSize = 1f;
    /// <summary>
    /// Passed to the manager both for this unit's own map and for the separate graphs fetched by
    /// the unwalkable and line-of-fire masks.
    /// </summary>
    [Tooltip("How many erosion iteration to apply on the graph")]
    [Range(0, 3)]
    [SerializeField]
    private int _erodeIterations = 2;

    /// <summary>
    /// Slot of _influenceMasks drawn by OnDrawGizmos when _debugAll is off; any index outside the
    /// array draws nothing.
    /// </summary>
    [Tooltip("Debug Mask with Directive Index")]
    [SerializeField]
    private int _debugIndex = -1;

    /// <summary>
    /// This object's collision bitmask with the bits of two constants cleared in Init; used for
    /// this unit's map and for the unwalkable graph.
    /// </summary>
    public int LayerMask { get; private set; }

    public float NodeSize
    {
        get { return _nodeSize; }
    }

    public InfluenceMaskDirective[] Directives
    {
        get { return _influenceMaskDirectives; }
    }

    public int ErodeIterations
    {
        get { return _erodeIterations; }
    }

    private void Start()
    {
        // Kept disabled until Init completes, so FixedUpdate never runs before InfluenceMap and
        // _influenceMasks exist.
        enabled = false;

        if (_unit == null)
        {
            _unit = GetComponent<BaseUnit>();
        }

        // Both branches end in a subscription to AllAbilitiesRegistered, whose handler is the only
        // caller of Init shown here.
        if (_unit.PlayerController == null)
        {
            _unit.PlayerControllerAssigned += OnPlayerControllerAssigned;
        }
        else
        {
            _unit.Abilities.AllAbilitiesRegistered += UnitOnAllAbilitiesRegistered;
        }
        
    }

    private void UnitOnAllAbilitiesRegistered()
    {
        Init();
    }

    private void OnPlayerControllerAssigned(BasePlayerController obj)
    {
        // Unsubscribes first so this handler runs only once even if a controller is assigned
        // again.
        _unit.PlayerControllerAssigned -= OnPlayerControllerAssigned;

        _unit.Abilities.AllAbilitiesRegistered += UnitOnAllAbilitiesRegistered;
    }

    public void Init()
    {
        // Returns with the component still disabled on clients, and for AI-player setups whose
        // controller is not a bot.
        if ((_isAiPlayer && !_unit.PlayerController.ServerController.IsBot) || !WelrenexNetworkManager.IsServer)
        {
            return;
        }

        // Runs before the _createInfluenceMap check, so a bot gets its reaction-based interval
        // even when no map will be built.
        if (_isAiPlayer)
        {
            SetAITypeParameters();
        }

        if (!_createInfluenceMap)
        {
            return;
        }

        _baseWeapon = GetComponentInChildren<BaseWeapon>();

        // Fixed for the unit's lifetime, so its noise mask stays the same across updates but
        // differs between units; the int overload excludes 1024, giving 0 to 1023.
        _seed = UnityEngine.Random.Range(0, 1024);

        // Starts from the object's own collision mask; the next two lines clear the bits set in
        // each constant.
        LayerMask = CollisionUtil.GetCollisionBitmask(gameObject);
        LayerMask &= ~1207960320;

        LayerMask &= ~16384;

        InitMaps();

        // Enabled only after the map and mask array exist.
        enabled = true;
    }

    private void SetAITypeParameters()
    {
        // Looked up by unit type and arena; on null an error is logged and _updateInterval keeps
        // its 0.1 default.
        var botParams = AiTools.GetBotParameters(_unit.Type, _unit.PlayerController.ServerController.PlayerArena);
        if (botParams == null)
        {
            Debug.LogError(string.Format("No bot parameters for bot {0}, probably because arena is {1}", _unit.PlayerController.ServerController.PlayerName, _unit.PlayerController.ServerController.PlayerArena));
            return;
        }

        // Reaction becomes the number of seconds FixedUpdate waits between mask rebuilds.
        _updateInterval = botParams.Reaction;
    }

    private void InitMaps()
    {
        if (_isAiPlayer)
        {
            // A reset destroys both components before calling InitMaps again, so a fresh pair is
            // added each time.
            PathSeeker = gameObject.AddComponent<Seeker>();

            gameObject.AddComponent(typeof (FunnelModifier));
        }
        // Subscribed on every InitMaps call; OnFullReset first runs OnDestroy, which unsubscribes,
        // so only one subscription remains.
        MonoSingleton<InfluenceMapManager>.instance.FullReset += OnFullReset;
        // Local copy, so the monster-only bit removal below does not change the LayerMask property
        // used by the unwalkable mask.
        var layerMask = LayerMask;

        if (_unit.Type.IsMonsterUnitType() && _isAiPlayer)
        {
            layerMask &= ~643507968;
        }

        // The name holds node size and object name, so node size 1 on an object named Bot gives
        // InfMap-1-Bot.
        InfluenceMap = MonoSingleton<InfluenceMapManager>.instance.GetNewInfluenceMap(NodeSize, ErodeIterations, layerMask, "InfMap-" + NodeSize + "-" + name);

        // Weight 500; OnDrawGizmos divides total tile influence by 500 when drawing the full map.
        InfluenceMap.RegisterInfluencer(transform, 500f);

        InfluenceMap.PostInfluenceMapScan += OnPostInfluenceMapScan;

        // A new array on each InitMaps, so after a reset no masks are applied until the next
        // UpdateMasks fills the slots.
        _influenceMasks = new InfluenceMapApplication[_influenceMaskDirectives.Length];
    }

    private void FixedUpdate()
    {
        // A client turns this component off for good on its first step.
        if (!WelrenexNetworkManager.IsServer)
        {
            enabled = false;
            return;
        }

        // With an interval of 0.25 and an update at 10.0, the next runs at the first fixed step at
        // or after 10.25.
        if (_nextUpdateTime > Time.fixedTime)
        {
            return;
        }

        UpdateMasks();

        _nextUpdateTime = Time.fixedTime + _updateInterval;
    }

    /// <summary>
    /// Order: remove the pathfinding components, cancel pending Invoke calls, tear down the old map
    /// through OnDestroy, then build a new one.
    /// </summary>
    private void OnFullReset()
    {
        if (PathSeeker != null)
        {
            Destroy(PathSeeker);
        }

        var funnelModifier = GetComponent<FunnelModifier>();

        if (funnelModifier != null)
        {
            Destroy(funnelModifier);
        }
        CancelInvoke();
        OnDestroy();
        InitMaps();
    }

    /// <summary>
    /// Also called by OnFullReset; the checks below skip teardown when no map was built or its
    /// GameObject is already gone.
    /// </summary>
    private void OnDestroy()
    {
        if (!_createInfluenceMap)
        {
            return;
        }

        if (!InfluenceMap || !InfluenceMap.gameObject)
        {
            return;
        }

        InfluenceMap.PostInfluenceMapScan -= OnPostInfluenceMapScan;

        // The map's GameObject is destroyed here, so each map belongs to a single component.
        Destroy(InfluenceMap.gameObject);

        // The manager may already be gone during shutdown, so the reset subscription is removed
        // only if it still exists.
        if (MonoSingleton<InfluenceMapManager>.instance != null)
        {
            MonoSingleton<InfluenceMapManager>.instance.FullReset -= OnFullReset;
        }
    }

    /// <summary>
    /// Null slots, from directives that are off, are skipped by the map as far as this code relies
    /// on.
    /// </summary>
    private void OnPostInfluenceMapScan()
    {
        if (Time.frameCount == _lastFrameScan)
        {
            return;
        }

        InfluenceMap.ApplyMasks(_influenceMasks);

        _lastFrameScan = Time.frameCount;
    }

    /// <summary>
    /// Toggles only the last directive of the given type; with no match nothing changes. The effect
    /// shows at the next UpdateMasks.
    /// </summary>
    public void SwitchActivation(MaskType maskType, bool turnOn)
    {
        for (var i = _influenceMaskDirectives.Length - 1; i >= 0; i--)
        {
            if (_influenceMaskDirectives[i].MaskType != maskType)
            {
                continue;
            }
            _influenceMaskDirectives[i].SwitchActivation(turnOn);
            return;
        }
    }

    /// <summary>
    /// Reads the last directive of the type, and returns 0 when none matches.
    /// </summary>
    public float GetMultiplier(MaskType maskType)
    {
        for (var i = _influenceMaskDirectives.Length - 1; i >= 0; i--)
        {
            if (_influenceMaskDirectives[i].MaskType != maskType)
            {
                continue;
            }
            return _influenceMaskDirectives[i].Multiplier;
        }

        return 0f;
    }

    /// <summary>
    /// Parallel to _influenceMaskDirectives; a null entry means that directive contributes no mask.
    /// </summary>
    private InfluenceMapApplication[] _influenceMasks;

    private int _seed;

    /// <summary>
    /// Seconds between mask rebuilds; overwritten by the bot reaction time in SetAITypeParameters.
    /// </summary>
    private float _updateInterval = 0.1f;

    private void UpdateMasks()
    {
        // Directives that are off get a null slot; the others are rebuilt, except that a Try
        // method returning early keeps the slot's previous mask.
        for (var i = 0; i != _influenceMaskDirectives.Length; ++i)
        {
            if (!_influenceMaskDirectives[i].IsOn)
            {
                _influenceMasks[i] = null;
                continue;
            }
            switch (_influenceMaskDirectives[i].MaskType)
            {
                case MaskType.Range:
                    TryGetRangeInflunceMap(i);
                    break;
                case MaskType.RangeReversed:
                    TryGetReversedRangeInflunceMap(i);
                    break;
                case MaskType.AerialRange:
                    TryGetAerialRangeInflunceMap(i);
                    break;
                case MaskType.AerialRangeReversed:
                    TryGetAerialRangeReversedInflunceMap(i);
                    break;
                case MaskType.LineOfFire:
                    TryGetLineOfFireInflunceMap(i);
                    break;
                case MaskType.Noise:
                    TryGetNoiseInflunceMap(i);
                    break;
                case MaskType.ArmyUnitsPosition:
                    TryGetArmyUnitsPositionInflunceMap(i);
                    break;
                case MaskType.HealthBuildingsPosition:
                    TryGetHealthBuilingsPositionInflunceMap(i);
                    break;
                case MaskType.BuildingsWithDestructionValueRange:
                    TryGetBuildingWithDestructionValueRangeInflunceMap(i);
                    break;
                case MaskType.DefensePointPosition:
                    TryGetDefencePointPostionInflunceMap(i);
                    break;
                case MaskType.CapturePointPosition:
                    TryGetCapturePointPostionInflunceMap(i);
                    break;
                case MaskType.Unwalkable:
                    TryGetUnwalkableInflunceMap(i);
                    break;
                case MaskType.ArmyGroundUnitsRange:
                    TryGetArmyGroundUnitsRangeInflunceMap(i);
                    break;
                case MaskType.MonsterPositions:
                    TryGetMonsterPostionsInflunceMap(i);
                    break;
                case MaskType.MonsterPositionsOffsetByHp:
                    TryGetMonsterPostionsOffsetByHpInflunceMap(i);
                    break;
                case MaskType.HumveePositions:
                    TryGetHumbeePositionsInflunceMap(i);
                    break;
                case MaskType.RangeOffsetByHpAndX:
                    TryGetRangeOffseByHpAndXInflunceMap(i);
                    break;
                case MaskType.AerialRangeOffsetByHpAndX:
                    TryGetAerialRangeOffsetByHpAndXInflunceMap(i);
                    break;
                case MaskType.DistanceOnXAxis:
                    TryGetDistanceOnXAxisInflunceMap(i);
                    break;
                default:
                    // An unknown type throws before _nextUpdateTime is advanced, so the exception
                    // repeats on every fixed step and later slots are not rebuilt.
                    throw new ArgumentException(string.Format("Mask type {0} unknown", _influenceMaskDirectives[i].MaskType));
            }
        }
    }

    private void TryGetDistanceOnXAxisInflunceMap(int directiveIndex)
    {
        // Skipped during the city-destruction objective, the reverse of the destruction-value
        // mask, which is built only during it.
        if (GameObjectiveManager.MonsterObjective is DestroyCityGameObjective)
        {
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetDistanceOnXAxisMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType,
            _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    /// <summary>
    /// Passes the weapon's bot ability range to the mask; a unit without a weapon gets no mask for
    /// this slot.
    /// </summary>
    private void TryGetAerialRangeOffsetByHpAndXInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetAerialRangeOffsetByHpAndXMask(InfluenceMap.Graph,
                1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
                _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetRangeOffseByHpAndXInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetRangeOffsetByHpAndXMask(InfluenceMap.Graph,
                1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
                _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetHumbeePositionsInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetHumveePositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetMonsterPostionsOffsetByHpInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetMonsterPositionOffsetByHpMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetMonsterPostionsInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetMonsterPositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetArmyGroundUnitsRangeInflunceMap(int directiveIndex)
    {
        // Uses a fixed value of 2 as the third argument instead of a weapon-derived range.
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetGroundArmyUnitsRangeMask(InfluenceMap.Graph, 1f, 2f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetUnwalkableInflunceMap(int directiveIndex)
    {
        // Builds on a separate four-neighbour graph fetched with this unit's LayerMask, which
        // lacks the monster-specific removal applied to the map's own graph.
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetUnwalkableMask(MonoSingleton<InfluenceMapManager>.instance.GetGraph(NodeSize, ErodeIterations, LayerMask, NumNeighbours.Four, false), 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetCapturePointPostionInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetCapturePointPositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetDefencePointPostionInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetDefensePointPositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetBuildingWithDestructionValueRangeInflunceMap(int directiveIndex)
    {
        // Built only while the monster objective is the city-destruction objective; at other times
        // the slot keeps whatever it held.
        if (!(GameObjectiveManager.MonsterObjective is DestroyCityGameObjective))
        {
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetBuildingWithDestructionValueRangeMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetHealthBuilingsPositionInflunceMap(int directiveIndex)
    {
        // The weight grows with missing health: multiplier 2 at LifeRatio 0.25 gives 2 × 0.75 =
        // 1.5, and full health gives 0.
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetHealthBuildingsPositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier * ( 1 - _unit.Damageable.LifeRatio));
    }

    private void TryGetArmyUnitsPositionInflunceMap(int directiveIndex)
    {
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetArmyUnitsPositionMask(InfluenceMap.Graph, 1f),
            _influenceMaskDirectives[directiveIndex].ApplicationType,
            _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetNoiseInflunceMap(int directiveIndex)
    {
        // Uses the per-unit _seed from Init so the noise pattern is stable between updates.
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetNoiseMask(InfluenceMap.Graph, 1f, _seed),
            _influenceMaskDirectives[directiveIndex].ApplicationType,
            _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetLineOfFireInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        // Uses another four-neighbour graph fetched with a constant layer mask; range is turned
        // into a node count, so range 7 at node size 2 gives CeilToInt(3.5) = 4.
        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetLineOfFireMask(MonoSingleton<InfluenceMapManager>.instance.GetGraph(NodeSize, ErodeIterations, 570949632, NumNeighbours.Four, false),
                1f,
                Mathf.CeilToInt(BotUtil.GetBotAbilityRange(_baseWeapon)/NodeSize)),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetAerialRangeReversedInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetAerialRangeReversedMask(InfluenceMap.Graph, 1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetAerialRangeInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetAerialRangeMask(InfluenceMap.Graph, 1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetReversedRangeInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetRangeReversedMask(InfluenceMap.Graph, 1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }

    private void TryGetRangeInflunceMap(int directiveIndex)
    {
        if (_baseWeapon == null)
        {
            Debug.LogWarning("Couldn't find any weapon on unit", this);
            return;
        }

        _influenceMasks[directiveIndex] = new InfluenceMapApplication(
            InfluenceMaskManager.instance.GetRangeMask(InfluenceMap.Graph, 1f, BotUtil.GetBotAbilityRange(_baseWeapon)),
            _influenceMaskDirectives[directiveIndex].ApplicationType, _influenceMaskDirectives[directiveIndex].Multiplier);
    }
    /// <summary>
    /// Editor drawing: one cyan wire column per tile with positive value, plus a yellow cube on the
    /// map's strongest node.
    /// </summary>
    public void OnDrawGizmos()
    {
        // Draws nothing before InitMaps has run, or when one mask is selected by an index outside
        // the array.
        if (_influenceMasks == null || (!_debugAll && (_debugIndex < 0 || _debugIndex >= _influenceMasks.Length)))
        {
            return;
        }
        int max;
        AstarInfluenceMap influenceMap = null;
        AstarInfluenceMask mask = null;
        if (!_debugAll)
        {
            if (_influenceMasks[_debugIndex] == null)
            {
                return;
            }
            mask = _influenceMasks[_debugIndex].Mask;
            if (mask == null)
            {
                return;
            }
            // Tile count is the mask's width times depth; tiles are indexed in the same order as
            // the map graph's nodes below.
            max = mask.Depth*mask.Width;
        }
        else
        {
            influenceMap = InfluenceMap;
            max = influenceMap.Graph.Depth*influenceMap.Graph.Width;
        }
        // Each cube's footprint matches the graph's node size; only its height changes per tile.
        var size = Vector3.one * InfluenceMap.Graph.nodeSize;
        for (var i = 0; i != max; ++i)
        {
            // A single mask is read directly, while debug-all reads the combined influence of the
            // whole map.
            var tileValue = !_debugAll ? mask[i] : influenceMap.GetTileInfluence(i);
            if (tileValue <= 0)
            {
                continue;
            }

            var node = InfluenceMap.Graph.nodes[i];
            var point = (Vector3) node.position;
            // In debug-all a tile of 250 gives 250/500 × 10 = 5, a box 20 high lifted by 10 so it
            // stands on the node; a single-mask tile of 0.3 gives 3 and a box 12 high.
            var height = tileValue/(_debugAll ? 500f : 1);
            height *= 10;
            size.y = 4 * height;
            point.y += size.y / 2;
            Gizmos.color = new Color(0, 1, 1, ((height) / 2f) + 50);
            Gizmos.DrawWireCube(point, size);
        }
        // The strongest node comes from the full map even when only one mask is being drawn.
        var maxNode = InfluenceMap.GetNodeWithHighestInfluence();
        if (maxNode == null)
        {
            return;
        }
        {
            var point = (Vector3)maxNode.position;
            size.y = 6;
            point.y += size.y / 2;
            Gizmos.color = new Color(1, 1, 0, 1);
            Gizmos.DrawWireCube(point, size);
        }
    }
}
