/*
 * Runs server-side bot management and pathfinding upkeep for a networked match. It tops up bots to
 * a target player count, lets a bot take over a disconnecting human monster player, and swaps bots
 * whose arena level drifts too far from the human average. It also periodically rescans the
 * influence map while the game is running. Bounds of destroyed buildings are queued and later
 * folded into one A* graph update plus an influence map refresh. Event subscriptions are made in
 * OnStartServer and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using Pathfinding;
using UnityEngine;
using UnityEngine.Networking;
using Utils;

public class GameDirector : NetworkBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static GameDirector Instance { get; private set; }

    [Range(0, 100)]
    [SerializeField]
    private int _botAmount;

    [SerializeField]
    private SupportedBotType _botType = SupportedBotType.Soldier;

    [SerializeField]
    private bool _randomizeBots = false;

    [SerializeField]
    private PlayerProxy _botPlayerPrefab = null;

    /// <summary>
    /// Minimum fixed-time interval between influence map scans; at 0.1 a scan runs at most once
    /// every 0.1 seconds.
    /// </summary>
    [Range(0.01f, 1f)]
    [SerializeField]
    private float _influenceMapRescanTime = 0.1f;

    [SerializeField]
    private BotAIType _defaultBotAIType;
    public BotAIType DefaultBotAIType { get { return _defaultBotAIType; } }

    /// <summary>
    /// Indexed by arena level minus one in GetBotForArena.
    /// </summary>
    [SerializeField]
    private BotAIType[] _rankedBotTypes;

    /// <summary>
    /// BotControllers added onto the GameObjects of disconnected humans; InternalCleanupBots
    /// removes them all.
    /// </summary>
    private readonly List<BotController> _humanTakeovers = new List<BotController>();
    /// <summary>
    /// Every BotController registered by StartBot, including those on prefab instances created for
    /// takeovers.
    /// </summary>
    private readonly List<BotController> _spawnedBots = new List<BotController>();

    /// <summary>
    /// Fixed time at which FixedUpdate may scan the influence map next.
    /// </summary>
    private float _nextScanTime;

    /// <summary>
    /// World bounds around destroyed buildings, waiting for the next Update to push them into the
    /// pathfinding graphs.
    /// </summary>
    private readonly List<Bounds> _boundsToUpdateList = new List<Bounds>();

    /// <summary>
    /// Caps the remove-and-respawn passes in UpdateBotRanks; GetBotArena also uses it as a ceiling
    /// on a lower random bound.
    /// </summary>
    private const int BOT_ADJUST_TRIES = 10;

    private void Awake()
    {
        Instance = this;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        NetworkedSegmentManager.PostSegmentSpawnServer += GameFlowManagerOnPostSegmentSpawnServer;
        WelrenexNetworkManager.Instance.EndPlayerDisconnection += OnEndPlayerControllerDisconnection;
        WelrenexNetworkManager.Instance.StartPlayerDisconnection += OnStartPlayerDisconnection;
        Building.BuildingDestroyedOnServerGlobally += OnBuildingDestroyedOnServerGlobally;
    }

    /// <summary>
    /// Only a human who is a monster gets a bot takeover: either picking a monster during unit
    /// selection, or holding a living monster unit while the game is running.
    /// </summary>
    private void OnStartPlayerDisconnection(PlayerControllerServer playerControllerServer)
    {
        if (playerControllerServer == null || playerControllerServer.IsBot)
        {
            return;
        }

        bool controlsReady = CobraStateMachine.Instance.GameState == GameStateType.UnitSelection && playerControllerServer.UnitSelectionControllerServer != null && playerControllerServer.UnitSelectionControllerServer.IsSelectingMonster;
        bool controlsInGame = playerControllerServer.Unit != null && playerControllerServer.Unit.Type.IsMonsterUnitType()  && playerControllerServer.Unit.Damageable.IsAlive && CobraStateMachine.Instance.GameState == GameStateType.Running;

        if (!controlsReady && !controlsInGame)
        {
            return;
        }

        TakeoverHumanPlayer(playerControllerServer);
    }

    private void FixedUpdate()
    {
        // Clients turn this component off permanently, so the scan below only runs on the server.
        if (!WelrenexNetworkManager.IsServer)
        {
            enabled = false;
            return;
        }
        if (Time.fixedTime < _nextScanTime)
        {
            return;
        }
        ScanInfluenceMap();
        _nextScanTime = Time.fixedTime + _influenceMapRescanTime;        
    }

    private void OnDestroy()
    {
        // Static events are unsubscribed unconditionally; the network manager may already be gone
        // during teardown, hence the null check below.
        NetworkedSegmentManager.PostSegmentSpawnServer -= GameFlowManagerOnPostSegmentSpawnServer;
        Building.BuildingDestroyedOnServerGlobally -= OnBuildingDestroyedOnServerGlobally;

        if (WelrenexNetworkManager.Instance == null)
        {
            return;
        }
        WelrenexNetworkManager.Instance.EndPlayerDisconnection -= OnEndPlayerControllerDisconnection;
        WelrenexNetworkManager.Instance.StartPlayerDisconnection -= OnStartPlayerDisconnection;
    }

    public void CleanupBotsAndUpdateBotRanks()
    {
        InternalCleanupBots();
        UpdateBotRanks();
    }

    /// <summary>
    /// RemoveBot drops the controller from both lists before destroying it, so each loop shrinks
    /// its list and ends even if DestroyBot bails on null.
    /// </summary>
    private void InternalCleanupBots()
    {
        while (_humanTakeovers.Count > 0)
        {
            var botController = _humanTakeovers[0];
            RemoveBot(botController);
        }

        // Trims spawned bots one at a time while the connected player count exceeds the target bot
        // amount.
        while (WelrenexNetworkManager.Instance.ConnectedPlayerAmount > BotAmount && _spawnedBots.Count > 0)
        {
            var botController = _spawnedBots[0];
            RemoveBot(botController);
        }
    }

    /// <summary>
    /// Up to BOT_ADJUST_TRIES passes: each pass swaps at most one bot whose arena pulls the bot
    /// average more than one level away from the human average, then re-evaluates. Example: humans
    /// average 3, bots average 4.5, so the first bot above 3 is removed and SpawnBots refills the
    /// slot with a bot whose arena comes from GetBotArena.
    /// </summary>
    private void UpdateBotRanks()
    {
        if (!ServerPlayerManager.AllBotPlayers.Any())
        {
            return;
        }

        bool restart;

        for (var i = 0; i < BOT_ADJUST_TRIES; i++)
        {
            restart = false;
            var averagePlayerArena = GetAveragePlayerArena();

            // Zero means there are no human players, so there is nothing to match against.
            if (averagePlayerArena == 0)
            {
                return;
            }

            var averageBotArena = GetAverageBotArena();

            if (averageBotArena > averagePlayerArena + 1)
            {
                foreach (var controller in ServerPlayerManager.AllBotPlayers)
                {
                    if (controller.PlayerArena > averagePlayerArena)
                    {
                        Debug.LogFormat("Removed {0} ({1}) because {2} > {3}", controller.PlayerName, controller.PlayerArena, averageBotArena, averagePlayerArena);
                        RemoveBot(controller.BotController);
                        SpawnBots(false);
                        restart = true;
                        break;
                    }
                }

                if (restart)
                {
                    continue;
                }
                // No bot above the human average was found, so no further swap can help.
                break;
                
            }

            if (averageBotArena < averagePlayerArena - 1)
            {
                foreach (var controller in ServerPlayerManager.AllBotPlayers)
                {
                    if (controller.PlayerArena < averagePlayerArena)
                    {
                        Debug.LogFormat("Removed {0} ({1}) because {2} < {3}", controller.PlayerName, controller.PlayerArena, averageBotArena, averagePlayerArena);
                        RemoveBot(controller.BotController);
                        SpawnBots(false);
                        restart = true;
                        break;
                    }
                }

                if (restart)
                {
                    continue;
                }
            }

            // Reached when the averages are within one level or no swap was possible.
            break;
        }
    }

    public void RemoveBot(BotController botController)
    {        
        _humanTakeovers.Remove(botController);
        _spawnedBots.Remove(botController);
        DestroyBot(botController);
    }

    /// <summary>
    /// Queues a box six times the building's collider size, centered on the collider, so paths and
    /// influence around the ruin get recomputed.
    /// </summary>
    private void OnBuildingDestroyedOnServerGlobally(Building building)
    {
        var botJudgeParticle = building.GetComponent<BoxCollider>();
        var bounds = new Bounds(building.transform.position + botJudgeParticle.center, botJudgeParticle.size * 6f);        
        _boundsToUpdateList.Add(bounds);
    }

    private void Update()
    {
        if (!isServer || _boundsToUpdateList.Count == 0)
        {
            return;
        }
        UpdateGraphs();
    }

    /// <summary>
    /// All queued boxes are merged into one enclosing bounds so a single graph update covers them.
    /// Work items are flushed so the graphs are current before the influence map refreshes over the
    /// same area, and the queue is then cleared.
    /// </summary>
    private void UpdateGraphs()
    {
        if (_boundsToUpdateList.Count == 0)
        {
            return;
        }
        var combinedBounds = _boundsToUpdateList[0];
        if (_boundsToUpdateList.Count > 1)
        {
            for (var i = 1; i < _boundsToUpdateList.Count; i++)
            {
                combinedBounds = combinedBounds.CombineBounds(_boundsToUpdateList[i]);
            }
        }
        AstarPath.active.UpdateGraphs(combinedBounds);

        if (AstarPath.active.IsAnyGraphUpdateQueued)
        {
            AstarPath.active.QueueGraphUpdates();
        }
        AstarPath.active.FlushWorkItems();

        MonoSingleton<InfluenceMapManager>.instance.Refresh(combinedBounds);
        _boundsToUpdateList.Clear();
    }

    private void ScanInfluenceMap()
    {
        if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState != GameStateType.Running)
        {
            return;
        }
        MonoSingleton<InfluenceMapManager>.instance.Scan();
    }

    /// <summary>
    /// When a segment finishes spawning, influence map graphs are rebuilt over the whole active
    /// game bounds.
    /// </summary>
    private void GameFlowManagerOnPostSegmentSpawnServer()
    {
        MonoSingleton<InfluenceMapManager>.instance.RebuildAllGraphs(NetworkedSegmentManager.Instance.ActiveGameBounds);
    }

    /// <summary>
    /// Keeps the match filled: when a human leaves outside RoundOver and the connected count falls
    /// below BotAmount, one bot is spawned. Example: BotAmount 8, connected 5 spawns one bot.
    /// </summary>
    private void OnEndPlayerControllerDisconnection(PlayerControllerServer playerController)
    {
        if (playerController.IsBot || CobraStateMachine.Instance.GameState == GameStateType.RoundOver)
        {
            return;
        }

        if (WelrenexNetworkManager.Instance.ConnectedPlayerAmount >= BotAmount)
        {
            return;
        }
        SpawnBot(_randomizeBots, _botType);
    }

    public void DestroyAllBots()
    {
        while (_spawnedBots.Count > 0)
        {
            RemoveBot(_spawnedBots[0]);
        }
    }

    private const int DontOverrideBotAmount = -1;

    private const int DefaultBotLevel = 2;

    /// <summary>
    /// Static, so a value other than -1 replaces the serialized _botAmount for every instance.
    /// </summary>
    private static int _botAmountOverride = DontOverrideBotAmount;
    public int BotAmount
    {
        get
        {
            if (_botAmountOverride != DontOverrideBotAmount)
            {
                return _botAmountOverride;
            }
            return _botAmount;
        }
    }

    /// <summary>
    /// Picks the arena for a new bot so the bot average moves toward the human average. If bots are
    /// within half a level, the current bot average floored is reused. Otherwise a random level is
    /// drawn on the opposite side, with an exclusive upper bound. Example with humans at 2 and 4
    /// (average 3): bot average 5 draws from Range(2, 3), giving 2, while bot average 1 draws from
    /// Range(3, 5), giving 3 or 4.
    /// </summary>
    private int GetBotArena()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return DefaultBotLevel;
        }

        var minPlayerArena = int.MaxValue;
        var maxPlayerArena = 0;
        var averagePlayerArena = 0f;

        foreach (var player in ServerPlayerManager.AllHumanPlayers)
        {
            var playerArena = player.PlayerArena;
            if (minPlayerArena > playerArena)
            {
                minPlayerArena = playerArena;
            }
            if (maxPlayerArena < playerArena)
            {
                maxPlayerArena = playerArena;
            }
            averagePlayerArena += playerArena;
        }

        averagePlayerArena /= ServerPlayerManager.HumanPlayersCount;

        var botArena = GetAverageBotArena();

        // GetAverageBotArena already returns DefaultBotLevel when there are no bots; this covers
        // bots whose levels average to zero.
        if (botArena == 0)
        {
            botArena = DefaultBotLevel;
        }

        if (botArena < averagePlayerArena + 0.5f && botArena > averagePlayerArena - 0.5f)
        {
            return Mathf.Max(1, Mathf.FloorToInt(botArena));
        }

        if (botArena > averagePlayerArena)
        {
            return UnityEngine.Random.Range(minPlayerArena, Mathf.Max(1, Mathf.FloorToInt(averagePlayerArena)));
        }

        if (botArena < averagePlayerArena)
        {
            return UnityEngine.Random.Range(Mathf.Min(BOT_ADJUST_TRIES, Mathf.CeilToInt(averagePlayerArena)), maxPlayerArena + 1);
        }
        return DefaultBotLevel;
    }

    public float GetAveragePlayerArena()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }
        return Convert.ToSingle(ServerPlayerManager.AllHumanPlayers.Average(player => player.PlayerArena));
    }

    public float GetAverageMonsterPlayersRank()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }

        // Splits humans by whether they are currently selecting a monster; army players are the
        // remainder.
        var monsterPlayers = ServerPlayerManager.AllHumanPlayers.Where(x => x.UnitSelectionControllerServer.IsSelectingMonster).ToList();

        if (monsterPlayers.IsNullOrEmpty())
        {
            return 0f;
        }

        return Convert.ToSingle(monsterPlayers.Average(player => player.PlayerRank));
    }

    public float GetAverageArmyPlayersRank()
    {
        if (ServerPlayerManager.HumanPlayersCount == 0)
        {
            return 0;
        }

        var armyPlayers = ServerPlayerManager.AllHumanPlayers.Where(x => !x.UnitSelectionControllerServer.IsSelectingMonster).ToList();

        if (armyPlayers.IsNullOrEmpty())
        {
            return 0f;
        }

        return Convert.ToSingle(armyPlayers.Average(player => player.PlayerRank));
    }

    public int GetAverageArmyClass()
    {
        if (!ServerPlayerManager.AllPlayers.Any())
        {
            return 0;
        }
        // Counts bots and humans alike, by current unit or, failing that, last unit type.
        // Convert.ToInt32 rounds half to even, so an average of 2.5 yields 2.
        var armyPlayers = ServerPlayerManager.AllPlayers.Where(player => (player.Unit != null && player.Unit.Type.IsArmyUnitType())
                                    || player.LastUnitType.IsArmyUnitType()).ToList();
        if (armyPlayers.Count == 0)
        {
            return 0;
        }
        return Convert.ToInt32(armyPlayers.Average(player => player.PlayerArena));
    }

    public int GetAverageMonsterClass()
    {
        if (!ServerPlayerManager.AllPlayers.Any())
        {
            return 0;
        }
        var monsterPlayers = ServerPlayerManager.AllPlayers.Where(player => (player.Unit != null && player.Unit.Type.IsMonsterUnitType())
                                    || player.LastUnitType.IsMonsterUnitType()).ToList();
        if (monsterPlayers.Count == 0)
        {
            return 0;
        }
        return Convert.ToInt32(monsterPlayers.Average(player => player.PlayerArena));
    }

    public float GetAverageBotArena()
    {
        if (!ServerPlayerManager.AllBotPlayers.Any())
        {
            return DefaultBotLevel;
        }

        return Convert.ToSingle(ServerPlayerManager.AllBotPlayers.Average(player => player.PlayerArena));
    }

    /// <summary>
    /// Arena 1 maps to index 0; arenas of 0 or below clamp to index 0.
    /// </summary>
    private BotAIType GetBotForArena(int arena)
    {
        return _rankedBotTypes[Mathf.Max(0, arena - 1)];
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Pure clients drop this component, while a host keeps it.
        if (!isServer)
        {
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// Spawns the shortfall between the target bot amount and the current player count, so 10 minus
    /// 4 spawns 6. A zero or negative difference spawns none.
    /// </summary>
    public void SpawnBots(bool delay = true)
    {
        var botAmount = BotAmount - ServerPlayerManager.PlayerCount;
        Debug.LogFormat("Spawning {0} bots", botAmount);
        for (var i = 0; i < botAmount; i++)
        {
            SpawnBot(_randomizeBots, _botType);
        }
    }

    /// <summary>
    /// The human's GameObject gets a BotController, and a fresh bot proxy is spawned and logged in
    /// bound to the human's controller. Unit selection is skipped, and if a unit already exists its
    /// influence directives are initialised and the bot is told about it so it can drive it right
    /// away.
    /// </summary>
    private void TakeoverHumanPlayer(PlayerControllerServer humanController)
    {
        if (_botPlayerPrefab == null)
        {
            Debug.LogWarning("No Bot Player Prefab set. Can't spawn bots.");
            return;
        }

        Debug.LogFormat("Human monster '{0}' disconnected, bot taking over.", humanController.PlayerName);
        var botController = humanController.gameObject.AddComponent<BotController>();
        _humanTakeovers.Add(botController);
        var playerPrefabInstance = Instantiate(_botPlayerPrefab);
        NetworkServer.Spawn(playerPrefabInstance.gameObject);
        // Gives the taken-over controller a new random id string.
        humanController.OverrideForBot(Guid.NewGuid().ToString());
        StartBot(false, _botType, playerPrefabInstance, false, humanController);

        if (humanController.Unit != null)
        {
            humanController.Unit.GetComponent<InfluenceMapDirectives>().Init();
            botController.OnUnitSpawned(humanController, humanController.Unit);
        }
    }

    private void SpawnBot(bool randomizeBot, SupportedBotType botType = SupportedBotType.Soldier)
    {
        if (_botPlayerPrefab == null)
        {
            Debug.LogWarning("No Bot Player Prefab set. Can't spawn bots.");
            return;
        }
        var playerPrefabInstance = Instantiate(_botPlayerPrefab);
        NetworkServer.Spawn(playerPrefabInstance.gameObject);
        StartBot(randomizeBot, botType, playerPrefabInstance);
    }

    /// <summary>
    /// Logs the proxy in under a generated name and a random id, then finds its BotController and
    /// sets its AI from GetBotArena. If selectUnit is true, it also chooses a unit and shows the
    /// selection to clients. A prefab lacking either controller is destroyed.
    /// </summary>
    private void StartBot(bool randomizeBot, SupportedBotType botType, PlayerProxy botPrefabInstance, bool selectUnit = true, PlayerControllerServer takeoverControllerServer = null)
    {
        var loginController = botPrefabInstance.GetComponent<LoginController>();
        var botName = UniqueNameGenerator.GenerateBotName();
        var aid = Guid.NewGuid();
        loginController.BotLogin(botName, aid.ToString(), takeoverControllerServer);


        var botController = botPrefabInstance.GetComponentInChildren<BotController>();
        if (botController == null)
        {
            Debug.LogWarning("Bot Player Prefab must contain a BotController component");
            Destroy(botPrefabInstance.gameObject);
            return;
        }
        botController.SetAi(GetBotArena());
        _spawnedBots.Add(botController);

        if (!selectUnit)
        {
            return;
        }

        var botSelectionController = botController.GetComponent<BotSelectionController>();
        if (botSelectionController == null)
        {
            Debug.LogWarning("Bot Player Prefab must contain a BotSelectionController component");
            Destroy(botPrefabInstance.gameObject);
            return;
        }
        botSelectionController.SetBotUnit(randomizeBot, botType);
        
        botSelectionController.TryShowUnitSelectionToClient(false);
    }

    /// <summary>
    /// Cleans up the bot's player controller in the network manager first, then destroys the owning
    /// proxy's GameObject across the network.
    /// </summary>
    private void DestroyBot(BotController botToDestroy)
    {
        if (botToDestroy == null)
        {
            Debug.LogError("DestroyBot received null BotController.");
            return;
        }
        WelrenexNetworkManager.Instance.CleanupPlayerController(botToDestroy.PlayerController);
        NetworkServer.Destroy(botToDestroy.PlayerController.OwningProxy.gameObject);
    }

    /// <summary>
    /// Unit kinds passed to BotSelectionController.SetBotUnit when a bot picks its unit.
    /// </summary>
    public enum SupportedBotType
    {
        Soldier,
        Helicopter,
        Mech,
        JetFighter,
        Artillery
    }
}
