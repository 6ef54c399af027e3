/*
 * On each client, spawns fleeing citizens around buildings that are destroyed on screen.
 * OnStartClient builds one pool per prefab and hooks the global building-destroyed event, and
 * OnDestroy unhooks it. For each destroyed building, a random roll, a camera visibility check and
 * the search for the nearest living monster decide whether citizens appear and what they flee
 * from. A random count of citizens is then taken from randomly chosen pools, placed within a flat
 * radius of the building and told to run from that monster.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.FX
{
    public class CitizenGenerator : NetworkBehaviour
    {
        [SerializeField]
        private Citizen[] _citizenPrefabs;
        private ObjectPool<Citizen>[] _citizenPools;

        [SerializeField][Range(0f, 1f)]
        [Tooltip("The chances citizens will be spawned if a building is destroyed")]
        private float _buildingDestructionCitizenGenerationChance = 0.2f;
        [Tooltip("The minimum amount of citizens to generate")]
        [SerializeField]
        [Range(1, 5)]
        private int _minimumCitizensGenerated = 1;
        [Tooltip("The maximum amount of citizens to generate")]
        [SerializeField]
        [Range(1, 5)]
        private int _maximumCitizensGenerated = 5;
        [Tooltip("The maximum distance from destroyed building to generate citizens")]
        [SerializeField]
        [Range(1, 5)]
        private int _maximumDistanceFromBuilding = 5;

        private const int INITIAL_POOL_SIZE = 10;

        public override void OnStartClient()
        {
            base.OnStartClient();
            InitializePools();
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            // Removing the handler before adding it keeps a single subscription if OnStartClient
            // runs more than once.
            Building.BuildingDestroyedOnClientGlobally -= TrySpawnCitizensOnBuildingDestruction;
            Building.BuildingDestroyedOnClientGlobally += TrySpawnCitizensOnBuildingDestruction;
        }

        private void InitializePools()
        {
            // Pool i serves prefab i, and SpawnCitizens picks both by the same index.
            _citizenPools = new ObjectPool<Citizen>[_citizenPrefabs.Length];
            for (int i = 0; i < _citizenPools.Length; i++)
                _citizenPools[i] = ObjectPool<Citizen>.GetOrCreatePool(_citizenPrefabs[i], INITIAL_POOL_SIZE);
        }

        private void OnDestroy()
        {
            UnsubscribeFromEvents();
        }

        private void UnsubscribeFromEvents()
        {
            Building.BuildingDestroyedOnClientGlobally -= TrySpawnCitizensOnBuildingDestruction;
        }

        private void TrySpawnCitizensOnBuildingDestruction(Building building)
        {
            // Random.value lies in [0, 1], so with a chance of 0.2 about four in five destructions
            // spawn nothing.
            if(Random.value > _buildingDestructionCitizenGenerationChance)
                return;

            if (!Camera.main.AreBoundsVisible(building.Collider.bounds))
                return;

            BaseUnit closetMonster = FindClosestMonsterToBuilding(building);
            if (closetMonster == null)
                return;

            // The integer overload excludes its maximum, hence the + 1: the defaults give 1 to 5
            // citizens.
            int spawnCount = Random.Range(_minimumCitizensGenerated, _maximumCitizensGenerated + 1);
            SpawnCitizens(building, spawnCount, closetMonster);
        }

        private void SpawnCitizens(Building building, int spawnCount, BaseUnit closetMonster)
        {
            for (int i = 0; i < spawnCount; i++)
            {
                // Zeroing y keeps each citizen at the building's height, offset horizontally by at
                // most _maximumDistanceFromBuilding.
                Vector3 randomInCirclePosition = Random.insideUnitSphere * _maximumDistanceFromBuilding;
                randomInCirclePosition.y = 0;

                int prefab = Random.Range(0, _citizenPrefabs.Length);
                Citizen citizen = _citizenPools[prefab].Get();
                citizen.transform.position = building.transform.position + randomInCirclePosition;
                citizen.RunFrom(closetMonster.transform);
            }
        }

        private static BaseUnit FindClosestMonsterToBuilding(Building building)
        {
            BaseUnit closestMonster = null;
            // Starting at 0 does no harm because the null check lets the first living monster win.
            // Null is returned when no monster is alive.
            float closestDistance = 0;
            foreach (BaseUnit unit in UnitManager.MonsterUnits)
            {
                if(!unit.Damageable.IsAlive)
                    continue;

                float distance = Vector3.Distance(unit.transform.position, building.transform.position);
                if (closestMonster == null || closestDistance > distance)
                {
                    closestMonster = unit;
                    closestDistance = distance;
                }
            }

            return closestMonster;
        }
    }
}
