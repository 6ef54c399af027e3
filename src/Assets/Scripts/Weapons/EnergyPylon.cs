/*
 * A spawned, damageable pylon that links itself to every other pylon within _range when it starts.
 * It shows a range ring only when the local player controls an engineer. Startup runs on the
 * server from OnStartServer and on non-server clients from OnStartClient; the isServer check stops
 * a host from running it twice. Death on the server destroys the networked object. OnDestroy
 * raises Destroyed and then clears its listeners, and OnNetworkDestroy plays an explosion effect
 * on clients.
 */
using System;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    [RequireComponent(typeof(Damageable))]
    public class EnergyPylon : BaseSpawnable
    {
        [SerializeField, Tooltip("The transform where we want to place the connector")]
        private Transform _connectorHookTransform;

        [SerializeField, Tooltip("The range indicator to display range for engineers")]
        private Transform _engineerRangeIndicator;

        [SerializeField, Tooltip("Prefab to the pylon connector which has the effect on the monster")]
        private PylonConnector _pylonConnectorPrefab;

        /// <summary>
        /// Radius of the sphere searched for other pylons, and also the radius shown by the
        /// engineer range indicator.
        /// </summary>
        [JsonProperty, SerializeField, Tooltip("The maximum range another pylon can connect to"), Range(1, 50)]
        private float _range;

        public Transform ConnectorHookTransform
        {
            get
            {
                return _connectorHookTransform;
            }
        }

        public event Action Destroyed;

        public override void OnStartServer()
        {
            base.OnStartServer();

            Startup();

            // Death is handled only on the server, which then removes the object across the
            // network.
            GetComponent<Damageable>().Died += OnDiedOnServer;
        }

        [Server]
        private void OnDiedOnServer(Damageable damageable)
        {
            // Logs and does nothing when no server is active.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.EnergyPylon::OnDiedOnServer(Damageable)' called on client");
                return;
            }
            NetworkServer.Destroy(gameObject);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            if (!isServer)
            {
                Startup();
            }

            // Subscribed so the indicator updates whenever the local unit spawns; the handler is
            // removed again in OnDestroy.
            PlayerControllerClient.LocalUnitSpawned += PlayerControllerClientOnLocalUnitSpawned;

            // If the local unit already exists, its spawn event has already fired, so the handler
            // is run once directly.
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null)
            {
                PlayerControllerClientOnLocalUnitSpawned();
            }
        }

        private void Startup()
        {
            // Finds candidates by collider overlap. Only colliders with an EnergyPylon on the same
            // object count, and this pylon itself is skipped.
            Collider[] pylons = Physics.OverlapSphere(transform.position, _range);
            if (pylons == null || pylons.Length == 0)
            {
                return;
            }

            foreach (var collider in pylons)
            {
                EnergyPylon pylon = collider.GetComponent<EnergyPylon>();

                if (pylon == null || pylon == this)
                {
                    continue;
                }

                Connect(pylon);
            }
        }

        [Client]
        private void PlayerControllerClientOnLocalUnitSpawned()
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Weapons.EnergyPylon::PlayerControllerClientOnLocalUnitSpawned()' called on server");
                return;
            }
            // Hides the ring for any non-engineer local unit, so a later spawn as another type
            // updates it.
            if (PlayerControllerClient.Me.Unit.Type != UnitType.Engineer)
            {
                _engineerRangeIndicator.gameObject.SetActive(false);
                return;
            }

            _engineerRangeIndicator.gameObject.SetActive(true);
            // X and Z are set to twice _range, so a range of 10 gives 20 by 20; Y is flattened to
            // 0.
            _engineerRangeIndicator.localScale = new Vector3(_range * 2, 0, _range * 2);
        }

        private void Connect(EnergyPylon otherPylon)
        {
            // Each link gets its own connector instance, set up with this pylon first and the
            // found pylon second.
            PylonConnector connector = Instantiate(_pylonConnectorPrefab);
            connector.Setup(this, otherPylon);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            PlayerControllerClient.LocalUnitSpawned -= PlayerControllerClientOnLocalUnitSpawned;

            // Destroyed fires when the component is destroyed, and the listeners are then cleared
            // so they cannot be called again.
            Destroyed.SafeInvoke();
            Destroyed = null;
        }

        public override void OnNetworkDestroy()
        {
            base.OnNetworkDestroy();

            // The explosion effect plays only on clients and only when an EffectManager instance
            // exists.
            if (isClient && EffectManager.Instance != null)
            {
                EffectManager.Instance.InstantiateAndPlayEffect(EffectType.Explosion, transform.position, 4f);
            }
        }
    }
}
