/*
 * Holds the restart and round initialization state bases. The server-side restart clears monsters,
 * units, spawnables and projectiles, resets the networked segments and then frees memory. Every
 * step runs synchronously, so the returned promise is already resolved.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using RSG;
using Themes;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
    public abstract class BaseRestartRoundState : BaseNetworkedGameState
    {
        public override GameStateType GameStateType
        {
            get { return GameStateType.RestartRound; }
        }

        [Server]
        protected IPromise InternalRestartGameServer()
        {
            var promise = new Promise();

            MonsterSpawnManager.Instance.ClearMonsters();
            UnitManager.DestroyAllUnits(false, false);
            DestroyAllSpawnables();
            DestroyAllProjectiles();
            NetworkedSegmentManager.Instance.ResetSegmentServer();
            MemoryCleanup();

            promise.Resolve();
            return promise;
        }

        [Server]
        protected void DestroyAllSpawnables()
        {
            // FindObjectsOfType returns only active loaded objects, so inactive spawnables or
            // projectiles are not destroyed here.
            var spawnables = FindObjectsOfType<BaseSpawnable>();
            foreach (var spawnable in spawnables)
            {
                // NetworkServer.Destroy removes the object on the server and on every connected
                // client.
                NetworkServer.Destroy(spawnable.gameObject);
            }
        }

        [Server]
        protected void DestroyAllProjectiles()
        {
            var projectiles = FindObjectsOfType<BaseProjectile>();
            foreach (var spawnable in projectiles)
            {
                NetworkServer.Destroy(spawnable.gameObject);
            }
        }
        
        protected void MemoryCleanup()
        {
            ThemeManager.Cleanup();
            // The managed collection runs before UnloadUnusedAssets, so assets referenced only by
            // unreachable managed objects can count as unused.
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }
    }

    public abstract class BaseRoundInitializationState : BaseNetworkedGameState
    {
        public override GameStateType GameStateType
        {
            get { return GameStateType.RoundInitialization; }
        }
    }
}
