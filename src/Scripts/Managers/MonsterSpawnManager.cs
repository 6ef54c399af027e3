/*
 * Decides which players join the monster team, tracks the units they spawn and reacts when those
 * units die, running mostly on the server. SetupMonsterSelections first takes queued forced
 * players, then fills the remaining slots through MonsterLongestTimeSelectionManager and stores
 * the chosen controllers. RegisterMonsterSpawn then hooks each spawned unit's Died event, which
 * leads through OnMonsterDiedServer to MonsterDiedServer; that method either reaches
 * AllMonstersDied or raises MonsterDiedOnServer. The queries and bulk actions read
 * UnitManager.MonsterUnits, and most of them log a warning and return a default value when no
 * server is active. One instance is kept in a static field that Awake sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.Interfaces;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Units;
using JetBrains.Annotations;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;

public class MonsterSpawnManager : NetworkBehaviour
{
    /// <summary>
    /// Read by GetLastDeadOrAliveMonsterPosition as the fallback when no monster is alive; this
    /// class only reads it and never assigns it.
    /// </summary>
    public static Vector3 LastMonsterDiedPosition;

    private static MonsterSpawnManager _instance;
    /// <summary>
    /// Static so the static OverrideMonsterAmount can set it without an instance; while it equals
    /// DONT_OVERRIDE (-1), MonsterAmount falls back to the serialized _monsterAmount.
    /// </summary>
    private static int _monsterAmountOverride = DONT_OVERRIDE;
    private const int DONT_OVERRIDE = -1;
    /// <summary>
    /// Raised by MonsterDiedServer only when a monster dies while at least one other monster is
    /// still alive; OnDestroy clears it.
    /// </summary>
    public event Action<UnitType> MonsterDiedOnServer;
    
    /// <summary>
    /// Rebuilt by SetupMonsterSelections and emptied by ClearMonsters; the property hands out this
    /// same list instance, not a copy.
    /// </summary>
    private readonly List<PlayerControllerServer> _allMonsterPlayerControllersServer = new List<PlayerControllerServer>();
    public List<PlayerControllerServer> AllMonsterPlayerControllersServer => _allMonsterPlayerControllersServer;
    
    /// <summary>
    /// Queue of players forced onto the monster team: MonsterOverride appends without duplicates
    /// and SetupMonsterSelections takes from the front, so entries it does not use stay queued for
    /// the next selection.
    /// </summary>
    private List<PlayerControllerServer> _monsterOverride = new List<PlayerControllerServer>();

    [Range(0,1),SerializeField, Tooltip("Amount of health to spawn a revived monster with")]
    private float _revivedMonsterRelativeHealth = 0.25f;

    [SerializeField]
    private float _revivedMonsterSpawnOffset = 10f;

    [SerializeField, Tooltip("The minimum distance between the monster and the defense point we need to consider teleporting that monster")]
    private float _minimumDistanceFromDefensePointForTeleport = 5f;
    
    [Range(1, 4), SerializeField, Tooltip("The amount of monsters to spawn")]
    private int _monsterAmount = 2;

    public static MonsterSpawnManager Instance => _instance;

    /// <summary>
    /// Example: after OverrideMonsterAmount(3) this returns 3 whatever the inspector value is;
    /// after OverrideMonsterAmount(-1) it returns _monsterAmount again. The override is not held to
    /// the 1–4 range.
    /// </summary>
    public int MonsterAmount
    {
        get
        {
            if (_monsterAmountOverride != DONT_OVERRIDE) 
                return _monsterAmountOverride;

            return _monsterAmount;
        }
    }

    /// <summary>
    /// The first instance wins; a later one removes only this component, not its GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }

        _instance = this;
    }

    public void MonsterOverride(PlayerControllerServer playerControllerServer)
    {
        if (!_monsterOverride.Contains(playerControllerServer)) _monsterOverride.Add(playerControllerServer);}

    /// <summary>
    /// Example: monsterAmount 2 with three queued overrides takes the first two, leaves one queued
    /// and asks the selection manager for nobody. Example: monsterAmount 3 with one override takes
    /// it and asks for 3 - 1 = 2 more. The remaining count uses overrideCount from before the queue
    /// is drained.
    /// </summary>
    public void SetupMonsterSelections(int monsterAmount, List<PlayerControllerServer> allPlayers)
    {
        _allMonsterPlayerControllersServer.Clear();
        
        // Drops destroyed or null controllers first, so they cannot take a monster slot.
        _monsterOverride.RemoveAll(controller => controller == null);
        int overrideCount = _monsterOverride.Count;
        List<PlayerControllerServer> monsterSelection = new List<PlayerControllerServer>();
        if (overrideCount > 0)
        {
            int toSpawnCount = Mathf.Min(overrideCount, monsterAmount);
            for (int i = 0; i < toSpawnCount; i++)
            {
                if (i >= monsterAmount) break;
                monsterSelection.Add(_monsterOverride[0]);
                _monsterOverride.RemoveAt(0);
            }
        }
        if (monsterAmount - overrideCount > 0)
        {
            // This path always uses the longest-time strategy; the weighted random selector is not
            // used here.
            IMonsterSelectionManager monsterSelectionManager = new MonsterLongestTimeSelectionManager();
            monsterSelection.AddRange(monsterSelectionManager.SelectNewMonsters(monsterAmount - overrideCount, allPlayers));
        }

        var serverMonstersCount = 0;
        foreach (PlayerControllerServer playerController in allPlayers)
        {
            // Every player in allPlayers has the flag overwritten, so a player who was a monster
            // last time and was not picked now is reset to false. A selected controller that is
            // not in allPlayers is never flagged or stored.
            playerController.UnitSelectionControllerServer.IsSelectingMonster = monsterSelection.Contains(playerController);
            if (playerController.UnitSelectionControllerServer.IsSelectingMonster)
            {
                Debug.LogFormat("Setting player {0} as monster", playerController.PlayerName);
                // Random.Range with int arguments excludes its upper bound, so the index always
                // falls inside SelectableMonsterUnitTypes.
                playerController.UnitSelectionControllerServer.SetAutoSelectMonsterType(
                    UnitSelectionManager.SelectableMonsterUnitTypes[UnityEngine.Random.Range(0, UnitSelectionManager.SelectableMonsterUnitTypes.Length)]);
                serverMonstersCount++;
                _allMonsterPlayerControllersServer.Add(playerController);
            }
        }
    }

    public static void OverrideMonsterAmount(int amount) { _monsterAmountOverride = amount; }
    
    /// <summary>
    /// Has no server guard, so it can run anywhere; null entries and units without a Damageable are
    /// not counted.
    /// </summary>
    public int CountAliveMonsters()
    {
        var monstersAliveCount = 0;
        List<BaseUnit> monsterUnits = UnitManager.MonsterUnits;
        for (var i = 0; i < monsterUnits.Count; i++)
        {
            if (monsterUnits[i] == null) continue;
            if (monsterUnits[i].Damageable == null) continue;
            if (monsterUnits[i].Damageable.IsAlive)
            {
                monstersAliveCount++;
            }
        }

        return monstersAliveCount;
    }

        /// <summary>
        /// The alive flag selects the filter: true keeps living monsters and false keeps dead ones.
        /// Without an active server this returns null, not an empty list.
        /// </summary>
        [Server]
    public List<BaseMonster> GetDeadOrAliveMonsters(bool alive)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Collections.Generic.List`1<BaseMonster> MonsterSpawnManager::GetDeadOrAliveMonsters(System.Boolean)' called on client");
            return default(List<BaseMonster>);
        }
        var monsters = new List<BaseMonster>();

        if (UnitManager.MonsterUnits.Count == 0) return monsters;
        foreach (BaseUnit monster in UnitManager.MonsterUnits)
        {
            if(monster == null || monster.gameObject == null || monster.Damageable == null || monster.Damageable.IsAlive != alive)
                continue;
            monsters.Add(monster as BaseMonster);
        }

        return monsters;
    }

        [Server]
    private void AllMonstersDied()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::AllMonstersDied()' called on client");
            return;
        }
        // The message is logged only while the state machine is in a running state.
        if (!CobraStateMachine.Instance.GameState.IsRunningState()) return;

        Debug.Log("All monsters died!");
    }


    [UsedImplicitly]
    [Server]
    public void RegisterMonsterSpawn(PlayerControllerServer monsterPlayerControllerServer)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::RegisterMonsterSpawn(Assets.Scripts.Player.Controller.PlayerControllerServer)' called on client");
            return;
        }
        // Reading connectionToClient serves as a connectivity probe: if the read throws, the error
        // is logged and the unit is killed without a flag. Registration then still continues
        // below.
        try
        {
            var _ = monsterPlayerControllerServer.connectionToClient;
        }
        catch (Exception e)
        {
            Debug.LogError($"Had a disconnected player remain on monster spawn! Trying again..\n{e}");
            monsterPlayerControllerServer.Unit.Damageable.Kill(false);
        }

        var monsterUnit = (BaseMonster) monsterPlayerControllerServer.Unit;
        // This subscription is the only route from a unit's death into MonsterDiedServer; each
        // call for the same unit adds another handler.
        monsterUnit.Damageable.Died += OnMonsterDiedServer;
        monsterPlayerControllerServer.UnitSelectionControllerServer.TrySendGameStartingMessage(monsterPlayerControllerServer.Unit.Type);
    }
    
    private void OnMonsterDiedServer(Damageable damageable)
    {
        Debug.LogFormat("Monster Died, Monster Player Name: {0}, Monster Type: {1}", damageable.BaseUnit.PlayerName,
            damageable.BaseUnit.Type);
        
        MonsterDiedServer((BaseMonster)damageable.BaseUnit);
    }

    /// <summary>
    /// Returns false unless at least one monster is dead and at least one is alive. Each dead
    /// monster's object is destroyed and replaced by a freshly spawned unit. All replacements share
    /// one spot: revivePosition (0,0,0) with an offset of 10 gives (-10,0,0). Each then starts at
    /// _revivedMonsterRelativeHealth of its health.
    /// </summary>
    [Server]
    public bool TryReviveMonsters(Vector3 revivePosition)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Boolean MonsterSpawnManager::TryReviveMonsters(UnityEngine.Vector3)' called on client");
            return false;
        }

        List<BaseMonster> deadMonsters = GetDeadOrAliveMonsters(false);
        List<BaseMonster> aliveMonsters = GetDeadOrAliveMonsters(true);
        
        if(deadMonsters.Count == 0 || aliveMonsters.Count == 0) return false;
        for (var i = 0; i < deadMonsters.Count; i++)
        {
            // The loadout is read before the old object is destroyed, so the new unit can be
            // spawned with the same equipment.
            UnitEquippedItems deadMonsterEquippedItems = deadMonsters[i].PlayerController.ServerController.UnitSelectionControllerServer.LastChosenUnitData;
            NetworkServer.Destroy(deadMonsters[i].gameObject);
            var newMonster = (BaseMonster)deadMonsters[i].PlayerController.ServerController.SpawnUnit(deadMonsterEquippedItems, revivePosition + Vector3.left * _revivedMonsterSpawnOffset);

            newMonster.GetComponent<MonsterDynamicLife>().SetRevivedMonsterRelativeHealth(_revivedMonsterRelativeHealth);
        }

        return true;
    }

    [Server]
    public void TryTeleportAliveMonstersToDefensePoint(Vector3 teleportPosition)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::TryTeleportAliveMonstersToDefensePoint(UnityEngine.Vector3)' called on client");
            return;
        }

        List<BaseMonster> allAliveMonsters = GetDeadOrAliveMonsters(true);
        if (allAliveMonsters.IsNullOrEmpty())
        {
            return;
        }

        // Offsets grow per teleported monster. With an offset of 10, three distant monsters land
        // 10, 20 and 30 units left of teleportPosition. Monsters closer than the minimum distance
        // are skipped and use up no slot.
        float monsterOffset = _revivedMonsterSpawnOffset;
        foreach (var aliveMonster in allAliveMonsters)
        {
            // Only teleport monsters that are far enough from the defense point
            if(Vector3.Distance(aliveMonster.transform.position, teleportPosition ) < _minimumDistanceFromDefensePointForTeleport)
                continue;

            aliveMonster.transform.position = teleportPosition + Vector3.left * monsterOffset;
            monsterOffset += _revivedMonsterSpawnOffset;
        }
    }

    /// <summary>
    /// Applies only to monsters that are alive at the moment of the call.
    /// </summary>
    [Server]
    public void SetAliveMonstersInvulnerable(bool isInvunerable)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::SetAliveMonstersInvulnerable(System.Boolean)' called on client");
            return;
        }

        List<BaseMonster> allAliveMonsters = GetDeadOrAliveMonsters(true);
        if (allAliveMonsters == null)
            return;

        foreach (BaseMonster baseMonster in allAliveMonsters)
        {
            Damageable monsterDamageable = baseMonster.Damageable;
            if (monsterDamageable == null)
                continue;

            monsterDamageable.SetInvulnerability(isInvunerable);
        }
    }

    [Server]
    public void HandleMonsterHealthReward()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::HandleMonsterHealthReward()' called on client");
            return;
        }

        List<BaseMonster> allAliveMonsters = GetDeadOrAliveMonsters(true);
        if (allAliveMonsters == null)
            return;

        foreach (BaseMonster monster in allAliveMonsters)
        {
            // The heal percent is read again for each monster from DynamicVariableManager and
            // applied relative to that monster's health.
            monster.Damageable.HealRelative(MonoSingleton<DynamicVariableManager>.instance.GetSegmentEndMonsterHealPercent());
        }
    }

    /// <summary>
    /// Clears only the controller list; the spawned units and the override queue are left
    /// untouched.
    /// </summary>
    [Server]
    public void ClearMonsters()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::ClearMonsters()' called on client");
            return;
        }
        _allMonsterPlayerControllersServer.Clear();
    }

    [Server]
    private void MonsterDiedServer(BaseMonster monster)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterSpawnManager::MonsterDiedServer(BaseMonster)' called on client");
            return;
        }
        // When no monster is left alive, the event is not raised and AllMonstersDied runs instead.
        if (CountAliveMonsters() == 0)
        {
            AllMonstersDied();
            return;
        }

        MonsterDiedOnServer?.SafeInvoke(monster.Type);

        // A second scan returns as soon as any monster unit is alive. Falling through means the
        // count and this scan disagree, so the state is logged as an error before AllMonstersDied.
        for (var i = 0; i < UnitManager.MonsterUnits.Count; i++)
        {
            if (UnitManager.MonsterUnits[i].Damageable != null && UnitManager.MonsterUnits[i].Damageable.IsAlive)
            {
                return;
            }
        }

        Debug.LogErrorFormat(
            "All monsters are dead but game data is corrupted: allMonsters = {0}, aliveMonsters = {1}, monsterUnits = {2}",
            _allMonsterPlayerControllersServer.Count, CountAliveMonsters(), UnitManager.MonsterUnits);
        AllMonstersDied();
    }

    /// <summary>
    /// Picks the living monster with the lowest x position. Example: x values 3, -2 and 7 give the
    /// monster at -2. The -1 seed never acts as a bound, because the first non-null monster always
    /// replaces it.
    /// </summary>
    [Server]
    public BaseMonster GetFarthestBehindMonsterServer()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetFarthestBehindMonsterServer()' called on client");
            return default(BaseMonster);
        }
        List<BaseMonster> monsters = GetDeadOrAliveMonsters(true);
        if (monsters == null || monsters.Count == 0)
        {
            return null;
        }

        if (monsters.Count == 1)
        {
            return monsters[0];
        }

        var monsterMinYPosition = -1f;
        BaseMonster monsterToReturn = null;
        foreach (BaseMonster monster in monsters)
        {
            if(monster == null || monster.transform == null)
                continue;
            if (monsterToReturn == null || monster.transform.position.x < monsterMinYPosition)
            {
                monsterMinYPosition = monster.transform.position.x;
                monsterToReturn = monster;
            }
        }

        return monsterToReturn;
    }

    /// <summary>
    /// Picks the living monster with the highest x position. Example: x values 3, -2 and 7 give the
    /// monster at 7. A single living monster is returned without comparison.
    /// </summary>
    [Server]
    public BaseMonster GetMostAdvancedMonsterServer()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetMostAdvancedMonsterServer()' called on client");
            return default(BaseMonster);
        }
        List<BaseMonster> monsters = GetDeadOrAliveMonsters(true);
        if (monsters == null || monsters.Count == 0)
        {
            return null;
        }

        if (monsters.Count == 1)
        {
            return monsters[0];
        }

        var monsterMaxYPosition = -1f;
        BaseMonster monsterToReturn = null;
        foreach (BaseMonster monster in monsters)
        {
            if(monster == null || monster.transform == null)
                continue;
            if (monsterToReturn == null || monster.transform.position.x > monsterMaxYPosition)
            {
                monsterMaxYPosition = monster.transform.position.x;
                monsterToReturn = monster;
            }
        }

        return monsterToReturn;
    }

    /// <summary>
    /// Returns null when no monster is alive; the int Random.Range excludes its upper bound, so any
    /// living monster can be picked.
    /// </summary>
    [Server]
    public BaseMonster GetRandomMonsterServer()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'BaseMonster MonsterSpawnManager::GetRandomMonsterServer()' called on client");
            return default(BaseMonster);
        }
        List<BaseMonster> monsters = GetDeadOrAliveMonsters(true);
        if (monsters.Count == 0)
        {
            return null;
        }

        return monsters[UnityEngine.Random.Range(0, monsters.Count)];
    }

    /// <summary>
    /// Drops all subscribers to MonsterDiedOnServer when the component is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        MonsterDiedOnServer = null;
    }

    /// <summary>
    /// Returns the position of the first living unit in MonsterUnits order, else
    /// LastMonsterDiedPosition. Damageable is tested with Unity's object truthiness.
    /// </summary>
    [Client]
    public static Vector3 GetLastDeadOrAliveMonsterPosition()
    {
        if (!NetworkClient.active)
        {
            UnityEngine.Debug.LogWarning("[Client] function 'UnityEngine.Vector3 MonsterSpawnManager::GetLastDeadOrAliveMonsterPosition()' called on server");
            return default(Vector3);
        }
        List<BaseUnit> monsters = UnitManager.MonsterUnits;
        BaseUnit aliveMonster = monsters.FirstOrDefault(monster => monster.Damageable && monster.Damageable.IsAlive);
        return aliveMonster != null ? aliveMonster.transform.position : LastMonsterDiedPosition;
    }


    /// <summary>
    /// No alive filter is applied, so dead units can be returned. Units are ordered by squared
    /// distance, which keeps the same order as true distance without a square root. Returns null
    /// when the list is empty.
    /// </summary>
    public static BaseUnit GetClosestMonster(Vector3 position)
    {
        if (UnitManager.MonsterUnits.Count == 0)
        {
            return null;
        }

        var sortedBaseUnits = UnitManager.MonsterUnits.OrderBy(x => 
            (x.transform.position - position).sqrMagnitude).ToList();
        return sortedBaseUnits.First();
    }
}
