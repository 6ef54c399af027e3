/*
 * On the server, announces when a portal building appears and when it goes away, and it shuts down
 * the portal's unit spawner once the building dies. The server and non-host clients each subscribe
 * PortalDestroyed to the building's death. OnDestroy covers portals removed while still alive.
 * Both static events are cleared on the next active scene change after a portal wakes.
 */
using System;
using Assets.Scripts.UnitSpawn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.World
{
    [RequireComponent(typeof(Building))]
    [RequireComponent(typeof(BoxCollider))]
    public class Portal : NetworkBehaviour
    {
        public static event Action<Portal> ServerPortalSpawned;
        public static event Action<Portal> ServerPortalDestroyed;

        private BaseUnitSpawn _unitSpawn;

        private Building _building;

        public Building Building
        {
            get
            {
                return _building;
            }
        }

        private void Awake()
        {
            _unitSpawn = GetComponent<BaseUnitSpawn>();
            _building = GetComponent<Building>();

            // Registered on each Awake. The handler removes itself and clears both static events,
            // so subscribers do not carry into the next scene.
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private static void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
        {
            SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;
            ServerPortalSpawned = null;
            ServerPortalDestroyed = null;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            _building.Damageable.Died += PortalDestroyed;
            ServerPortalSpawned.SafeInvoke(this);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A host already subscribed in OnStartServer, and subscribing again here would run
            // PortalDestroyed twice.
            if (WelrenexNetworkManager.IsServer)
            {
                return;
            }

            _building.Damageable.Died += PortalDestroyed;
        }

        private void OnDestroy()
        {
            // A dead portal has already gone through PortalDestroyed, so only portals removed
            // while alive unsubscribe and raise ServerPortalDestroyed here.
            if (_building.Damageable == null
                || !_building.Damageable.IsAlive)
            {
                return;
            }

            _building.Damageable.Died -= PortalDestroyed;

            if (WelrenexNetworkManager.IsServer)
            {
                ServerPortalDestroyed.SafeInvoke(this);
            }
        }

        private void PortalDestroyed(Damageable building)
        {
            // Unsubscribes first, so a second death event cannot repeat the cleanup.
            _building.Damageable.Died -= PortalDestroyed;

            // The spawner is optional, and GetComponent in Awake leaves it null when the object
            // has none.
            if (_unitSpawn != null)
            {
                _unitSpawn.ForceDestroy();
            }

            if (WelrenexNetworkManager.IsServer)
            {
                ServerPortalDestroyed.SafeInvoke(this);
            }
        }
    }
}
