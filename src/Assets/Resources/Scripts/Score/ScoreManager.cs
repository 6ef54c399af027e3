/*
 * Collects per-player score statistics on the server during a round and turns them into a ranked
 * round summary, plus periodic in-round rank updates for army players. A player is registered when
 * they log in or reconnect, which seeds zeroed entries in the per-player dictionaries and hooks
 * their unit spawns; each spawned unit's death, damage, absorption, freeze and stun events then
 * add to those totals. When the game state becomes Running the totals are zeroed, and when it
 * becomes RoundOver every unit is folded in and CalculateRoundScores builds the sorted summary
 * that the query methods read. Separately, a repeating timer ranks players by live army score and
 * sends each ready human player their rank, their squad mates' ranks, the player count and their
 * score through a targeted RPC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Abilities;
using Assets.Scripts.Data;
using Assets.Scripts.InGameElements.SpawnController;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Score;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Controllers;
using Assets.Scripts.Utils;

using UnityEngine;
using UnityEngine.Networking;

public class ScoreManager : NetworkBehaviour
{
  /// <summary>
  /// Seconds between SendInGameScores calls, used as both the first delay and the repeat period; it
  /// is read once when OnStartServer schedules the repeat, so later changes do not alter a running
  /// schedule.
  /// </summary>
  [Range(0.5f, 10f),
   Tooltip("The time interval to send updates for every army unit on his in round rank"),
   SerializeField]
  private float _updateIngameScoresInterval = 2.5f;

  /// <summary>
  /// Running round score per player, raised by each unit's RoundScore when the unit is dumped; its
  /// keys decide which players appear in the round summary and whose dumps count at all.
  /// </summary>
  private readonly Dictionary<PlayerControllerServer, float> _playerScores = new Dictionary<PlayerControllerServer, float>();
  /// <summary>
  /// Per player, the seconds alive summed per unit type; the type with the largest total becomes
  /// the player's main unit type in the summary, and a player whose log is empty is left out of it.
  /// </summary>
  private readonly Dictionary<PlayerControllerServer, Dictionary<UnitType, float>> _playerUnitPlayTimeLogs = new Dictionary<PlayerControllerServer, Dictionary<UnitType, float>>();
  private readonly Dictionary<PlayerControllerServer, float> _playerTotalDamage = new Dictionary<PlayerControllerServer, float>();
  private readonly Dictionary<PlayerControllerServer, float> _playerTotalDamageAbsorbed = new Dictionary<PlayerControllerServer, float>();
  /// <summary>
  /// Counts only deaths that happen while the game is running and are not suicides.
  /// </summary>
  private readonly Dictionary<PlayerControllerServer, uint> _playerTotalDeaths = new Dictionary<PlayerControllerServer, uint>();
  /// <summary>
  /// Mixes two units in one total: stun seconds, plus freeze time multiplied by freeze amount.
  /// </summary>
  private readonly Dictionary<PlayerControllerServer, float> _playerTotalFreezeAndStunScore = new Dictionary<PlayerControllerServer, float>();
  /// <summary>
  /// Live army score per player, fed by army units' ScoreIncreased events; unlike the other tables
  /// it gains keys at spawn time rather than login, is cleared outright on reset, and is the only
  /// source SendInGameScores ranks.
  /// </summary>
  private readonly Dictionary<PlayerControllerServer, float> _armyUnitScores = new Dictionary<PlayerControllerServer, float>();

  /// <summary>
  /// Null until the first RoundOver; every summary query below reads it, so they need
  /// CalculateRoundScores to have run at least once.
  /// </summary>
  private List<PlayerControllerScoreData> _roundSummaryScores;

  /// <summary>
  /// Set in Awake and cleared in OnDestroy, so it points at the most recently awakened instance.
  /// </summary>
  public static ScoreManager Instance { get; private set; }

  public static float ArmyDamageScoreModifier { get; private set; }
  public static float ArmyBuffedDamageScoreModifier { get; private set; }
  public static float ArmyAbsorbedDamageScoreModifier { get; private set; }
  public static float ArmyFreezeScoreModifier { get; private set; }
  public static float ArmyCapturePointContestScoreModifier { get; private set; }
  public static float ArmyStunScoreModifier { get; private set; }
  public static float ArmyBoostScoreModifier { get; private set; }

  public static float MonsterBuildingsDestroyedScoreModifier { get; private set; }
  public static float MonsterUnitsDestroyedScoreModifier { get; private set; }
  public static float MonsterCapturePointCaptureScoreModifier { get; private set; }
  public static float DistanceTravelledScoreModifier { get; private set; }

  /// <summary>
  /// A null argument is replaced by ServerParams.Fallback, and a null formula on a given object is
  /// filled from the fallback by writing into that object, so the caller's parameters are changed
  /// as a side effect.
  /// </summary>
  public static void UpdateScoreModifiers(ServerParams parameters)
  {
    if (parameters == null)
    {
      parameters = ServerParams.Fallback;
    }
    else
    {
      if (parameters.ArmyScoreFormula == null)
      {
        parameters.ArmyScoreFormula = ServerParams.Fallback.ArmyScoreFormula;
      }
      if (parameters.MonsterScoreFormula == null)
      {
        parameters.MonsterScoreFormula = ServerParams.Fallback.MonsterScoreFormula;
      }
    }

    ArmyDamageScoreModifier = parameters.ArmyScoreFormula.DamageParam;
    ArmyBuffedDamageScoreModifier = parameters.ArmyScoreFormula.BuffedDamageParam;
    ArmyAbsorbedDamageScoreModifier = parameters.ArmyScoreFormula.AbsorbedDamageParam;
    ArmyFreezeScoreModifier = parameters.ArmyScoreFormula.FreezeAmountParam;
    ArmyStunScoreModifier = parameters.ArmyScoreFormula.MonsterStunTimeParam;
    ArmyBoostScoreModifier = parameters.ArmyScoreFormula.SupportTimeParam;
    ArmyCapturePointContestScoreModifier = parameters.ArmyScoreFormula.CapturePointContestParam;

    MonsterBuildingsDestroyedScoreModifier = parameters.MonsterScoreFormula.BuildingsDestroyedParam;
    MonsterUnitsDestroyedScoreModifier = parameters.MonsterScoreFormula.UnitsDestroyedParam;
    MonsterCapturePointCaptureScoreModifier = parameters.MonsterScoreFormula.CapturePointCaptureParam;
    DistanceTravelledScoreModifier = parameters.MonsterScoreFormula.DistanceTraveledParam;
  }

  /// <summary>
  /// relativeRank holds the receiver's 1-based rank first, then squad mates' ranks; totalPlayers
  /// counts every army entry, bots included.
  /// </summary>
  public delegate void ReceivedInGameScoreDelegate(byte[] relativeRank, byte totalPlayers, int score);

  /// <summary>
  /// Raised on the receiving client when TargetReceiveInGameScore arrives; nothing happens if no
  /// handler is attached.
  /// </summary>
  public event ReceivedInGameScoreDelegate ReceivedInGameScore;

  private void Awake()
  {
    Instance = this;
  }

  public override void OnStartServer()
  {
    base.OnStartServer();
    // These subscriptions exist only on the server; reconnects reuse the login handler, whose
    // ContainsKey guard keeps the existing totals of a player who was never removed.
    CobraStateMachine.GameStateChanged += GameFlowManagerOnGameStateChanged;
    PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
    PlayerControllerServer.PlayerReconnected += OnPlayerLoggedIn;
    WelrenexNetworkManager.Instance.EndPlayerDisconnection += OnEndPlayerControllerDisconnection;

    // The method is found by its name string, so renaming SendInGameScores without updating this
    // string stops the rank updates.
    InvokeRepeating("SendInGameScores", _updateIngameScoresInterval, _updateIngameScoresInterval);
  }

  private void OnDestroy()
  {
    Instance = null;
    CobraStateMachine.GameStateChanged -= GameFlowManagerOnGameStateChanged;
    PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
    PlayerControllerServer.PlayerReconnected -= OnPlayerLoggedIn;
  }

  /// <summary>
  /// Drops every per-player total except the army score and unhooks the spawn handler and the
  /// current unit's handlers; Died and DamageInflicted are only unhooked when the unit has a
  /// Damageable.
  /// </summary>
  private void OnEndPlayerControllerDisconnection(PlayerControllerServer playerControllerServer)
  {
    if (playerControllerServer == null)
    {
      return;
    }

    _playerScores.Remove(playerControllerServer);
    _playerUnitPlayTimeLogs.Remove(playerControllerServer);
    _playerTotalDamage.Remove(playerControllerServer);
    _playerTotalDamageAbsorbed.Remove(playerControllerServer);
    _playerTotalDeaths.Remove(playerControllerServer);
    _playerTotalFreezeAndStunScore.Remove(playerControllerServer);

    playerControllerServer.UnitSpawned -= PlayerControllerServerOnUnitSpawned;
    // Unity's bool conversion treats a destroyed unit object as false, so handlers are only
    // removed from a live unit.
    if (playerControllerServer.Unit)
    {
      playerControllerServer.Unit.EventHandler.DamageAbsorbed -= OnDamageAbsorbed;
      playerControllerServer.Unit.EventHandler.FrozeEnemy -= OnFrozeEnemy;
      playerControllerServer.Unit.EventHandler.StunnedEnemy -= OnStunnedEnemy;
      if (playerControllerServer.Unit.Damageable)
      {
        playerControllerServer.Unit.Damageable.Died -= OnUnitDied;
        playerControllerServer.Unit.EventHandler.DamageInflicted -= OnDamageInflicted;
      }
    }
  }

  /// <summary>
  /// Registers a player once with zeroed totals in all tables except the army one; a human player
  /// also triggers an immediate rank send, which does nothing unless the game is Running.
  /// </summary>
  private void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
  {
    if (playerControllerServer == null || _playerScores.ContainsKey(playerControllerServer))
    {
      return;
    }

    _playerScores.Add(playerControllerServer, 0f);
    _playerUnitPlayTimeLogs.Add(playerControllerServer, new Dictionary<UnitType, float>());
    _playerTotalDamage.Add(playerControllerServer, 0f);
    _playerTotalDamageAbsorbed.Add(playerControllerServer, 0f);
    _playerTotalDeaths.Add(playerControllerServer, 0);
    _playerTotalFreezeAndStunScore.Add(playerControllerServer, 0f);

    playerControllerServer.UnitSpawned += PlayerControllerServerOnUnitSpawned;

    if (!playerControllerServer.IsBot)
    {
      SendInGameScores();
    }
  }

  private void GameFlowManagerOnGameStateChanged(GameStateType gameStateType)
  {
    // Only Running and RoundOver do work; any value not listed throws, so a new GameStateType
    // needs a case here.
    switch (gameStateType)
    {
      case GameStateType.IdleGameServer:
      case GameStateType.RoundInitialization:
      case GameStateType.UnitSelection:
      case GameStateType.Intermission:
      case GameStateType.RestartRound:
        break;
      case GameStateType.Running:
        ResetScores();
        break;
      case GameStateType.RoundOver:
        // Dumping first folds units still alive at round end into scores, play time and deaths
        // before CalculateRoundScores reads them.
        DumpAllUnitScores();
        CalculateRoundScores();
        break;
      default:
        throw new ArgumentOutOfRangeException("gameStateType", gameStateType, null);
    }
  }

  /// <summary>
  /// Builds the summary from the registered players, skipping anyone with no logged play time, and
  /// stores the round score truncated to uint, e.g. 152.7 becomes 152.
  /// </summary>
  private void CalculateRoundScores()
  {
    _roundSummaryScores = new List<PlayerControllerScoreData>();
    foreach (var playerControllerServer in _playerScores.Keys)
    {
      var score = _playerScores[playerControllerServer];
      Dictionary<UnitType, float> logs;
      if (!_playerUnitPlayTimeLogs.TryGetValue(playerControllerServer, out logs))
      {
        Debug.LogError("CalculateRoundScores: score registered but time log is null for player " + playerControllerServer.PlayerName);
        logs = new Dictionary<UnitType, float>();
      }

      if (logs.Count == 0)
      {
        continue;
      }

      uint deaths;
      if (!_playerTotalDeaths.TryGetValue(playerControllerServer, out deaths))
      {
        Debug.LogError("CalculateRoundScores: score registered but deaths count log is null for player " + playerControllerServer.PlayerName);
        deaths = 0;
      }

      // Picks the unit type with the most seconds, e.g. logs {A: 30, B: 90} give B as the main
      // type.
      var mainUnitType = logs.OrderByDescending(pair => pair.Value).Select(pair => pair.Key).First();
      var data = new PlayerControllerScoreData
      {
        PlayerControllerServer = playerControllerServer,
        PlayerScore = new PlayerScoreData(mainUnitType, (uint)score, playerControllerServer.PlayerName, deaths, 0, 0),
      };

      _roundSummaryScores.Add(data);
    }

    // The comparison is reversed (second against first), so the list ends up sorted by score from
    // highest to lowest.
    _roundSummaryScores.Sort((data, scoreData) => scoreData.PlayerScore.Score.CompareTo(data.PlayerScore.Score));
  }

  /// <summary>
  /// This getter and the four below return 0 for a player that was never registered or was removed
  /// on disconnect.
  /// </summary>
  public float GetPlayerTotalDamage(PlayerControllerServer playerControllerServer)
  {
    return _playerTotalDamage.ContainsKey(playerControllerServer) ? _playerTotalDamage[playerControllerServer] : 0;
  }

  public float GetPlayerTotalDamageAbsorbed(PlayerControllerServer playerControllerServer)
  {
    return _playerTotalDamageAbsorbed.ContainsKey(playerControllerServer) ? _playerTotalDamageAbsorbed[playerControllerServer] : 0;
  }

  public float GetPlayerTotalFrozeAndStunScore(PlayerControllerServer playerControllerServer)
  {
    return _playerTotalFreezeAndStunScore.ContainsKey(playerControllerServer) ? _playerTotalFreezeAndStunScore[playerControllerServer] : 0;
  }

  public float GetPlayerRoundScore(PlayerControllerServer playerControllerServer)
  {
    return _playerScores.ContainsKey(playerControllerServer) ? _playerScores[playerControllerServer] : 0;
  }

  public float GetPlayerAccumelatedPlayTime(PlayerControllerServer playerControllerServer)
  {
    // Total seconds played across all unit types in the current round.
    return _playerUnitPlayTimeLogs.ContainsKey(playerControllerServer) ? _playerUnitPlayTimeLogs[playerControllerServer].Values.Sum() : 0;
  }

  /// <summary>
  /// Returns null when the player is not in the summary, for example because they had no logged
  /// play time.
  /// </summary>
  public PlayerControllerScoreData GetPlayerScoreData(PlayerControllerServer playerControllerServer)
  {
    return _roundSummaryScores.FirstOrDefault(data => data.PlayerControllerServer == playerControllerServer);
  }

  public PlayerControllerScoreData GetTopMonsterScoreData()
  {
    // Returns the highest-scoring monster entry, or null when the summary has no monster player.
    return _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsMonsterUnitType()).OrderByDescending(data => data.PlayerScore.Score).FirstOrDefault();
  }

  public PlayerControllerScoreData[] GetAllMonstersData()
  {
    var sortedArray = _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsMonsterUnitType()).OrderByDescending(data => data.PlayerScore.Score).ToArray();
    return sortedArray;
  }

  public List<PlayerControllerScoreData> GetArmyScoreDatas()
  {
    // Keeps the summary's existing order, so army entries stay sorted from highest score down.
    return _roundSummaryScores.Where(data => data.PlayerScore.UnitType.IsArmyUnitType()).ToList();
  }

  /// <summary>
  /// Values are zeroed in place rather than removed so registered players stay registered; keys are
  /// copied with ToList because changing a dictionary while enumerating its key collection throws.
  /// </summary>
  private void ResetScores()
  {
    foreach (var playerControllerServer in _playerScores.Keys.ToList())
    {
      _playerScores[playerControllerServer] = 0;
    }

    foreach (var playerControllerServer in _playerUnitPlayTimeLogs.Keys.ToList())
    {
      _playerUnitPlayTimeLogs[playerControllerServer].Clear();
    }

    foreach (var playerControllerServer in _playerTotalDamage.Keys.ToList())
    {
      _playerTotalDamage[playerControllerServer] = 0;
    }

    foreach (var playerControllerServer in _playerTotalDamageAbsorbed.Keys.ToList())
    {
      _playerTotalDamageAbsorbed[playerControllerServer] = 0;
    }

    foreach (var playerControllerServer in _playerTotalDeaths.Keys.ToList())
    {
      _playerTotalDeaths[playerControllerServer] = 0;
    }

    foreach (var playerControllerServer in _playerTotalFreezeAndStunScore.Keys.ToList())
    {
      _playerTotalFreezeAndStunScore[playerControllerServer] = 0;
    }

    // Army entries are dropped entirely and come back only when a unit of that player spawns.
    _armyUnitScores.Clear();
  }

  /// <summary>
  /// Unhooking Died first stops the unit's score being added a second time if it later dies; the
  /// dump is not counted as a death.
  /// </summary>
  public void ForceDumpUnitScore(BaseUnit baseUnit)
  {
    baseUnit.Damageable.Died -= OnUnitDied;

    DumpUnitData(baseUnit);
  }

  /// <summary>
  /// Folds every unit into the totals at round end without counting deaths, unhooking Died first so
  /// no unit is counted twice.
  /// </summary>
  private void DumpAllUnitScores()
  {
    foreach (var baseUnit in UnitManager.AllUnits)
    {
      baseUnit.Damageable.Died -= OnUnitDied;

      DumpUnitData(baseUnit);
    }
  }

  /// <summary>
  /// Army units get an army score entry for their owner and a ScoreIncreased hook; every unit gets
  /// the stat hooks. The owner key comes from the unit's own PlayerController rather than the
  /// player argument.
  /// </summary>
  private void PlayerControllerServerOnUnitSpawned(PlayerControllerServer player, BaseUnit baseUnit)
  {
    if (baseUnit.Type.IsArmyUnitType())
    {
      if (!_armyUnitScores.ContainsKey(baseUnit.PlayerController.ServerController))
      {
        _armyUnitScores.Add(baseUnit.PlayerController.ServerController, 0f);
      }
      baseUnit.GetComponent<UnitScoreManager>().ScoreIncreased += OnArmyUnitScoreIncreased;
    }

    baseUnit.Damageable.Died += OnUnitDied;
    baseUnit.EventHandler.DamageInflicted += OnDamageInflicted;
    baseUnit.EventHandler.DamageAbsorbed += OnDamageAbsorbed;
    baseUnit.EventHandler.FrozeEnemy += OnFrozeEnemy;
    baseUnit.EventHandler.StunnedEnemy += OnStunnedEnemy;
  }

  /// <summary>
  /// Stun seconds are credited to the player owning the ability, not to the target; events with no
  /// ability, owner or server controller are ignored.
  /// </summary>
  private void OnStunnedEnemy(BaseUnit target, BaseAbility baseAbility, float duration)
  {
    if (baseAbility == null)
    {
      return;
    }

    var owningBaseUnit = baseAbility.OwningBaseUnit;
    if (owningBaseUnit == null)
    {
      return;
    }

    var playerControllerServer = owningBaseUnit.PlayerController.ServerController;
    if (playerControllerServer == null)
    {
      return;
    }

    _playerTotalFreezeAndStunScore[playerControllerServer] += duration;
  }

  private void OnFrozeEnemy(BaseUnit target, BaseAbility baseAbility, float freezeTime, float freezeAmount)
  {
    if (baseAbility == null)
    {
      return;
    }

    var owningBaseUnit = baseAbility.OwningBaseUnit;
    if (owningBaseUnit == null)
    {
      return;
    }

    var playerControllerServer = owningBaseUnit.PlayerController.ServerController;
    if (playerControllerServer == null)
    {
      return;
    }

    // Weights freeze time by amount, e.g. a 2 second freeze at amount 0.5 adds 1.0.
    _playerTotalFreezeAndStunScore[playerControllerServer] += freezeTime * freezeAmount;
  }

  /// <summary>
  /// Credited to the player of the absorbing unit passed in, not to the ability's owner.
  /// </summary>
  private void OnDamageAbsorbed(BaseAbility baseAbility, float damageAbsorbedAmount, BaseUnit baseUnit)
  {
    if (baseUnit == null)
    {
      return;
    }

    var playerControllerServer = baseUnit.PlayerController.ServerController;
    if (playerControllerServer == null)
    {
      return;
    }

    _playerTotalDamageAbsorbed[playerControllerServer] += damageAbsorbedAmount;
  }

  /// <summary>
  /// Adds the increase to the owner's live army score that SendInGameScores ranks.
  /// </summary>
  private void OnArmyUnitScoreIncreased(PlayerControllerServer controllerServer, UnitScoreManager unitScoreManager, ScoreGainType scoreGainType, float scoreIncrease, uint targetNetId)
  {
    _armyUnitScores[controllerServer] += scoreIncrease;
  }

  /// <summary>
  /// Credited to the ability owner's player; the damager argument is not used.
  /// </summary>
  private void OnDamageInflicted(BaseAbility baseAbility, float damage, Damageable target, BaseUnit damager)
  {
    if (baseAbility == null)
    {
      return;
    }

    var owningBaseUnit = baseAbility.OwningBaseUnit;
    if (owningBaseUnit == null)
    {
      return;
    }

    var playerControllerServer = owningBaseUnit.PlayerController.ServerController;
    if (playerControllerServer == null)
    {
      return;
    }

    _playerTotalDamage[playerControllerServer] += damage;
  }

  /// <summary>
  /// Deaths outside the Running state are ignored; a suicide still adds the unit's score but is not
  /// counted as a death.
  /// </summary>
  private void OnUnitDied(Damageable damageable)
  {
    if (!CobraStateMachine.Instance.GameState.IsRunningState())
    {
      return;
    }

    DumpUnitData(damageable.BaseUnit, !damageable.DidSuicide);
  }

  /// <summary>
  /// Dump the data from a unit into the score system.
  /// </summary>
  /// <param name="baseUnit">The unit from which data should be extracted.</param>
  /// <param name="didDie">Indicates that the unit died.</param>
  private void DumpUnitData(BaseUnit baseUnit, bool didDie = false)
  {
    // Units with no owning server controller add nothing.
    if (baseUnit == null || baseUnit.PlayerController == null || baseUnit.PlayerController.ServerController == null)
    {
      return;
    }

    var unitScoreManager = baseUnit.GetComponent<UnitScoreManager>();
    if (unitScoreManager == null)
    {
      Debug.LogWarningFormat("ScoreManager: Unit '{0}' summed without a UnitScoreManager.", baseUnit.Type);
      return;
    }

    // Play time is logged before the registration check; LogTimePlayedWithUnit warns on its own if
    // the player is unknown.
    LogTimePlayedWithUnit(baseUnit, baseUnit.TimeAlive);

    float score;
    var controller = baseUnit.PlayerController.ServerController;
    // An unregistered player gets neither score nor death.
    if (!_playerScores.TryGetValue(controller, out score))
    {
      return;
    }

    score += unitScoreManager.RoundScore;
    _playerScores[controller] = score;

    if (!didDie)
    {
      return;
    }

    uint deaths;
    if (!_playerTotalDeaths.TryGetValue(controller, out deaths))
    {
      Debug.LogWarningFormat("DumpUnitData: Unable to get death amount for Unit: {0} PlayerName: {1}", baseUnit.Type, baseUnit.PlayerName);
      return;
    }
    deaths++;
    _playerTotalDeaths[controller] = deaths;
  }

  /// <summary>
  /// Adds a unit's alive time to its type's total; a type not yet in the log starts at 0 because
  /// TryGetValue leaves the out value at its default, e.g. 40 seconds already logged plus 25 gives
  /// 65.
  /// </summary>
  private void LogTimePlayedWithUnit(BaseUnit baseUnit, float time)
  {
    Dictionary<UnitType, float> log;
    if (!_playerUnitPlayTimeLogs.TryGetValue(baseUnit.PlayerController.ServerController, out log))
    {
      Debug.LogWarning("LogTimePlayedWithUnit: No such player registered");
      return;
    }

    float localTime;
    log.TryGetValue(baseUnit.Type, out localTime);
    localTime += time;
    log[baseUnit.Type] = localTime;
  }

  [Server]
  private void SendInGameScores()
  {
    // Ranks are only sent while the game is Running.
    if (CobraStateMachine.Instance == null || CobraStateMachine.Instance.GameState != GameStateType.Running)
    {
      return;
    }

    var orderedScores = _armyUnitScores.OrderByDescending(pair => pair.Value).ToList();
    
    var dictionaryWithRanks = new Dictionary<PlayerControllerServer, byte>();
    // Rank is increased for every entry, including bots and players who are not ready, so visible
    // ranks can have gaps, e.g. a bot in first place leaves the top human at rank 2.
    byte rank = 0;
    foreach (var pair in orderedScores)
    {
      var player = pair.Key;
      rank++;
      if (player.IsBot || player.connectionToClient == null || !player.connectionToClient.isReady)
      {
        continue;
      }
      dictionaryWithRanks.Add(player, rank);
    }

    foreach (var pair in dictionaryWithRanks)
    {
      var player = pair.Key;
      byte[] ranks;
      // For a squad the array is sized to the member count with the player's own rank first and
      // the other members after it in order; a member without a rank leaves 0, e.g. own rank 2,
      // one mate at 5 and one unranked gives [2, 5, 0].
      var squad = SessionFriendsManager.Instance.GetSquadByTeamMemberId(player.PlayerId);
      if (squad != null)
      {
        ranks = new byte[squad.Members.Count];
        ranks[0] = pair.Value;
        int i1 = 0;
        foreach (var squadMember in squad.Members.Where(squadMember => squadMember.PlayerId != player.PlayerId))
        {
          byte squadRank;
          if (dictionaryWithRanks.TryGetValue(squadMember, out squadRank))
          {
            ranks[1 + i1] = squadRank;
          }
          i1++;
        }
      }
      else
      {
        ranks = new byte[1]{pair.Value};
      }
      // The score is the live army score truncated to int, and the player count is every army
      // entry, bots included.
      CallTargetReceiveInGameScore(player.connectionToClient, ranks, (byte)_armyUnitScores.Count, (int)_armyUnitScores[pair.Key]);
    }
  }

  /// <summary>
  /// Runs on the client that owns the target connection and forwards the values to
  /// ReceivedInGameScore listeners.
  /// </summary>
  [TargetRpc(channel = 2)]
  private void TargetReceiveInGameScore(NetworkConnection connection, byte[] relativeRank, byte totalPlayers, int score)
  {
    if (ReceivedInGameScore == null)
    {
      return;
    }

    ReceivedInGameScore(relativeRank, totalPlayers, score);
  }

  /// <summary>
  /// Serializes the RPC on the server: message header, the RPC id, this object's netId, then the
  /// arguments in parameter order; InvokeRpcTargetReceiveInGameScore must read them back in exactly
  /// this order.
  /// </summary>
  public void CallTargetReceiveInGameScore(NetworkConnection connection, byte[] relativeRank, byte totalPlayers, int score)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("TargetRPC Function TargetReceiveInGameScore called on client.");
      return;
    }

    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)ScoreManager.kTargetRpcTargetReceiveInGameScore);
    networkWriter.Write(GetComponent<NetworkIdentity>().netId);
    networkWriter.WriteBytesFull(relativeRank);
    networkWriter.WritePackedUInt32((uint)totalPlayers);
    networkWriter.WritePackedUInt32((uint)score);
    SendTargetRPCInternal(connection, networkWriter, 2, "TargetReceiveInGameScore");
  }

  /// <summary>
  /// Client-side handler for the RPC id: reads the rank bytes, player count and score in the order
  /// they were written and calls TargetReceiveInGameScore with the client's ready connection.
  /// </summary>
  protected static void InvokeRpcTargetReceiveInGameScore(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("TargetRPC TargetReceiveInGameScore called on server.");
      return;
    }
    ((ScoreManager)obj).TargetReceiveInGameScore(ClientScene.readyConnection, reader.ReadBytesAndSize(), (byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
  }

  /// <summary>
  /// Binds the RPC id to InvokeRpcTargetReceiveInGameScore so incoming messages carrying that id
  /// are dispatched to it.
  /// </summary>
  static ScoreManager()
  {
    ScoreManager.kTargetRpcTargetReceiveInGameScore = 137226110;
    NetworkBehaviour.RegisterRpcDelegate(typeof(ScoreManager), ScoreManager.kTargetRpcTargetReceiveInGameScore, new NetworkBehaviour.CmdDelegate(ScoreManager.InvokeRpcTargetReceiveInGameScore));
    NetworkCRC.RegisterBehaviour("ScoreManager", 0);
  }

  /// <summary>
  /// The id shared by the sender in CallTargetReceiveInGameScore and the handler registration in
  /// the static constructor.
  /// </summary>
  private static int kTargetRpcTargetReceiveInGameScore;
}
