/*
 * Spawns like an artillery spawn and subscribes to each smoke bomb's ReadySpreadSmoke event. When
 * that event fires, it unsubscribes and plays a smoke-cloud effect on clients at the reported
 * position.
 */
using Assets.Scripts.Weapons;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
    public class ArtillerySmokeBombAbility : ArtillerySpawnAbility
    {
        protected override BaseSpawnable Spawn(int spawnIndex)
        {
            BaseSpawnable spawned = base.Spawn(spawnIndex);
            SmokeBomb bomb = spawned as SmokeBomb;
            // Spawns that are not SmokeBomb instances are returned without a subscription.
            if (bomb != null)
            {
                bomb.ReadySpreadSmoke += OnBombReadyToSpreadSmoke;
            }

            return spawned;
        }

        private void OnBombReadyToSpreadSmoke(SmokeBomb instance, Vector3 spreadPosition)
        {
            if (instance != null)
            {
                // Unsubscribing makes the handler run once per bomb, and the bomb stops
                // referencing this ability.
                instance.ReadySpreadSmoke -= OnBombReadyToSpreadSmoke;
            }

            EffectManager.Instance.PlayEffectOnClients(EffectType.SmokeBombCloud, spreadPosition, 1.0f,
                5.0f, default(UnityEngine.Networking.NetworkInstanceId));
        }
    }
}
