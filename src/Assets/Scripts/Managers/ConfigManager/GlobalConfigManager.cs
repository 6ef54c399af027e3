/*
 * Holds game tuning values for timings, respawn, spawn delays and destruction percentages. Values
 * start from Inspector defaults and are overwritten by the server parameters passed to
 * UpdateConfig. Readers go through the singleton's properties, and some of them compute their
 * value from other game state at read time: respawn time subtracts the progression manager's
 * deduction, and army spawn delay switches during unit preview. UpdateConfig copies the server
 * values, then raises ConfigUpdated. Its fallback path leaves most values at their Inspector
 * defaults and does not raise the event.
 */
using UnityEngine;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Managers;
using System.Collections.Generic;


public class GlobalConfigManager : MonoSingleton<GlobalConfigManager>
{
    #region Events
    /// <summary>
    /// Raised at the end of a successful UpdateConfig, after every value has been assigned. It is
    /// not raised on the fallback path or by UpdatePlayerRespawnTime.
    /// </summary>
    public static event System.Action ConfigUpdated;
    #endregion

    /// <summary>
    /// Exposed only through a getter, so no server value changes it and only the Inspector sets it.
    /// </summary>
    [SerializeField]
    private float _networkViewAreaRefreshRate = 0.05f;

    #region Unity Inspector Variables
    [SerializeField, Tooltip("The time in seconds to wait before spawning initial units")]
    int _initialUnitSelectionTime = 10;
    [SerializeField, Tooltip("The amount of seconds it takes for a dead player to respawn"), Range(0, 20)]
    int _playerRespawnTime = 10;
    [SerializeField, Range(0, 20), Tooltip("The amount of seconds before showing unit selection to army, after defense point is destroyed")]
    float _defensePointDestructionAnimationDelay = 10;
    [SerializeField, Tooltip("The amount of seconds to delay spawning an army unit (as opposed to monster unit). this is used to show army units the monster spawning"), Range(0,20)]
    float _armyUnitSpawnDelay = 2;
    [SerializeField, Tooltip("The amount of seconds to delay spawning all units when in ability preview"), Range(0, 20)]
    float _abilityPreviewSpawnDelay = 1;
    [SerializeField, Range(0f, 1f), Tooltip("The random percentage to apply to the above spawn delay")] 
    float _armyUnitSpawnDelayRandomPercentage = 0.2f;
    [SerializeField, Tooltip("Round time in seconds (also amount of time to add each additional segment if any)"), Range(10, 600)]
    int _roundTime = 60;
    [SerializeField, Tooltip("The time in seconds to wait after the monster has died before continuing the game")]
    int _roundOverTime = 10;
    [SerializeField, Tooltip("The time in seconds to delay the round over screen (and the start of a new round) when monsters win")]
    float _roundOverDelayMonstersWon = 10;
    [SerializeField, Tooltip("The time in seconds to delay the round over screen (and the start of a new round) when army wins")]
    float _roundOverDelayArmyWon = 10;
    [SerializeField, Tooltip("The time in seconds to give army units invulnerability when spawning"), Range(0, 8)]
    int _armySpawnInvulnerabilityTime = 3;
    [SerializeField, Tooltip("The time in seconds to lock monster's input after they spawned"), Range(0, 15)]
    float _monsterSpawnInputLockTime = 9.5f;
    [SerializeField, Tooltip("Time before end of round to show the end of round timer"), Range(0, 30)]
    int _endOfRoundTimerDuration = 10;
    [SerializeField, Tooltip("Destruction percentage required for monster victory in arcade mode"), Range(0, 1)]
    private float _arcadeModeDestructionPercentage = 0.5f;
    [SerializeField, Tooltip("Army Unit destruction score percentage"), Range(0, 1)]
    private float _unitKilledDestructionPercentage = 0.01f;
    [SerializeField, Tooltip("Life steal amount per unit kill in percentage"), Range(0, 1)]
    private float _lifeStealPercentagePerUnitKill = 0.025f;
    #endregion

    #region Properties
    public float NetworkViewAreaRefreshRate { get { return _networkViewAreaRefreshRate; } }

    
    /// <summary>
    /// Computed on each read. When the deduction flag is set and a progression manager exists, its
    /// RespawnTimeDeduction is subtracted from the base time, e.g. a base of 10 with a deduction of
    /// 3 gives 7. Without a progression manager the base is returned unchanged.
    /// </summary>
    public int PlayerRespawnTime
    {
        get
        {
            if (DeductRespawnTimePerObjectiveDestroyed && GameProgressionManager.Instance != null)
            {
                return _playerRespawnTime - GameProgressionManager.Instance.RespawnTimeDeduction;
            }
            return _playerRespawnTime;
        }
    }
    /// <summary>
    /// Chosen on each read from the client state: in UnitPreview the ability preview delay (default
    /// 1) applies, otherwise the army delay (default 2).
    /// </summary>
    public float ArmyUnitSpawnDelay
    {
        get
        {
            if (GameManager.ClientState == Assets.Scripts.Types.ClientStateType.UnitPreview)
            {
                return _abilityPreviewSpawnDelay;
            }

            return _armyUnitSpawnDelay;
        }
    }
    public float ArmyUnitSpawnDelayRandomPercentage { get { return _armyUnitSpawnDelayRandomPercentage; } }
    public int InitialUnitSelectionTime { get { return _initialUnitSelectionTime; } set { _initialUnitSelectionTime = value; } }
    public float DefensePointDestructionAnimationDelay { get { return _defensePointDestructionAnimationDelay; } }
    public float MonsterSpawnInputLockTime { get { return _monsterSpawnInputLockTime; } }
    /// <summary>
    /// Starts as the default formula from InternalInit. The server's formula replaces it, or it is
    /// reset to that same default when the server sends none.
    /// </summary>
    public string MonsterHealthFormula { get; private set; }
    public int ArmySpawnInvulnerabilityTime { get { return _armySpawnInvulnerabilityTime; } }

