/*
 * Runs on the server in the regular client state and decides, once per round for each non-bot
 * player, whether to spawn a loot goblin tied to that player. When a player's unit spawns, a
 * chance is computed from the seconds since their last goblin and whether it was missed. A delayed
 * coroutine then places the goblin away from the monsters and notifies the owner's client through
 * a target RPC. Goblins alive at round over or when the owner disconnects are reported as missed
 * and destroyed. A kill is reported as not missed, and on success the player's login data is reset
 * and the owner's client plays the kill sound.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Serialization;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Units.Monster;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    public class LootGoblinManager : NetworkBehaviour
    {
        /// <summary>
        /// Seconds the spawned popup stays visible before it is hidden.
        /// </summary>
        private const int HIDE_LOOT_GOBLIN_SPAWNED_POPUP = 6;

        [SerializeField] private int _maxPositionFindIterations = 30;
        [SerializeField] private float _minSpawnDistance = 10.0f;
        [SerializeField] private float _maxSpawnDistance = 50.0f;
        [Range(0, 40)]
        [SerializeField] private int _minRandomSpawnDelay;
        [Range(0, 40)]
        [SerializeField] private int _maxRandomSpawnDelay;
        [SerializeField] private Vector2 _spawnBounds = new Vector2(10.0f, 10.0f);

        /// <summary>
        /// Seconds that must pass after a missed goblin before another may appear; used instead of
        /// SecondsUntilShow.
        /// </summary>
        [SerializeField]
        private int _minimumSecondsBufferAfterMiss = 120;

        [SerializeField] private AudioClip _lootGoblinSpawnedAudioClip;
        [SerializeField] private float _lootGoblinSpawnedVolume;

        [SerializeField] private AudioClip _lootGoblinKilledAudioClip;
        [SerializeField] private float _lootGoblinKilledVolume;

        /// <summary>
        /// Player ids already evaluated this round, so each player gets one spawn roll per round;
        /// cleared at round over.
        /// </summary>
        readonly System.Collections.Generic.HashSet<string> _calculatedPlayersForRound = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Goblins spawned by this manager; each goblin is removed from the list when its Destroyed
        /// event fires.
        /// </summary>
        readonly System.Collections.Generic.List<LootGoblin> _spawnedLootGoblins = new System.Collections.Generic.List<LootGoblin>();

        /// <summary>
        /// Keeps the inspector range ordered: min is clamped into 0..max, then max is raised to at
        /// least min.
        /// </summary>
        void OnValidate()
        {
            _minRandomSpawnDelay = Mathf.Clamp(_minRandomSpawnDelay, 0, _maxRandomSpawnDelay);
            _maxRandomSpawnDelay = Mathf.Clamp(_maxRandomSpawnDelay, _minRandomSpawnDelay, int.MaxValue);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();

            // Events are hooked only in the regular client state; in any other state this manager
            // does nothing on the server.
            if (GameManager.ClientState != ClientStateType.Regular)
            {
                return;
            }

            PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;
        }

        private void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
        {
            if (playerControllerServer.IsBot)
            {
                return;
            }

            playerControllerServer.UnitSpawned += OnProxyUnitSpawned;
            playerControllerServer.Disconnected += OnProxyDisconnected;
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            // Cleanup runs on RoundOver and COUNT. Every live goblin counts as missed for its
            // owner, all goblins are destroyed, and both per-round collections are cleared.
            if (gameStateType != GameStateType.RoundOver && gameStateType != GameStateType.COUNT)
            {
                return;
            }

            foreach (var spawnedLootGoblin in _spawnedLootGoblins)
            {
                if (spawnedLootGoblin.Damageable.IsAlive)
                {
                    ReportMissedLootGoblin(spawnedLootGoblin.OwnerPlayerProxy.ServerController);
                }

                Destroy(spawnedLootGoblin.gameObject);
            }

            _spawnedLootGoblins.Clear();
            _calculatedPlayersForRound.Clear();
        }

        private void OnDestroy()
        {
            PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
        }

        private void OnProxyDisconnected(PlayerControllerServer playerControllerServer)
        {
            playerControllerServer.Disconnected -= OnProxyDisconnected;
            playerControllerServer.UnitSpawned -= OnProxyUnitSpawned;
            CheckForMissedLootGoblin(playerControllerServer);
        }

        private void CheckForMissedLootGoblin(PlayerControllerServer playerControllerServer)
        {
            if (playerControllerServer.IsBot)
            {
                return;
            }

            // At most one goblin per owner is expected, because spawning skips owners that already
            // have one.
            var spawnedGoblin = _spawnedLootGoblins.FirstOrDefault(goblin => goblin.OwnerPlayerProxy == playerControllerServer.OwningProxy);

            if (spawnedGoblin == null || !spawnedGoblin.Damageable.IsAlive)
            {
                return;
            }

            ReportMissedLootGoblin(playerControllerServer);
            Destroy(spawnedGoblin.gameObject);
        }

        /// <summary>
        /// Marks the cached login response as missed, so a later check in the same session uses the
        /// miss rules, and sends the missed state to the meta server.
        /// </summary>
        private static void ReportMissedLootGoblin(PlayerControllerServer playerControllerServer)
        {
            playerControllerServer.LoginResponse.IsMissedLG = true;
            InternalMetaServerWrapper.UpdateLootGoblinState(playerControllerServer.PlayerId, playerControllerServer.SessionToken, true);
        }

        private void OnProxyUnitSpawned(PlayerControllerServer playerControllerServer, BaseUnit baseUnit)
        {
            // Bots never trigger a goblin, and neither does a spawned unit of a monster type.
            if (playerControllerServer == null || playerControllerServer.IsBot || baseUnit.Type.IsMonsterUnitType())
            {
                return;
            }

            if (_calculatedPlayersForRound.Contains(playerControllerServer.PlayerId) || _spawnedLootGoblins.Any(goblin => goblin.OwnerPlayerProxy == playerControllerServer.OwningProxy))
            {
                return;
            }

            // Recorded before the roll, so a failed roll also uses up this player's chance for the
            // round.
            _calculatedPlayersForRound.Add(playerControllerServer.PlayerId);

            var loginResponse = playerControllerServer.LoginResponse;
            // Adds the stored seconds since the last goblin to the seconds since login to give the
            // current elapsed time.
            var timeSinceLastLG = loginResponse.TimeSinceLastLG + (long) loginResponse.TimeSinceLogin.TotalSeconds;
            var didMissLootGoblin = loginResponse.IsMissedLG;

            if (!CheckShouldSpawnLootGoblin(timeSinceLastLG, didMissLootGoblin))
            {
                return;
            }

            StartCoroutine(SpawnGoblinWithDelay(playerControllerServer));
        }

        private bool CheckShouldSpawnLootGoblin(long timeSinceLastLootGoblin, bool didMissLootGoblin)
        {
            var lootGoblinSettings = GlobalConfigManager.instance.LootGoblinSettings;

            if (lootGoblinSettings == null)
            {
                Debug.LogWarning("Loot goblin settings are null!");
                return false;
            }

            // Too soon: without a miss the required wait is SecondsUntilShow from the global
            // settings; after a miss it is _minimumSecondsBufferAfterMiss.
            if ((!didMissLootGoblin && timeSinceLastLootGoblin < lootGoblinSettings.SecondsUntilShow) ||
                (didMissLootGoblin && timeSinceLastLootGoblin < _minimumSecondsBufferAfterMiss))
            {
                return false;
            }

            float lootGoblinChance;

            if (didMissLootGoblin)
            {
                lootGoblinChance = lootGoblinSettings.ChanceWhenMiss;
            }
            else
            {
                // The chance grows per whole hour since the last goblin: Chance 0.1,
                // ChanceIncreaseLevel 0.05 and 12000 s (3 h 20 min) give 0.1 + 3 × 0.05 = 0.25.
                var hoursSinceSeen = Mathf.Floor((float) System.TimeSpan.FromSeconds(timeSinceLastLootGoblin).TotalHours);
                lootGoblinChance = lootGoblinSettings.Chance + (hoursSinceSeen * lootGoblinSettings.ChanceIncreaseLevel);
            }

            // Random.value lies in 0..1 inclusive, so a chance of 1 or more always spawns, and a
            // chance of 0 spawns only when the roll is exactly 0.
            var randomValue = UnityEngine.Random.value;
            return randomValue <= lootGoblinChance;
        }

        private IEnumerator SpawnGoblinWithDelay(PlayerControllerServer playerControllerServer)
        {
            // Integer Random.Range excludes its maximum, so a delay range of 5 to 10 waits 5 to 9
            // whole seconds, and equal bounds wait exactly that many.
            yield return new WaitForSeconds(Random.Range(_minRandomSpawnDelay, _maxRandomSpawnDelay));
            SpawnLootGoblin(playerControllerServer.OwningProxy);
        }

        [Server]
        private void SpawnLootGoblin(PlayerProxy owner)
        {
            // A null owner ends the spawn before anything is instantiated.
            if (owner == null)
            {
                return;
            }

            var lootGoblinBaseUnit = GameResourceSerializationManager.InstansiateUnit(UnitType.LootGoblin);
            var lootGoblin = lootGoblinBaseUnit as LootGoblin;

            if (lootGoblin == null)
            {
                Debug.LogErrorFormat("Spawned loot goblin, but failed to cast it to LootGoblin. Type: {0}", lootGoblinBaseUnit.Type);
                Destroy(lootGoblinBaseUnit.gameObject);
                return;
            }

            var spawnPosition = GetGoblinSpawnPosition(owner, lootGoblin);

            // Null means no collision-free point was found within _maxPositionFindIterations; the
            // unit is destroyed before it is ever networked.
            if (spawnPosition == null)
            {
                Debug.LogWarning("Failed to find spawn position for loot goblin!");
                Destroy(lootGoblinBaseUnit.gameObject);
                return;
            }

            lootGoblinBaseUnit.transform.position = spawnPosition.Value;

            // The goblin is tracked before NetworkServer.Spawn, and the lambda drops it from the
            // list whenever its Destroyed event fires.
            _spawnedLootGoblins.Add(lootGoblin);
            lootGoblin.Destroyed += (damage) => _spawnedLootGoblins.Remove(lootGoblin);
            lootGoblin.Setup(owner);
            NetworkServer.Spawn(lootGoblin.gameObject);

            // A kill is detected through the DestructionCaused event of the goblin's OwningUnit;
            // the handler unsubscribes after it handles a goblin.
            lootGoblin.OwningUnit.EventHandler.DestructionCaused += EventHandlerOnDestructionCaused;
            TargetLootGoblinSpawned(owner.connectionToClient);
        }

        private void EventHandlerOnDestructionCaused(Abilities.BaseAbility baseAbility, Damageable damageable)
        {
            // A damageable that is not a LootGoblin logs an error and keeps the subscription.
            var lootGoblin = damageable.BaseUnit as LootGoblin;

            if (lootGoblin == null)
            {
                Debug.LogError("Loot goblin died, but failed to cast to LootGoblin class!");
                return;
            }

            OnLootGoblinKilled(lootGoblin);
            lootGoblin.OwningUnit.EventHandler.DestructionCaused -= EventHandlerOnDestructionCaused;
        }

        private Vector3? GetGoblinSpawnPosition(PlayerProxy owner, LootGoblin goblin)
        {
            // Starts at the owner's unit and moves away from the mean monster position by a random
            // distance between _minSpawnDistance and _maxSpawnDistance. It then searches a
            // rectangle with that point as its corner and _spawnBounds as its size.
            var spawnPosition = owner.ServerController.Unit.transform.position;

            var monsterPositions = UnitManager.MonsterUnits.Select(baseUnit => baseUnit.transform.position).ToArray();
            var averageMonsterPosition = Vector3.zero;

            foreach (var monsterPosition in monsterPositions)
            {
                averageMonsterPosition += monsterPosition;
            }

            averageMonsterPosition /= monsterPositions.Length;

            // The normalized direction from the monster centroid to the player puts the goblin on
            // the far side of the player from the monsters.
            var monsterToPlayerDirection = (owner.ServerController.Unit.transform.position - averageMonsterPosition).normalized;
            spawnPosition += monsterToPlayerDirection * Random.Range(_minSpawnDistance, _maxSpawnDistance);

            var spawnArea = new Rect(spawnPosition.ToVector2(), _spawnBounds);
            return CollisionUtil.FindCollisionFreeRandomPosition(spawnArea, goblin.GetComponent<CharacterController>().radius, maxIterations: _maxPositionFindIterations);
        }

        [TargetRpc]
        private void TargetLootGoblinSpawned(NetworkConnection ownerConnectionToClient)
        {
            // Runs only on the owner's client. It points the off-screen indicator at the first
            // LootGoblin among that client's minion units, shows the popup and plays the spawn
            // sound, each only if its manager exists.
            if (OutOfScreenIndicatorManager.instance != null)
            {
                var lootGoblin = UnitManager.MinionUnits.FirstOrDefault(unit => unit.Type == UnitType.LootGoblin);

                if (lootGoblin == null)
                {
                    Debug.LogError("Couldnt find loot goblin");
                    return;
                }

                OutOfScreenIndicatorManager.instance.BindToTarget(lootGoblin.transform);
            }

            if (GameUIManager.instance != null)
            {
                GameUIManager.instance.SetLootGoblinSpawnedPopup(true);
                StartCoroutine(DelayHideLootGblinSpawnedPopup());
            }

            if (SoundManager.instance != null)
            {
                SoundManager.instance.Play2DClip(_lootGoblinSpawnedAudioClip, _lootGoblinSpawnedVolume);
            }
        }

        private IEnumerator DelayHideLootGblinSpawnedPopup()
        {
            yield return new WaitForSeconds(HIDE_LOOT_GOBLIN_SPAWNED_POPUP);

            if (GameUIManager.instance != null)
            {
                GameUIManager.instance.SetLootGoblinSpawnedPopup(false);
            }
        }

        private void OnLootGoblinKilled(LootGoblin lootGoblin)
        {
            var owner = lootGoblin.OwnerPlayerProxy;

            // The second check also catches a Unity object that has been destroyed but whose
            // reference is not null.
            if (owner == null || !owner)
            {
                Debug.LogError("Owner of dead loot goblin is null!");
                return;
            }

            // Reports the kill as not missed; the callback acts only when both the request and its
            // response data are OK.
            InternalMetaServerWrapper.UpdateLootGoblinState(owner.ServerController.PlayerId, owner.ServerController.SessionToken, false, response =>
            {
                if (!response.IsOk || !response.ResponseData.IsOk)
                {
                    return;
                }

                owner.ServerController.LoginResponse.IsMissedLG = false;
                // Storing minus the seconds since login makes later elapsed-time sums start at the
                // kill: a kill 600 s after login stores -600, so at 900 s the elapsed time reads
                // 300 s.
                owner.ServerController.LoginResponse.TimeSinceLastLG = -(long) owner.ServerController.LoginResponse.TimeSinceLogin.TotalSeconds;

                TargetLootGoblinDied(owner.connectionToClient);
            });
        }

        [TargetRpc]
        private void TargetLootGoblinDied(NetworkConnection ownerConnectionToClient)
        {
            if (SoundManager.instance != null)
            {
                SoundManager.instance.Play2DClip(_lootGoblinKilledAudioClip, _lootGoblinKilledVolume);
            }

            Debug.Log("Loot goblin died!!!");
        }
    }
}
