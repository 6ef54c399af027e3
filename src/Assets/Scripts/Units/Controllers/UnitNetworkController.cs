/*
 * Manages a unit's network presence. On the server it creates a lag-compensation entity for
 * non-static units, spawns child local and remote networked-unit handlers, and binds them to the
 * owning player's client connection. BindToPlayerController attaches a player. Its first call on
 * the server spawns both handlers, later calls spawn nothing, and RebindNetworkUnitHandlers
 * re-points the existing children at the current connection. Minion units get a remote handler at
 * server start, deferred through PromiseUtils. Before each owner input, the server marks the
 * remote handler's state as changed.
 */
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Units.Network.Remote;
using Assets.Scripts.Utils;
using CobraNewtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Units.Controllers
{
    public class UnitNetworkController : BaseUnitController
    {

        [SerializeField]
        LocalNetworkedUnit _localNetworkedUnitPrefab;
        [SerializeField]
        RemoteNetworkedUnit _remoteNetworkedUnitPrefab;

        /// <summary>
        /// The field is serialized by Unity and also marked for JSON serialization, and it is read
        /// through ShouldPlayerPredict.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private bool _shouldPlayerPredict = true;

        public RemoteNetworkedUnit RemoteNetworkedUnit { get; private set; }
        public LocalNetworkedUnit LocalNetworkedUnit { get; private set; }
        public CobraLagCompensationEntity LagCompensationEntity { get; private set; }
        public bool ShouldPlayerPredict => _shouldPlayerPredict;
        public string PlayerId { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake so the hook is in place before any input. It only acts on the
            // server once a remote handler exists.
            Owner.PreInput += OwnerOnPreInput;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Static units get no LagCompensationEntity, so the property stays null for them.
            if (!Owner.Type.IsStaticUnit())
            {
                LagCompensationEntity = new CobraLagCompensationEntity(Owner);
            }

            if (Owner.Type.IsMinionUnitType())
            {
                // The spawn is deferred through PromiseUtils.WaitForEndOfFrame(1) rather than done
                // at once, and only the remote prefab is used for minions.
                PromiseUtils.WaitForEndOfFrame(1).Then(() => RegisterNetworkedUnitHandler(_remoteNetworkedUnitPrefab));
            }
        }

        private void OwnerOnPreInput(PlayerInputCommandInput playerInputCommandInput, bool isFirstExecution)
        {
            if (!isServer || RemoteNetworkedUnit == null)
            {
                return;
            }

            RemoteNetworkedUnit.MarkStateChange(true);
        }

        [Server]
        public void RebindNetworkUnitHandlers()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitNetworkController::RebindNetworkUnitHandlers()' called on client");
                return;
            }

            var networkUnits = GetComponentsInChildren<BaseNetworkedUnit>();
            foreach (var networkUnit in networkUnits)
            {
                // Each BaseNetworkedUnit found under this unit is rebound with true, whereas the
                // first registration passes false. This includes handlers spawned earlier.
                networkUnit.BindToPlayerConnection(Owner.PlayerController.connectionToClient, true);
            }
        }

        /// <summary>
        /// Picks the connection this unit talks through. On a client it is the connection to the
        /// server, and on the server it is the owning client's connection. It is null when the
        /// server's own player owns the unit (IsMine) or no player controller is bound.
        /// </summary>
        public NetworkConnection GetNetworkConnection()
        {
            if (Owner.PlayerController == null)
            {
                return null;
            }
            if (!isServer)
            {
                return Owner.PlayerController.connectionToServer;
            }
            return Owner.IsMine ? null : Owner.PlayerController.connectionToClient;
        }

        public void BindToPlayerController(BasePlayerController controller)
        {
            // Computed before SetPlayerController overwrites the owner's controller, so it
            // reflects whether a controller was already bound.
            var isRebind = Owner.PlayerController != null;
            Owner.SetPlayerController(controller);

            if (isServer)
            {
                // PlayerId is read from the newly bound controller and refreshed on every bind,
                // including rebinds.
                PlayerId = Owner.PlayerController.ServerController.PlayerId;
                // Only the first bind spawns handlers. A rebind keeps the existing children, which
                // RebindNetworkUnitHandlers can re-point.
                if (!isRebind)
                {
                    RegisterNetworkedUnitHandler(_localNetworkedUnitPrefab);
                    RegisterNetworkedUnitHandler(_remoteNetworkedUnitPrefab);
                }
            }
            // Runs on client and server alike, after any server-side spawning.
            controller.LastUnitType = Owner.Type;
        }

        [Server]
        private void RegisterNetworkedUnitHandler(BaseNetworkedUnit networkedUnitPrefab)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Units.Controllers.UnitNetworkController::RegisterNetworkedUnitHandler(Assets.Scripts.Units.Network.BaseNetworkedUnit)' called on client");
                return;
            }

            if (networkedUnitPrefab == null)
            {
                return;
            }

            var networkedUnit = Instantiate(networkedUnitPrefab);
            // The handler is parented and zeroed before NetworkServer.Spawn, so it starts at the
            // unit's position.
            networkedUnit.transform.SetParent(transform);
            networkedUnit.transform.localPosition = Vector3.zero;
            if (Owner.PlayerController != null)
            {
                // Skipped when no player controller is bound yet, in which case the handler is
                // spawned without a connection.
                networkedUnit.BindToPlayerConnection(Owner.PlayerController.connectionToClient, false);
            }

            NetworkServer.Spawn(networkedUnit.gameObject);

            // The spawned instance is stored by its concrete type. A prefab of any other
            // BaseNetworkedUnit type is spawned but kept in neither property.
            var localNetworkedUnit = networkedUnit as LocalNetworkedUnit;
            if (localNetworkedUnit != null)
            {
                LocalNetworkedUnit = localNetworkedUnit;
                return;
            }

            var remoteNetworkedUnit = networkedUnit as RemoteNetworkedUnit;
            if (remoteNetworkedUnit != null)
            {
                RemoteNetworkedUnit = remoteNetworkedUnit;
            }
        }
    }
}