    /// <summary>
    /// InternalInit sets this to true and UpdateConfig copies it from the server.
    /// UpdatePlayerRespawnTime resets it to false unless the caller passes true.
    /// </summary>
    private bool DeductRespawnTimePerObjectiveDestroyed { get; set; }
    public int RoundOverTime { get { return _roundOverTime; } set { _roundOverTime = value; } }
    public float RoundOverDelayMonstersWon { get { return _roundOverDelayMonstersWon; } }
    public float RoundOverDelayArmyWon { get { return _roundOverDelayArmyWon; } }
    public int RoundTime { get { return _roundTime; } set { _roundTime = value; } }
    public ServerLootGoblinSettings LootGoblinSettings { get; set; }
    public float ArcadeModeDestructionPercentage { get { return _arcadeModeDestructionPercentage; } set { _arcadeModeDestructionPercentage = value; } }
    public float UnitKilledDestructionPercentage { get { return _unitKilledDestructionPercentage; } set { _unitKilledDestructionPercentage = value; } }
    public float LifeStealPercentagePerUnitKill { get { return _lifeStealPercentagePerUnitKill; } set { _lifeStealPercentagePerUnitKill = value; } }
    public Dictionary<int, string> MapsProgression { get; set; }
    public bool IsSegmentTestMode { get { return _isSegmentTestMode; } }
    public Dictionary<string, BotParameters[]> BotParameters { get; set; }
    public string[] LogBlacklist { get; private set; }
    /// <summary>
    /// Private setter, so after startup only UpdateConfig changes this.
    /// </summary>
    public int EndOfRoundTimerDuration { get { return _endOfRoundTimerDuration; } private set { _endOfRoundTimerDuration = value; } }

    [SerializeField]
    private bool _isSegmentTestMode;
    #endregion

    /// <summary>
    /// Public fields that UpdateConfig overwrites from the server. On the fallback path they keep
    /// their Inspector or default values.
    /// </summary>
    public bool RecordHeatmapInformation;
    public float HeatmapTickInterval = 5;

    public void UpdateConfig(ServerParams parameters)
    {
        // A missing parameter set or the local-meta flag takes the fallback path. That path only
        // fills maps progression and bot parameters from ServerParams.Fallback, leaves every other
        // value as it was, and does not raise ConfigUpdated.
        if (parameters == null || StaticConfigurationManager.GameServerConfiguration.UseLocalMetaVariables)
        {
            Debug.LogWarning("No parameters or using local meta variables - falling to fallback");
            MapsProgression = ServerParams.Fallback.MapsProgression;
            BotParameters = ServerParams.Fallback.BotParameters;
            return;
        }

        RoundTime = parameters.RoundTime;
        ArcadeModeDestructionPercentage = parameters.ArcadeModeDestructionPercentage;
        InitialUnitSelectionTime = parameters.UnitSelectionTime;
        RoundOverTime = parameters.RoundOverTime;

        // Writes the backing field directly because PlayerRespawnTime has no setter. The deduction
        // flag assigned below decides whether the getter subtracts from it.
        _playerRespawnTime = parameters.PlayerRespawnTime;
        MonsterHealthFormula = parameters.MonsterLifeFormula ?? "{BASE}* (({ARENA} - 1) / 10 + 1)";
        DeductRespawnTimePerObjectiveDestroyed = parameters.DeductRespawnTimePerObjectiveDestroyed;
        HeatmapTickInterval = parameters.HeatmapTickInterval;
        RecordHeatmapInformation = parameters.RecordHeatmapInformation;
        // Bot parameters fall back to ServerParams.Fallback when the server omits them. The log
        // blacklist, loot goblin settings and maps progression are taken as sent.
        BotParameters = parameters.BotParameters ?? ServerParams.Fallback.BotParameters;
        LogBlacklist = parameters.LogBlacklist;
        EndOfRoundTimerDuration = parameters.EndOfRoundTimerDuration;
        UnitKilledDestructionPercentage = parameters.UnitKilledDestructionPercentage;
        LifeStealPercentagePerUnitKill = parameters.LifeStealPercentagePerUnitKill;
        LootGoblinSettings = parameters.LootGoblin;
        MapsProgression = parameters.MapsProgression;

        // Raised last so that handlers read the fully updated values.
        ConfigUpdated.SafeInvoke(true);
    }

    /// <summary>
    /// Overrides the base respawn time outside UpdateConfig. Because the flag defaults to false, a
    /// call with one argument turns off the per-objective deduction.
    /// </summary>
    public void UpdatePlayerRespawnTime(int playerRespawnTime, bool deductRespawnTimePerObjectiveDestroyed = false)
    {
        DeductRespawnTimePerObjectiveDestroyed = deductRespawnTimePerObjectiveDestroyed;
        _playerRespawnTime = playerRespawnTime;
        Debug.Log("Updated player respawn time to " + playerRespawnTime + " - " + deductRespawnTimePerObjectiveDestroyed);
    }

    #region Singleton
    /// <summary>
    /// Runs during singleton setup, so these defaults hold until UpdateConfig or
    /// UpdatePlayerRespawnTime replaces them.
    /// </summary>
    protected override void InternalInit()
    {
        DeductRespawnTimePerObjectiveDestroyed = true;

        MonsterHealthFormula = "{BASE}* (({ARENA} - 1) / 10 + 1)";
    }

    protected override void InternalOnDestroy()
    {
    }
    #endregion
}
