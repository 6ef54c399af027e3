/*
 * Keeps one networked proxy object per player connection that owns a pair of player controllers,
 * one client-side and one server-side, and holds on to them when either side is replaced. On the
 * server it spawns the controller object, parents it under itself, and sends the owning client the
 * controller's netId so the client can find and bind the same object. Start hooks wait on promises
 * that resolve when the controller properties are assigned, then bind and start nested child
 * objects. The local player starts login through LoginController, and the server disconnects any
 * connection still not logged in after ten seconds. The remaining members are commands and
 * targeted RPCs: a sender writes a registered id, this object's netId and the arguments, and a
 * static handler reads them back in the same order and calls the method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Network;
using MideRel.ServerComms.GameServerComms;
using RSG;
using Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    /// <summary>
    /// This class holds player controllers for server and client
    /// the purpose of this class is to keep references between controllers
    /// even if either one of them dies
    /// </summary>
    [RequireComponent(typeof(NetworkConnectionDataControl), typeof(LoginController), typeof(JoinSquadHandshakeProcess))]
    public class PlayerProxy : NetworkBehaviour, INetworkBehaviour
    {
        /// <summary>
        /// Spawned by InstantiateController. PlayerControllerServer on it is used without a null
        /// check, so it must be present; PlayerControllerClient is null-checked and may be missing.
        /// </summary>
        [Tooltip("The player controller prefab - should have both client and server controllers on it")]
        [SerializeField]
        NetworkIdentity _controllerPrefab;

        /// <summary>
        /// Assigned only in OnStartServer, so it stays null on a pure client.
        /// </summary>
        NetworkConnectionDataControl _networkConnectionDataControl;

        /// <summary>
        /// Backing field. Code that has to resolve a waiting promise should assign through
        /// ClientController instead.
        /// </summary>
        private PlayerControllerClient _clientController;
        /// <summary>
        /// Any assignment, null included, fires the pending waiters once and then clears the event,
        /// so each subscriber is released at most once. A later assignment reaches only waiters
        /// that subscribed after the previous one.
        /// </summary>
        public PlayerControllerClient ClientController
        {
            get { return _clientController; }
            set
            {
                _clientController = value;
                ClientControllerAssigned.SafeInvoke(true);
                ClientControllerAssigned = null;
            }
        }

        /// <summary>
        /// Backing field. Assigning it directly skips ServerControllerAssigned.
        /// </summary>
        PlayerControllerServer _serverController;
        /// <summary>
        /// Same one-shot pattern as ClientController: waiters subscribed before the assignment
        /// fire, then the event is emptied.
        /// </summary>
        public PlayerControllerServer ServerController
        {
            get { return _serverController; }
            set
            {
                _serverController = value;
                ServerControllerAssigned.SafeInvoke(true);
                ServerControllerAssigned = null;
            }
        }

        private LoginController _loginController;
        /// <summary>
        /// Subscribed by the WaitFor promise helpers and cleared by the property setters after each
        /// firing.
        /// </summary>
        private event Action ClientControllerAssigned;
        private event Action ServerControllerAssigned;

        /// <summary>
        /// Wrapped in Lazy, so GetComponent runs on the first read of Value rather than in Awake.
        /// </summary>
        public Lazy<JoinSquadHandshakeProcess> JoinSquadHandshake { get; private set; }

        /// <summary>
        /// Caches LoginController before the network start hooks run, because Login and
        /// UpdatePlayerData call it without a null check.
        /// </summary>
        void Awake()
        {
            _loginController = GetComponent<LoginController>();
            JoinSquadHandshake = new Lazy<JoinSquadHandshakeProcess>(GetComponent<JoinSquadHandshakeProcess>);
        }

        /// <summary>
        /// Runs on the owning client with the netId of the spawned controller object that the
        /// server sent from BindControllers.
        /// </summary>
        [TargetRpc(channel = 4)]
        private void TargetAssociateControllers(NetworkConnection connection, NetworkInstanceId controllerInstanceId)
        {
            // On a host, BindControllers has already set ClientController to the spawned object
            // itself. This early return keeps BindControllers from running again and destroying
            // the controllers it was just handed.
            if (ClientController != null && ClientController.netId == controllerInstanceId)
            {
                //server does not need to search for local object
                return;
            }
            // Looks the object up in the local client scene, retrying with the given count and
            // delay. The binding happens in the callback, so it can come after this method
            // returns.
            NetworkUtil.FindLocalClientObject(controllerInstanceId, OnLocalControllerFound, 3, 0.5f);
        }

        /// <summary>
        /// Assumes the found object carries both controller components. On a client, isServer is
        /// false, so BindControllers sends no further RPC from here.
        /// </summary>
        private void OnLocalControllerFound(GameObject controller)
        {
            BindControllers(controller.GetComponent<PlayerControllerClient>(), controller.GetComponent<PlayerControllerServer>());
        }
        
        /// <summary>
        /// The server sends the remaining respawn time in whole seconds, and the client shortens it
        /// by its own latency.
        /// </summary>
        [TargetRpc(channel = 4)]
        public void TargetShowRespawn(NetworkConnection connection, bool shouldShowRespawnTime, int respawnTime)
        {
            // A host is both server and client, so its time is shown unchanged. Any other client
            // subtracts its ping, converted from milliseconds to seconds and rounded.
            if (!isServer)
            {
                // Example: respawnTime 5 and a ping of 600 ms give 0.6, which rounds to 1, so 4 is
                // shown. A ping of 300 ms rounds to 0 and leaves 5.
                respawnTime -= Mathf.RoundToInt(NetworkUtil.GetPingInMilliseconds(connectionToServer)/1000.0f);
                // Clamps a ping larger than the remaining time so the UI never shows a negative
                // countdown.
                if (respawnTime < 0)
                {
                    respawnTime = 0;
                }
            }

            // The latency adjustment runs either way, but the respawn UI appears only when the
            // server asked for it.
            if (shouldShowRespawnTime)
            {
                GameUIManager.instance.ShowRespawn(respawnTime);
            }
        }

        /// <summary>
        /// Runs on every client copy of the proxy, local or remote. Nested objects start only after
        /// both controllers are bound.
        /// </summary>
        public override void OnStartClient()
        {
            base.OnStartClient();
            WaitForPlayerControllers().Done(() =>
            {
                foreach (var nestedObject in GetComponentsInChildren<INestedProxyObject>())
                {
                    nestedObject.BindToProxy(this);
                    // NetworkBehaviour nested objects are bound here but are not given
                    // OnStartClient by this loop.
                    if (nestedObject is NetworkBehaviour)
                    {
                        continue;
                    }
                    nestedObject.OnStartClient();
                }
            });
        }

        /// <summary>
        /// On a host, this and OnStartClient both bind the same nested objects, so BindToProxy must
        /// tolerate being called more than once.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            // Renames the GameObject so the local player's proxy can be picked out in the scene
            // hierarchy.
            gameObject.name = "LOCAL NETWORK PROXY";
            // Login starts right away and does not wait for the controllers. Only the nested start
            // callbacks below wait.
            Login();
            WaitForPlayerControllers().Done(() =>
            {
                foreach (var nestedObject in GetComponentsInChildren<INestedProxyObject>())
                {
                    // Unlike OnStartClient, this loop also starts nested objects that are
                    // NetworkBehaviours.
                    nestedObject.BindToProxy(this);
                    nestedObject.OnStartLocalPlayer();
                }
            });
        }

        [Client]
        void Login()
        {
            // Runtime guard matching the Client attribute: with no active client the method only
            // logs a warning.
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.Player.Controller.PlayerProxy::Login()' called on server");
                return;
            }

            // A missing cached login response means the meta-server login has not happened yet.
            if (MetaServerWrapper.LoginResponse == null)
            {
                // A host can log in now and continue in OnHostLoginCallback. A pure client cannot
                // recover here and goes back to the preloader scene.
                if (WelrenexNetworkManager.IsServer)
                {
                    MetaServerWrapper.Login(null, OnHostLoginCallback);
                }
                else
                {
                    Debug.LogError("Trying to Login but Client's LoginResponse is null, returning to Lobby");
                    Scenes.LoadScene(CobraSceneType.Preloader);
                }
            }
            else
            {
                Debug.LogFormat("Logging in, game session id: {0} player session id: {1} player id: {2}", WelrenexNetworkManager.GameSessionId, WelrenexNetworkManager.PlayerSessionId, MetaServerWrapper.LoginResponse.PlayerId);
                // Sends the meta-server session token, the game and player session ids, the client
                // session id, bundle version, platform and device id to the server. NoLoginTimeOut
                // later checks ServerController.IsLoggedIn to decide whether this succeeded.
                _loginController.CallCmdLogin(
                    MetaServerWrapper.LoginResponse.SessionToken,
                    WelrenexNetworkManager.GameSessionId,
                    WelrenexNetworkManager.PlayerSessionId,
                    ClientSessionManager.SessionId,
                    VersionUtil.GetBundleVersion(),
                    ClientSessionManager.ApplicationPlatform,
                    ClientSessionManager.ClientUDID);
            }
        }

        /// <summary>
        /// Reads MetaServerWrapper.LoginResponse without a null check, so it must only be called
        /// after login has filled it in.
        /// </summary>
        public void UpdatePlayerData()
        {
            _loginController.CallCmdUpdatePlayerData(
                MetaServerWrapper.LoginResponse.SessionToken,
                WelrenexNetworkManager.GameSessionId,
                WelrenexNetworkManager.PlayerSessionId,
                ClientSessionManager.SessionId);
        }

        /// <summary>
        /// The response argument is not read. The token comes from MetaServerWrapper.LoginResponse
        /// instead.
        /// </summary>
        void OnHostLoginCallback(Response<LoginResponse> response)
        {
            //Actually use a random playerSessionID because the reomote client got assigned one from the host's player connection
            _loginController.CallCmdLogin(
                MetaServerWrapper.LoginResponse.SessionToken,
                WelrenexNetworkManager.GameSessionId,
                Guid.NewGuid().ToString(),
                ClientSessionManager.SessionId,
                VersionUtil.GetBundleVersion(),
                ClientSessionManager.ApplicationPlatform,
                ClientSessionManager.ClientUDID);
        }

        /// <summary>
        /// Runs on the server for every proxy, host's own included. connectionToClient is null when
        /// there is no client connection behind the object.
        /// </summary>
        public override void OnStartServer()
        {
            base.OnStartServer();
            _networkConnectionDataControl = GetComponent<NetworkConnectionDataControl>();
            if (connectionToClient == null)
            {
                // With no client connection, the connection data gets the pure-server setup and no
                // message handler is registered.
                _networkConnectionDataControl.SetupPureServer();
            }
            else
            {
                // Routes message id 57 on this client's connection to OnClientControllerCreated,
                // which finishes the login on the server controller.
                connectionToClient.RegisterHandler(57,
                    OnClientControllerCreated);
                _networkConnectionDataControl.Setup(false, connectionToClient);
            }
            // The server side starts nested objects once ClientController is assigned.
            // NetworkBehaviour nested objects are skipped, neither bound nor started here.
            WaitForClientController().Done(() =>
            {
                foreach (var nestedObject in GetComponentsInChildren<INestedProxyObject>())
                {
                    if (nestedObject is NetworkBehaviour)
                    {
                        continue;
                    }
                    nestedObject.BindToProxy(this);
                    nestedObject.OnStartServer();
                }
            });
            // Started on every server start. For a pure server the coroutine ends after the wait
            // because connectionToClient is null.
            StartCoroutine(NoLoginTimeOut());
        }

        /// <summary>
        /// Ten seconds after server start, disconnects a connection that has a proxy but has not
        /// finished logging in.
        /// </summary>
        IEnumerator NoLoginTimeOut()
        {
            yield return new WaitForSeconds(10);

            // !this is true when the Unity object was destroyed during the wait. The coroutine
            // also ends if the client already disconnected.
            if (!this || connectionToClient == null || !connectionToClient.isConnected)
                yield break;

            // A missing ServerController counts the same as one that is not logged in. Both lead
            // to a forced disconnect tagged WrongCredentials.
            if (ServerController == null || !ServerController.IsLoggedIn)
            {
                // force disconnect if the itention of dangling connection is obvious
                Debug.LogWarningFormat(
                    "Connection timed out to login properly, has player proxy but failed to login, disconnecting ({0})",
                    connectionToClient.connectionId);

                //forcibly disconnect
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
            }
            else
            {
                Debug.LogFormat("Connection passed login flow successfully ({0})", connectionToClient.connectionId);
            }
        }

        /// <summary>
        /// Static because it is registered as a message handler. It finds the proxy through the
        /// sending connection instead of a captured instance.
        /// </summary>
        static void OnClientControllerCreated(NetworkMessage netmsg)
        {
            // Takes the connection's first player controller as the proxy's object. The null
            // checks below log and return, leaving login unfinished.
            var playerObject = netmsg.conn.playerControllers[0].gameObject;
            if (playerObject == null)
            {
                Debug.LogError("Failed to find player object");
                return;
            }
            var proxy = playerObject.GetComponent<PlayerProxy>();
            if (proxy == null)
            {
                Debug.LogError("Failed to find player proxy");
                return;
            }
            // Assumes ServerController is already bound when the client reports its controller was
            // created.
            proxy.ServerController.FinalizeClientLogin();
        }

        /// <summary>
        /// Server-only entry point that creates this player's controller object and attaches it to
        /// the proxy.
        /// </summary>
        [Server]
        public void InstantiateController()
        {
            // Runtime guard matching the Server attribute: when no server is active it logs and
            // does nothing.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerProxy::InstantiateController()' called on client");
                return;
            }

            //spawn objects
            var controllerObj = Instantiate(_controllerPrefab);
            var clientController = controllerObj.GetComponent<PlayerControllerClient>();
            var serverController = controllerObj.GetComponent<PlayerControllerServer>();
            if (clientController != null)
            {
                // Binding before Spawn means the controllers already point at this proxy when the
                // object first exists on the network.
                clientController.BindToProxy(this);
            }
            serverController.BindToProxy(this);
            // Spawn must come before BindControllers, because BindControllers sends server.netId
            // to the client and the object gets that id when it is spawned.
            NetworkServer.Spawn(controllerObj.gameObject);
            BindControllers(clientController, serverController);
        }

        [Command]
        public void CmdPauseServerEditor()
        {
        }

        /// <summary>
        /// Like most of the commands below, this runs on the server and forwards to
        /// ServerController, so it needs a bound controller.
        /// </summary>
        [Command]
        public void CmdForceKillMonsters()
        {
            ServerController.CmdForceKillMonsters();
        }

        [Command]
        public void CmdForceKillDefensePoints()
        {
            ServerController.CmdForceKillDefensePoints();
        }

        [Command]
        public void CmdChangeUnit()
        {
            ServerController.CmdChangeUnit();
        }

        [Command]
        public void CmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            ServerController.CmdTrySpectateArmyUnit(unitNetworkId);
        }

        /// <summary>
        /// Sets the flag before dropping the connection so the server controller already carries it
        /// when the disconnect is processed.
        /// </summary>
        [Command]
        public void CmdSimulateDisconnection()
        {
            ServerController.IsSimulatingDisconnection = true;
            connectionToClient.Disconnect();
        }

        [Command]
        public void CmdChangeTimeScale(float newTimeScale)
        {
            // Ignored unless the shared configuration is in debug mode. No response is sent back
            // either way.
            if (StaticConfigurationManager.SharedConfiguration.DebugMode == false)
                return;

            NetworkedTimeScaleUtility.Instance.SetServerTimeScale(newTimeScale);
        }

        [Command]
        [Server]
        public void CmdParseEnterMountableUnitRequest(uint mountableUnitNetId)
        {
            // Guard for the Server attribute, in addition to the Command attribute.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerProxy::CmdParseEnterMountableUnitRequest(System.UInt32)' called on client");
                return;
            }

            // Goes through ClientController on the server, so it needs the controller prefab to
            // carry a PlayerControllerClient.
            ClientController.NetworkMountableUnitControls.EnterMountableUnitRequest(mountableUnitNetId);
        }
        
        [Command]
        [Server]
        public void CmdParseLeaveMountableUnitRequest()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Player.Controller.PlayerProxy::CmdParseLeaveMountableUnitRequest()' called on client");
                return;
            }

            ClientController.NetworkMountableUnitControls.LeaveMountableUnitRequest();
        }

        [Command]
        public void CmdDamageUnit()
        {
            // Passes a fixed amount, so the client chooses no value.
            ServerController.CmdDamageUnit(0.25f);
        }

        [Command]
        public void CmdKillAllBuildings()
        {
            // Does nothing outside debug mode, and also when the current monster objective is not
            // a DestroyCityGameObjective.
            if (StaticConfigurationManager.SharedConfiguration.DebugMode == false)
                return;

            var cityObjective = GameObjectiveManager.MonsterObjective as DestroyCityGameObjective;
            if (cityObjective != null)
            {
                cityObjective.DestroyAllBuildings();
            }
        }

        /// <summary>
        /// The abilities array is passed unchanged to the server-side selection controller. The
        /// channel here matches the one used by CallCmdSendSelection.
        /// </summary>
        [Command(channel = 4)]
        public void CmdSendSelection(UnitType selectedUnitType, byte[] abilities)
        {
            ServerController.UnitSelectionControllerServer.CmdSendSelection(selectedUnitType, abilities);
        }

        [Command(channel = 4)]
        public void CmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
        {
            ServerController.UnitSelectionControllerServer.CmdOverrideSelection(selectedUnitType, abilities);
        }

        [Command(channel = 4)]
        public void CmdRequestUnitSpawn()
        {
            ServerController.UnitSelectionControllerServer.CmdRequestUnitSpawn();
        }

        [Command(channel = 4)]
        public void CmdSetMonsterOverride()
        {
            // Hands this player's ServerController to the monster spawn manager.
            MonsterSpawnManager.Instance.MonsterOverride(ServerController);
        }

        /// <summary>
        /// Replaces this proxy's controllers with the given pair. A null client is allowed, but the
        /// server controller is required. On the server it also tells the owning client which
        /// object to bind.
        /// </summary>
        public void BindControllers(PlayerControllerClient client, PlayerControllerServer server)
        {
            // Unity's bool conversion is false for both null and destroyed objects. The current
            // controllers are destroyed first, so callers must pass a different pair;
            // TargetAssociateControllers returns early to avoid passing the current one.
            if (ClientController)
            {
                Destroy(ClientController.gameObject);
            }
            if (ServerController)
            {
                Destroy(ServerController.gameObject);
            }
            // Read before BindToProxy below, so the proxy that owned the server controller before
            // is still known.
            var oldProxyToDestory = server.OwningProxy;
            if (client != null)
            {
                // Reparenting under the proxy makes the controllers children of this object, where
                // the nested-object lookups run.
                client.transform.SetParent(transform);
                client.BindToProxy(this);
            }
            server.transform.SetParent(transform);
            server.BindToProxy(this);

            // When the controllers came from another proxy, that proxy's references are cleared,
            // which fires its pending waiters with null. It is then destroyed across the network,
            // leaving this proxy as the only owner.
            if (oldProxyToDestory != null && oldProxyToDestory != this)
            {
                oldProxyToDestory.ClientController = null;
                oldProxyToDestory.ServerController = null;
                NetworkServer.Destroy(oldProxyToDestory.gameObject);
            }

            // Both setters fire their one-shot events, releasing anything waiting in the WaitFor
            // helpers.
            ServerController = server;
            ClientController = client;
            // Only a server proxy with a real client connection sends the controller netId. A pure
            // server has nobody to tell, and a client never sends.
            if (isServer && connectionToClient != null)
            {
                CallTargetAssociateControllers(connectionToClient, server.netId);
            }
        }

        /// <summary>
        /// Resolves once both controller waits have resolved.
        /// </summary>
        IPromise WaitForPlayerControllers()
        {
            return Promise.All(WaitForClientController(), WaitForServerController());
        }

        /// <summary>
        /// Resolves at once if ClientController is already set. Otherwise the resolve callback
        /// joins the one-shot event. The reject callback is never called, so the promise stays
        /// pending until an assignment happens.
        /// </summary>
        IPromise WaitForClientController()
        {
            return new Promise((action, action1) =>
            {
                if (ClientController != null)
                {
                    action();
                }
                else
                {
                    ClientControllerAssigned += action;
                }
            });
        }

        IPromise WaitForServerController()
        {
            return new Promise((action, action1) =>
            {
                if (ServerController != null)
                {
                    action();
                }
                else
                {
                    ClientControllerAssigned += action;
                }
            });
        }

        #region INetworkBehaviour Implementation

        /// <summary>
        /// Explicit interface members pass each call through to the NetworkBehaviour base property
        /// with the same name.
        /// </summary>
        GameObject INetworkBehaviour.gameObject { get { return base.gameObject; } }
        NetworkConnection INetworkBehaviour.connectionToClient { get { return base.connectionToClient; } }
        NetworkConnection INetworkBehaviour.connectionToServer { get { return base.connectionToServer; } }
        bool INetworkBehaviour.isServer { get { return base.isServer; } }
        bool INetworkBehaviour.isClient { get { return base.isClient; } }

        #endregion

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Server-side receiver for a command message. It reads the arguments from the reader in
        /// the same order the matching CallCmd method wrote them, then calls the command on the
        /// target instance.
        /// </summary>
        protected static void InvokeCmdCmdPauseServerEditor(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdPauseServerEditor called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdPauseServerEditor();
        }

        protected static void InvokeCmdCmdForceKillMonsters(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdForceKillMonsters called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdForceKillMonsters();
        }

        protected static void InvokeCmdCmdForceKillDefensePoints(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdForceKillDefensePoints called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdForceKillDefensePoints();
        }

        protected static void InvokeCmdCmdChangeUnit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdChangeUnit called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdChangeUnit();
        }

        protected static void InvokeCmdCmdTrySpectateArmyUnit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdTrySpectateArmyUnit called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdTrySpectateArmyUnit(reader.ReadPackedUInt32());
        }

        protected static void InvokeCmdCmdSimulateDisconnection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSimulateDisconnection called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdSimulateDisconnection();
        }

        protected static void InvokeCmdCmdChangeTimeScale(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdChangeTimeScale called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdChangeTimeScale(reader.ReadSingle());
        }

        protected static void InvokeCmdCmdParseEnterMountableUnitRequest(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdParseEnterMountableUnitRequest called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdParseEnterMountableUnitRequest(reader.ReadPackedUInt32());
        }

        protected static void InvokeCmdCmdParseLeaveMountableUnitRequest(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdParseLeaveMountableUnitRequest called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdParseLeaveMountableUnitRequest();
        }

        protected static void InvokeCmdCmdDamageUnit(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdDamageUnit called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdDamageUnit();
        }

        protected static void InvokeCmdCmdKillAllBuildings(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdKillAllBuildings called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdKillAllBuildings();
        }

        protected static void InvokeCmdCmdSendSelection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSendSelection called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdSendSelection((UnitType)reader.ReadInt32(), reader.ReadBytesAndSize());
        }

        protected static void InvokeCmdCmdOverrideSelection(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdOverrideSelection called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdOverrideSelection((UnitType)reader.ReadInt32(), reader.ReadBytesAndSize());
        }

        protected static void InvokeCmdCmdRequestUnitSpawn(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdRequestUnitSpawn called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdRequestUnitSpawn();
        }

        protected static void InvokeCmdCmdSetMonsterOverride(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdSetMonsterOverride called on client.");
                return;
            }
            ((PlayerProxy)obj).CmdSetMonsterOverride();
        }

        /// <summary>
        /// Client-side sender. On a host the command runs directly with no serialization, and
        /// otherwise a command message is built and sent.
        /// </summary>
        public void CallCmdPauseServerEditor()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdPauseServerEditor called on server.");
                return;
            }

            if (isServer)
            {
                CmdPauseServerEditor();
                return;
            }
            // Message layout: two short header fields, the registered command id, then this
            // object's netId. Commands with arguments append them after the netId.
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdPauseServerEditor);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // Channel 0 here. The selection, spawn and monster override commands send on channel
            // 4.
            base.SendCommandInternal(networkWriter, 0, "CmdPauseServerEditor");
        }

        public void CallCmdForceKillMonsters()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdForceKillMonsters called on server.");
                return;
            }

            if (isServer)
            {
                CmdForceKillMonsters();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdForceKillMonsters);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdForceKillMonsters");
        }

        public void CallCmdForceKillDefensePoints()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdForceKillDefensePoints called on server.");
                return;
            }

            if (isServer)
            {
                CmdForceKillDefensePoints();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdForceKillDefensePoints);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdForceKillDefensePoints");
        }

        public void CallCmdChangeUnit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdChangeUnit called on server.");
                return;
            }

            if (isServer)
            {
                CmdChangeUnit();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdChangeUnit);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdChangeUnit");
        }

        /// <summary>
        /// Argument goes after the netId as a packed uint, matching ReadPackedUInt32 in the
        /// receiver.
        /// </summary>
        public void CallCmdTrySpectateArmyUnit(uint unitNetworkId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdTrySpectateArmyUnit called on server.");
                return;
            }

            if (isServer)
            {
                CmdTrySpectateArmyUnit(unitNetworkId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdTrySpectateArmyUnit);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32(unitNetworkId);
            base.SendCommandInternal(networkWriter, 0, "CmdTrySpectateArmyUnit");
        }

        public void CallCmdSimulateDisconnection()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSimulateDisconnection called on server.");
                return;
            }

            if (isServer)
            {
                CmdSimulateDisconnection();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdSimulateDisconnection);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdSimulateDisconnection");
        }

        public void CallCmdChangeTimeScale(float newTimeScale)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdChangeTimeScale called on server.");
                return;
            }

            if (isServer)
            {
                CmdChangeTimeScale(newTimeScale);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdChangeTimeScale);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The float is written raw and read back with ReadSingle.
            networkWriter.Write(newTimeScale);
            base.SendCommandInternal(networkWriter, 0, "CmdChangeTimeScale");
        }

        public void CallCmdParseEnterMountableUnitRequest(uint mountableUnitNetId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdParseEnterMountableUnitRequest called on server.");
                return;
            }

            if (isServer)
            {
                CmdParseEnterMountableUnitRequest(mountableUnitNetId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdParseEnterMountableUnitRequest);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.WritePackedUInt32(mountableUnitNetId);
            base.SendCommandInternal(networkWriter, 0, "CmdParseEnterMountableUnitRequest");
        }

        public void CallCmdParseLeaveMountableUnitRequest()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdParseLeaveMountableUnitRequest called on server.");
                return;
            }

            if (isServer)
            {
                CmdParseLeaveMountableUnitRequest();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdParseLeaveMountableUnitRequest);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdParseLeaveMountableUnitRequest");
        }

        public void CallCmdDamageUnit()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdDamageUnit called on server.");
                return;
            }

            if (isServer)
            {
                CmdDamageUnit();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdDamageUnit);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdDamageUnit");
        }

        public void CallCmdKillAllBuildings()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdKillAllBuildings called on server.");
                return;
            }

            if (isServer)
            {
                CmdKillAllBuildings();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdKillAllBuildings);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 0, "CmdKillAllBuildings");
        }

        public void CallCmdSendSelection(UnitType selectedUnitType, byte[] abilities)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSendSelection called on server.");
                return;
            }

            if (isServer)
            {
                CmdSendSelection(selectedUnitType, abilities);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdSendSelection);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The enum goes over the wire as an int and is cast back on receipt, so its underlying
            // values must match on both ends.
            networkWriter.Write((int)selectedUnitType);
            // Written with a length prefix so the receiver's ReadBytesAndSize knows how many bytes
            // to take.
            networkWriter.WriteBytesFull(abilities);
            base.SendCommandInternal(networkWriter, 4, "CmdSendSelection");
        }

        public void CallCmdOverrideSelection(UnitType selectedUnitType, byte[] abilities)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdOverrideSelection called on server.");
                return;
            }

            if (isServer)
            {
                CmdOverrideSelection(selectedUnitType, abilities);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdOverrideSelection);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write((int)selectedUnitType);
            networkWriter.WriteBytesFull(abilities);
            base.SendCommandInternal(networkWriter, 4, "CmdOverrideSelection");
        }

        public void CallCmdRequestUnitSpawn()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdRequestUnitSpawn called on server.");
                return;
            }

            if (isServer)
            {
                CmdRequestUnitSpawn();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdRequestUnitSpawn);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 4, "CmdRequestUnitSpawn");
        }

        public void CallCmdSetMonsterOverride()
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdSetMonsterOverride called on server.");
                return;
            }

            if (isServer)
            {
                CmdSetMonsterOverride();
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kCmdCmdSetMonsterOverride);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            base.SendCommandInternal(networkWriter, 4, "CmdSetMonsterOverride");
        }

        /// <summary>
        /// Client-side receiver for a targeted RPC. It passes ClientScene.readyConnection as the
        /// connection parameter because the wire message does not carry one.
        /// </summary>
        protected static void InvokeRpcTargetAssociateControllers(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetAssociateControllers called on server.");
                return;
            }
            ((PlayerProxy)obj).TargetAssociateControllers(ClientScene.readyConnection, reader.ReadNetworkId());
        }

        protected static void InvokeRpcTargetShowRespawn(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("TargetRPC TargetShowRespawn called on server.");
                return;
            }
            ((PlayerProxy)obj).TargetShowRespawn(ClientScene.readyConnection, reader.ReadBoolean(), (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Server-side sender. Unlike the CallCmd methods it has no local shortcut, so it always
        /// serializes and sends to the given connection, even on a host.
        /// </summary>
        public void CallTargetAssociateControllers(NetworkConnection connection, NetworkInstanceId controllerInstanceId)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetAssociateControllers called on client.");
                return;
            }
            
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kTargetRpcTargetAssociateControllers);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            // The controller's NetworkInstanceId goes after the proxy's own netId and is read back
            // with ReadNetworkId.
            networkWriter.Write(controllerInstanceId);
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetAssociateControllers");
        }

        public void CallTargetShowRespawn(NetworkConnection connection, bool shouldShowRespawnTime, int respawnTime)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("TargetRPC Function TargetShowRespawn called on client.");
                return;
            }

            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)2);
            networkWriter.WritePackedUInt32((uint)PlayerProxy.kTargetRpcTargetShowRespawn);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(shouldShowRespawnTime);
            // The int is cast to uint for packing and cast back to int by
            // InvokeRpcTargetShowRespawn, so the same bits come out on the client.
            networkWriter.WritePackedUInt32((uint)respawnTime);
            SendTargetRPCInternal(connection, networkWriter, 4, "TargetShowRespawn");
        }

        /// <summary>
        /// Maps each command and targeted-RPC id to its static Invoke handler. A sender writes one
        /// of these ids and the receiver finds the handler by it, so an id and its registration
        /// must change together.
        /// </summary>
        static PlayerProxy()
        {
            PlayerProxy.kCmdCmdPauseServerEditor = -1159763207;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdPauseServerEditor, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdPauseServerEditor));
            PlayerProxy.kCmdCmdForceKillMonsters = 996712245;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdForceKillMonsters, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdForceKillMonsters));
            PlayerProxy.kCmdCmdForceKillDefensePoints = -277416601;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdForceKillDefensePoints, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdForceKillDefensePoints));
            PlayerProxy.kCmdCmdChangeUnit = -1716445855;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdChangeUnit, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdChangeUnit));
            PlayerProxy.kCmdCmdTrySpectateArmyUnit = -1542801880;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdTrySpectateArmyUnit, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdTrySpectateArmyUnit));
            PlayerProxy.kCmdCmdSimulateDisconnection = -1046232069;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdSimulateDisconnection, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdSimulateDisconnection));
            PlayerProxy.kCmdCmdChangeTimeScale = 303373504;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdChangeTimeScale, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdChangeTimeScale));
            PlayerProxy.kCmdCmdParseEnterMountableUnitRequest = 958679178;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdParseEnterMountableUnitRequest, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdParseEnterMountableUnitRequest));
            PlayerProxy.kCmdCmdParseLeaveMountableUnitRequest = -1009325335;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdParseLeaveMountableUnitRequest, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdParseLeaveMountableUnitRequest));
            PlayerProxy.kCmdCmdDamageUnit = -1359438432;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdDamageUnit, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdDamageUnit));
            PlayerProxy.kCmdCmdKillAllBuildings = -365971351;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdKillAllBuildings, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdKillAllBuildings));
            PlayerProxy.kCmdCmdSendSelection = 999034807;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdSendSelection, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdSendSelection));
            PlayerProxy.kCmdCmdOverrideSelection = -390746509;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdOverrideSelection, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdOverrideSelection));
            PlayerProxy.kCmdCmdRequestUnitSpawn = 2044539093;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdRequestUnitSpawn, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdRequestUnitSpawn));
            PlayerProxy.kCmdCmdSetMonsterOverride = -967348207;
            NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerProxy), PlayerProxy.kCmdCmdSetMonsterOverride, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeCmdCmdSetMonsterOverride));
            PlayerProxy.kTargetRpcTargetAssociateControllers = -1173331491;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerProxy), PlayerProxy.kTargetRpcTargetAssociateControllers, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeRpcTargetAssociateControllers));
            PlayerProxy.kTargetRpcTargetShowRespawn = 373532519;
            NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerProxy), PlayerProxy.kTargetRpcTargetShowRespawn, new NetworkBehaviour.CmdDelegate(PlayerProxy.InvokeRpcTargetShowRespawn));
            // Registers this behaviour with the network CRC check under its type name.
            NetworkCRC.RegisterBehaviour("PlayerProxy", 0);
        }

        /// <summary>
        /// Writes nothing and reports no change, so the proxy carries no synchronized state.
        /// Everything goes through commands and RPCs.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool result = false;
            return result;
        }

        /// <summary>
        /// Reads nothing, matching OnSerialize. If one of them starts handling data, the other must
        /// change with it.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        /// <summary>
        /// Message ids assigned in the static constructor and shared by the CallCmd and CallTarget
        /// senders and the Invoke receivers.
        /// </summary>
        private static int kTargetRpcTargetAssociateControllers;
        private static int kTargetRpcTargetShowRespawn;
        private static int kCmdCmdPauseServerEditor;
        private static int kCmdCmdForceKillMonsters;
        private static int kCmdCmdForceKillDefensePoints;
        private static int kCmdCmdChangeUnit;
        private static int kCmdCmdTrySpectateArmyUnit;
        private static int kCmdCmdSimulateDisconnection;
        private static int kCmdCmdChangeTimeScale;
        private static int kCmdCmdParseEnterMountableUnitRequest;
        private static int kCmdCmdParseLeaveMountableUnitRequest;
        private static int kCmdCmdDamageUnit;
        private static int kCmdCmdKillAllBuildings;
        private static int kCmdCmdSendSelection;
        private static int kCmdCmdOverrideSelection;
        private static int kCmdCmdRequestUnitSpawn;
        private static int kCmdCmdSetMonsterOverride;
    }
}
