/*
 * Spawns bug minions from a monster at a fixed interval on the server, keeping no more than a set
 * number alive at once. OnStartServer schedules Spawn to repeat. Each call stops the repetition if
 * the monster is gone or dead, and skips the tick while the monster is burrowed or at the cap.
 * Every minion's death lowers the live count, which lets later ticks replace it.
 */
using Assets.Scripts.Game;
using Assets.Scripts.Networking;
using Assets.Scripts.Serialization;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.Networking;

public class MonsterPassiveSpawnBugMinionAbility : NetworkBehaviour
{
    [SerializeField] [Tooltip("Maximum minions to be spawned by monster")] [Range(1, 10)]
    private int _maximumSpawnAmount = 5;

    [Tooltip("Delay time between each spawn")] [Range(0.1f, 15)] [SerializeField]
    private float _spawnDelay = 5f;

    /// <summary>
    /// The number of minions currently alive. Spawn raises it and each minion's Died handler lowers
    /// it.
    /// </summary>
    private int _currentSpawnCount;
    /// <summary>
    /// Only ever grows and is used to give each minion a distinct name.
    /// </summary>
    private int _totalSpawnCount;

    public override void OnStartServer()
    {
        base.OnStartServer();
        // The first spawn comes after one full delay, and later spawns follow every _spawnDelay
        // seconds.
        InvokeRepeating("Spawn", _spawnDelay, _spawnDelay);
    }

    private void Spawn()
    {
        var monster = GetComponent<BaseMonster>();

        if (monster == null || !monster.Damageable.IsAlive)
        {
            // Stops every pending invoke on this behaviour, so spawning never resumes for this
            // monster.
            CancelInvoke();
            return;
        }
        // Skipped ticks are not made up later. With the default cap of 5, nothing more spawns
        // until one of the five dies.
        if (monster.IsBurrowed || _currentSpawnCount >= _maximumSpawnAmount)
            return;

        var bugMinion = (BugMinion)GameResourceSerializationManager.InstansiateUnit(UnitType.BugMinion);
        _currentSpawnCount++;
        _totalSpawnCount++;

        // The minion is parented, positioned and registered with the monster before
        // NetworkServer.Spawn sends it to clients.
        bugMinion.SetParent(monster);
        bugMinion.transform.position = monster.transform.position;
        bugMinion.Damageable.Died += damageable => _currentSpawnCount -= 1;

        bugMinion.name = "Bug Minion " + _totalSpawnCount;
        monster.MinionCreated(bugMinion);
        NetworkServer.Spawn(bugMinion.gameObject);
    }

    //generated method, do not use.
    private void UNetVersion()
    {
    }

    /// <summary>
    /// Nothing is written or read for this behaviour, so none of its state reaches clients.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return default;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
