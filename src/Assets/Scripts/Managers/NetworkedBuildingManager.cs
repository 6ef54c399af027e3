/*
 * Gives each building a ushort index so the server and clients can refer to the same building, and
 * replays the server's building damage and deaths on clients. Indices come from a counter that
 * RegisterBuilding increments, so peers agree on an index only if they register buildings in the
 * same order, with a client's counter starting from the offset it is given. On the server,
 * Damageable events lead to the Notify methods, which record deaths and send RPCs. Clients apply
 * these through TryDamageBuilding and TryKillBuilding, hold kills that arrive before the segment
 * spawns, and kill the recorded dead buildings when they log in. A second part keeps category
 * lists of buildings and prunes them when a building dies.
 */
using System.Collections.Generic;
using Assets.Scripts.Bonus;
using Assets.Scripts.StateMachine;
using Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
    public class NetworkedBuildingManager : NetworkBehaviour
    {
        /// <summary>
        /// Holds the last index given out; because it starts at 0 and is pre-incremented, the first
        /// registered building gets 1.
        /// </summary>
        public ushort CurrentBuildingIndex { get; private set; }
        public static NetworkedBuildingManager Instance { get; private set; }

        /// <summary>
        /// These four lists are filled by the influence mask region below and are open to any
        /// caller.
        /// </summary>
        public readonly List<Building> DefensePoints = new List<Building>();
        public readonly List<Building> HealthBuildings = new List<Building>();
        public readonly List<Building> BuildingsWithDestructionValue = new List<Building>();
        public readonly List<Building> HeroBuildings = new List<Building>();

        /// <summary>
        /// Server-side record of every building index that died while the game was running; a
        /// client that logs in receives it through GetDeadBuildingsIndexArray.
        /// </summary>
        private readonly List<ushort> _deadBuildingsIndexList = new List<ushort>();
        /// <summary>
        /// Maps a building to its index; the dictionary on the next line holds the reverse mapping,
        /// and RegisterBuilding fills both together.
        /// </summary>
        private readonly Dictionary<Building, ushort> _indexToBuildingsDictionary = new Dictionary<Building, ushort>();
        private readonly Dictionary<ushort, Building> _buildingToIndexDictionary = new Dictionary<ushort, Building>();
        /// <summary>
        /// Client-side queue of kill RPCs that arrived while the segment was not spawned.
        /// </summary>
        private readonly List<ushort> _deadBuildingsAwaitingDestructionIndexList = new List<ushort>();

        /// <summary>
        /// On a client, indices at or below this value are ignored by the login kill pass.
        /// </summary>
        private ushort _clientBuildingIndexOffset = 0;

        private void Awake()
        {
            if (Instance != null
                && Instance != this)
            {
                // Only the duplicate component is destroyed, not its GameObject.
                Destroy(this);
                return;
            }

            Instance = this;
        }

        public void Cleanup()
        {
            CurrentBuildingIndex = 0;
            _clientBuildingIndexOffset = 0;
            
            _buildingToIndexDictionary.Clear();
            _indexToBuildingsDictionary.Clear();
            // The public category lists are not cleared here.
            _deadBuildingsIndexList.Clear();
            _deadBuildingsAwaitingDestructionIndexList.Clear();
        }

        public Building GetBuilding(ushort index)
        {
            Building building;
            // An unknown index leaves building null, and IsClientBuildingAlive then rejects it.
            _buildingToIndexDictionary.TryGetValue(index, out building);
            return building;
        }

        public ushort GetBuildingIndex(Building building)
        {
            // The indexer throws KeyNotFoundException for a building that was never registered.
            return _indexToBuildingsDictionary[building];
        }

        public void RegisterBuilding(Building building)
        {
            ++CurrentBuildingIndex;

            // A building registered twice throws here, after the counter has already advanced.
            _indexToBuildingsDictionary.Add(building, CurrentBuildingIndex);
            _buildingToIndexDictionary.Add(CurrentBuildingIndex, building);            

            // Clients only record the index mapping; only the server subscribes to building
            // events.
            if (!isServer) return;

            building.Damageable.Died += OnServerBuildingDied;

            // A building with a life amount of 1 or less has only its death relayed, because any
            // hit that counts is fatal.
            if (building.Damageable.DynamicLifeAmount.Amount > 1)
            {
                building.Damageable.Damaged += OnServerBuildingDamaged;
            }
        }

        [Client]
        public void SetClientBuildingIndexOffset(ushort buildingIndexOffset)
        {
            // With an offset of 40, the next RegisterBuilding on this client assigns 41.
            CurrentBuildingIndex = buildingIndexOffset;
            _clientBuildingIndexOffset = buildingIndexOffset;
        }

        [Client]
        private bool IsClientBuildingAlive(Building building)
        {
            if (building == null)
            {
                Debug.LogError("Building is null");
                return false;
            }

            if (building.Damageable == null)
            {
                Debug.LogErrorFormat("No Damageable found on the supplied building index: {0}", building);
                return false;
            }

            // Inactive or already dead buildings count as dead, so a repeated or late RPC does not
            // damage or kill them again.
            if (!building.gameObject.activeSelf
                || !building.Damageable.IsAlive)
            {
                return false;
            }

            return true;
        }

        [Client]
        private void TryDamageBuilding(ushort buildingIndex, float newLifeRatio)
        {
            var building = GetBuilding(buildingIndex);

            if (!IsClientBuildingAlive(building)) return;

            // The server sends an absolute ratio, and the client turns it into relative damage.
            // With a local ratio of 0.8 and a server ratio of 0.5, it deals 0.3.
            var ratioToDeal = building.Damageable.LifeRatio - newLifeRatio;

            building.Damageable.DamageRelative(ratioToDeal);
        }

        [Client]
        private void TryKillBuilding(ushort buildingIndex)
        {
            var building = GetBuilding(buildingIndex);

            if (!IsClientBuildingAlive(building)) return;

            building.Damageable.Kill(false);
        }

        [Client]
        public void DestroyClientBuildingsOnLogin(ushort[] deadBuildingsIndexArray)
        {
            // A host is the server and already applied these deaths itself.
            if (isServer
                || !CobraStateMachine.Instance.GameState.IsRunningState())
            {
                return;
            }

            foreach (var buildingIndex in deadBuildingsIndexArray)
            {
                // With an offset of 40, a dead index of 12 is skipped and a dead index of 41 is
                // killed.
                if (buildingIndex <= _clientBuildingIndexOffset)
                {
                    continue;
                }

                TryKillBuilding(buildingIndex);
            }

            // Kills queued while the segment was loading are applied here too.
            TryDestroyBuildingsAwaitingDestruction();
        }

        [Client]
        public void TryDestroyBuildingsAwaitingDestruction()
        {
            if (isServer
                || !CobraStateMachine.Instance.GameState.IsRunningState()
                || _deadBuildingsAwaitingDestructionIndexList.Count == 0)
            {
                // The queue is also cleared on an early return, so on a host or outside the
                // running state any queued kills are discarded rather than kept.
                _deadBuildingsAwaitingDestructionIndexList.Clear();
                return;
            }

            foreach (var buildingIndex in _deadBuildingsAwaitingDestructionIndexList)
            {
                TryKillBuilding(buildingIndex);
            }

            _deadBuildingsAwaitingDestructionIndexList.Clear();
        }

        [ClientRpc(channel = 4)]
        private void RpcKillBuilding(ushort buildingIndex)
        {
            if (isServer
                || !CobraStateMachine.Instance.GameState.IsRunningState())
            {
                return;
            }

            // Kills are queued until the segment spawns; damage that arrives before then is
            // dropped (see RpcDamageBuilding).
            if (!SegmentManager.IsSegmentSpawned)
            {
                _deadBuildingsAwaitingDestructionIndexList.Add(buildingIndex);
                return;
            }

            TryKillBuilding(buildingIndex);
        }

        [ClientRpc(channel = 4)]
        private void RpcDamageBuilding(ushort buildingIndex, float newLifeRatio)
        {
            if (isServer
                || !CobraStateMachine.Instance.GameState.IsRunningState()
                || !SegmentManager.IsSegmentSpawned)
            {
                return;
            }

            TryDamageBuilding(buildingIndex, newLifeRatio);
        }

        [Server]
        private void OnServerBuildingDamaged(Damageable damageable)
        {
            if (damageable == null
                || damageable.Building == null)
            {
                return;
            }

            var building = damageable.Building;
            var newLifeRatio = damageable.LifeRatio;

            // The ratio is read after the damage has been applied, so clients receive the
            // building's new state.
            NotifyBuildingDamaged(building, newLifeRatio);
        }

        [Server]
        private void OnServerBuildingDied(Damageable damageable)
        {
            if (damageable == null
                || damageable.Building == null)
            {
                return;
            }

            var building = damageable.Building;

            // Notifying happens before unsubscribing; unsubscribing stops later events from this
            // Damageable from being sent again.
            NotifyBuildingDestroyed(building);

            damageable.Damaged -= OnServerBuildingDamaged;
            damageable.Died -= OnServerBuildingDied;
        }

        [Server]
        private void NotifyBuildingDamaged(Building building, float newLifeRatio)
        {
            // Damage is not sent for a building that is no longer alive; its Died event sends the
            // kill instead.
            if (!CobraStateMachine.Instance.GameState.IsRunningState()
                || !building.Damageable.IsAlive)
            {
                return;
            }

            var buildingIndex = GetBuildingIndex(building);

            RpcDamageBuilding(buildingIndex, newLifeRatio);
        }

        [Server]
        private void NotifyBuildingDestroyed(Building building)
        {
            // Deaths outside the running state are neither recorded for joining clients nor sent.
            if (!CobraStateMachine.Instance.GameState.IsRunningState())
            {
                return;
            }

            var buildingIndex = GetBuildingIndex(building);

            _deadBuildingsIndexList.Add(buildingIndex);

            RpcKillBuilding(buildingIndex);
        }

        [Server]
        public ushort[] GetDeadBuildingsIndexArray()
        {
            // Returns a copy, so later deaths do not change an array already handed out.
            return _deadBuildingsIndexList.ToArray();
        }

        #region Influence Masks

        /// <summary>
        /// A building can be in several lists at once: destruction value, hero, and either defense
        /// points or health buildings. A DefensePoint component takes precedence over HealthBonus.
        /// </summary>
        public void RegisterBuildingForInfluenceMaskManager(Building building)
        {
            if (building == null)
            {
                return;
            }

            RegisterBuildingsWithDestructionValue(building);
            RegisterHeroBuildings(building);

            // register defense points
            if (building.GetComponent<DefensePoint>() != null)
            {
                DefensePoints.Add(building);
                // This lambda cannot be unsubscribed later; if the building was already removed,
                // the Remove call on death simply finds nothing.
                building.Damageable.Died += damageable => DefensePoints.Remove(building);
            }
            // register health buildings
            else if (building.GetComponent<HealthBonus>() != null)
            {
                HealthBuildings.Add(building);
                building.Damageable.Died += damageable => HealthBuildings.Remove(building);
            }
        }

        private void RegisterHeroBuildings(Building building)
        {
            // A Hero building also has a destruction value other than None, so it is in
            // BuildingsWithDestructionValue too.
            if (building.DestructionValueType == DestructionValueType.Hero)
            {
                HeroBuildings.Add(building);
                building.Damageable.Died += damageable => HeroBuildings.Remove(building);
            }
        }

        private void RegisterBuildingsWithDestructionValue(Building building)
        {
            if (building.DestructionValueType != DestructionValueType.None)
            {
                BuildingsWithDestructionValue.Add(building);
                building.Damageable.Died += damageable => BuildingsWithDestructionValue.Remove(building);
            }
        }

        /// <summary>
        /// Repeats the registration checks in the same order, so each list the building was added
        /// to is emptied of it; the Died handlers stay attached.
        /// </summary>
        public void RemoveBuildingForInfluenceMaskManager(Building building)
        {
            if (building == null)
            {
                return;
            }

            if (building.DestructionValueType != DestructionValueType.None)
            {
                BuildingsWithDestructionValue.Remove(building);
            }

            if (building.DestructionValueType == DestructionValueType.Hero)
            {
                HeroBuildings.Remove(building);
            }

            // Uses Unity's implicit bool conversion, which is false for a missing or destroyed
            // component.
            if (building.GetComponent<DefensePoint>())
            {
                DefensePoints.Remove(building);
            }
            else if (building.GetComponent<HealthBonus>())
            {
                HealthBuildings.Remove(building);
            }
        }

        #endregion
    }
}
