/*
 * A server-only helper that creates, configures and network-spawns a unit. The spawn manager
 * resolves the final position from the unit type and an optional requested position. The unit is
 * then instantiated, placed, set up with its name, owner id and equipment, and spawned for
 * clients.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Serialization;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Utils
{
    public static class UnitSpawnUtil
    {
        public static BaseUnit SpawnUnitPrefab(UnitType type, Vector3? position, UnitEquippedItems unitEquippedItems, string name, int playerGameServerId = 0)
        {
            // Clients get null and an error log; no unit is created.
            if (!WelrenexNetworkManager.IsServer)
            {
                Debug.LogErrorFormat("Tried to call SpawnUnitPrefab from client");
                return null;
            }

            // The requested position may be null, but the returned value is read with .Value, so
            // the manager must return a position.
            position = MonoSingleton<BaseUnitSpawnManager>.instance.GetSpawnPosition(type, position);

            BaseUnit unit = GameResourceSerializationManager.InstansiateUnit(type);
            unit.transform.rotation = Quaternion.identity;
            unit.transform.position = position.Value;
            unit.Setup(name, playerGameServerId, unitEquippedItems);
            unit.name = name;

            NetworkServer.Spawn(unit.gameObject);
            unit.transform.position = position.Value;

            return unit;
        }
    }
}
