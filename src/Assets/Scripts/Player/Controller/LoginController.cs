/*
 * Authenticates a connecting player on the server and then creates a server-side controller for it
 * or rebinds an existing one. Clients call CallCmdLogin or CallCmdUpdatePlayerData. On a host
 * these run the command directly; otherwise they serialize the arguments and send them on channel
 * 4, where the registered Invoke delegates read them back and call CmdLogin or
 * CmdUpdatePlayerData. Both commands go through Login, which disconnects on an empty token or an
 * unaccepted player session, stores the session identifiers, and then either queries the meta
 * server or builds a local response. The response handlers reuse a controller found by session
 * token, can reject duplicate player IDs, or instantiate a new controller. BotLogin enters the
 * same handler without a network command.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    [RequireComponent(typeof (PlayerProxy))]
    public class LoginController : NetworkBehaviour
    {
        /// <summary>
        /// Cached in Awake. RequireComponent guarantees that GetComponent finds it. The handlers
        /// read and rebind its ServerController.
        /// </summary>
        private PlayerProxy _playerProxy;

        #region Attributes

        /// <summary>
        /// Set by Login only after both credential checks pass, so these hold the values of the
        /// latest accepted request. The response handlers read these properties rather than the
        /// original arguments.
        /// </summary>
        public string ClientSessionId { get; private set; }

        public string SessionToken { get; private set; }

        public string GameLiftPlayerSession { get; private set; }

        /// <summary>
        /// Only CmdLogin assigns these. After BotLogin or a data update alone they keep their
        /// default null, and that null is passed to LoggedIn.
        /// </summary>
        private string _clientApplicationPlatform;
        private string _clientGameVersion;
        private string _clientUdid;

        #endregion Attributes

        #region Methods

        private void Awake()
        {
            _playerProxy = GetComponent<PlayerProxy>();
        }
        
        /// <summary>
        /// The client details are stored before Login runs because OnInternalLoginResponse reads
        /// them from fields. In the local-response path it does so synchronously inside Login.
        /// </summary>
        [Command(channel = 4)]
        public void CmdLogin(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, string clientGameVersion, string clientApplicationPlatform, string clientUdid)
        {
            _clientGameVersion = clientGameVersion;
            _clientApplicationPlatform = clientApplicationPlatform;
            _clientUdid = clientUdid;
            Login(sessionToken, gameSessionId, playerSessionId, clientSessionId);
        }
        
        /// <summary>
        /// Passing relogin = true routes a meta-server reply to OnInternalReloginResponse, which
        /// updates the existing ServerController instead of creating one. The client version,
        /// platform and device fields stay as CmdLogin left them.
        /// </summary>
        [Command(channel = 4)]
        public void CmdUpdatePlayerData(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId)
        {
            Login(sessionToken, gameSessionId, playerSessionId, clientSessionId, true);
        }

        /// <summary>
        /// Under the Server attribute this body runs only where the server is active. The
        /// credential checks must come before any field is written, so a rejected request leaves
        /// the previous session values in place.
        /// </summary>
        [Server]
        private void Login(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, bool relogin = false)
        {
            if (string.IsNullOrEmpty(sessionToken))
            {
                Debug.LogWarning("Player attempted to log in with null or empty sessionToken.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            // The relogin suffix is appended before formatting. The placeholders then map as {0}
            // game session, {1} player session and {2} connection id.
            Debug.Log(string.Format("Received player login request: Connection: {2} (GameSession: {0}, PlayerSession: {1}) " +
                                    (relogin ? $"updated data" : "connected."), gameSessionId, playerSessionId, connectionToClient.connectionId));

            // A refused player session disconnects the client with WrongCredentials, the same
            // outcome as an empty token.
            var playerSessionAccepted = GameLiftManager.TryAcceptPlayerSession(playerSessionId);

            if (!playerSessionAccepted)
            {
                Debug.LogWarning("Player attempted to log in with an invalid player session ID.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            Debug.Log(string.Format("Player  Connection: {2} (GameSession: {0}, PlayerSession: {1}) " +
                                    (relogin ? $"updated data" : "connected."), gameSessionId, playerSessionId, connectionToClient.connectionId));

            // These are stored before the meta call because both callbacks, and the dev-mode path
            // below, read them from the properties.
            ClientSessionId = clientSessionId;
            SessionToken = sessionToken;
            GameLiftPlayerSession = playerSessionId;
            
            // The meta server is queried only outside dev mode and only when ClientState is
            // Regular; every other case builds a fake successful response here.
            if (!StaticConfigurationManager.GameServerConfiguration.DevMode && GameManager.ClientState == ClientStateType.Regular)
            {
                if (relogin)
                {
                    InternalMetaServerWrapper.InternalLogin(sessionToken, gameSessionId, playerSessionId, OnInternalReloginResponse, true);
                } else {
                    InternalMetaServerWrapper.InternalLogin(sessionToken, gameSessionId, playerSessionId, OnInternalLoginResponse);
                }
            }
            else
            {
                // In this branch a relogin also goes to OnInternalLoginResponse. There, a
                // controller already registered under SessionToken ends the handler early. The
                // name is "OfflinePlayer" plus a number from Random.Range(100, 999), so 100 to
                // 998, when the state is Regular, and a single space otherwise. Items are the
                // client's armory items, or null when no client instance exists.
                var serverResposne = new ServerResponse();
                var loginResponse = new InternalLoginResponse
                {
                    Name = GameManager.ClientState == ClientStateType.Regular ? $"OfflinePlayer{UnityEngine.Random.Range(100, 999)}" : " ",
                    PlayerId = sessionToken,
                    PlayerData = new PlayerData { Rank = 1 },
                    Items = PlayerMetaStateClientManager.ClientInstance == null ? null : PlayerMetaStateClientManager.ClientInstance.ArmoryItems.ToArray()
                };

                OnInternalLoginResponse(new Response<InternalLoginResponse>(serverResposne, loginResponse));
            }
        }

        /// <summary>
        /// With a takeover, SessionToken becomes the human's token, while PlayerId still uses the
        /// sessionToken argument. If the human's controller is still registered under that token,
        /// the handler takes the reconnect path instead of creating a controller. Rank comes from
        /// Random.Range(1, 20), giving 1 to 19.
        /// </summary>
        public void BotLogin(string name, string sessionToken, PlayerControllerServer humanPlayerTakeover = null)
        {
            SessionToken = humanPlayerTakeover != null ? humanPlayerTakeover.SessionToken : sessionToken;

            var serverResposne = new ServerResponse();
            var loginResponse = new InternalLoginResponse
            {
                Name = name,
                StatusCode = StatusCodeType.Ok,
                PlayerId = sessionToken,
                PlayerData = new PlayerData { Rank = UnityEngine.Random.Range(1, 20) },
            };

            OnInternalLoginResponse(new Response<InternalLoginResponse>(serverResposne, loginResponse));
        }

        #endregion Methods

        #region Event Handlers

        private void OnInternalLoginResponse(Response<InternalLoginResponse> response)
        {
            // Unity's overloaded bool check treats a destroyed object as false. This catches
            // replies that arrive after teardown, because this method is passed as a callback.
            if (!this || !gameObject)
            {
                // Controller has since been destroyed, kill this callback.
                return;
            }

            // Both the transport-level result and the payload's own status must be OK.
            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning("Player internal login failed.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            // The lookup uses the stored SessionToken, not the PlayerId in the response.
            var existingPlayerController = ServerPlayerManager.GetPlayerControllerBySessionToken(SessionToken);
            if (existingPlayerController != null)
            {
                // A match means this proxy is already bound to that controller, so only a log is
                // needed.
                if (existingPlayerController == _playerProxy.ServerController)
                {
                    Debug.LogFormat("Reconnection complete, connection: {0} id: {1}", connectionToClient.connectionId, existingPlayerController.PlayerId);
                }
                else
                {
                    ReconnectExistingPlayer(existingPlayerController);
                }

                return;
            }

            // This check is skipped when connectionToClient is null. Otherwise, with
            // DisconnectDuplicateLogins on, a PlayerId that is already registered is refused.
            if (connectionToClient != null && StaticConfigurationManager.GameServerConfiguration.DisconnectDuplicateLogins &&
                ServerPlayerManager.IsPlayerIdAlreadyRegistered(response.ResponseData.PlayerId))
            {
                Debug.LogWarningFormat("Duplicate player ID, connection: {0} id: {1}", connectionToClient.connectionId, response.ResponseData.PlayerId);
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }

            // InstantiateController must run first, because the next line reads the
            // ServerController it creates.
            _playerProxy.InstantiateController();
            _playerProxy.ServerController.LoggedIn(SessionToken, response.ResponseData, GameLiftPlayerSession, ClientSessionId, _clientGameVersion, _clientApplicationPlatform, _clientUdid);
            Debug.Log($"Player (Name: {response.ResponseData.Name}) validated.");
        }

        /// <summary>
        /// This handler only refreshes data and relies on ServerController already existing from an
        /// earlier login.
        /// </summary>
        public void OnInternalReloginResponse(Response<InternalLoginResponse> response)
        {
            if (!this || !gameObject)
            {
                // Controller has since been destroyed, kill this callback.
                return;
            }

            if (!response.IsOk || !response.ResponseData.IsOk)
            {
                Debug.LogWarning("Player internal relogin failed.");
                WelrenexNetworkManager.Instance.DisconnectClient(connectionToClient, ForcedDisconnectionType.WrongCredentials);
                return;
            }


            _playerProxy.ServerController.DataUpdated(response.ResponseData);
            Debug.Log($"Player (Name: {response.ResponseData.Name}) validated.");
        }

        /// <summary>
        /// Both the found controller and any controller currently on this proxy are flagged. The
        /// null check covers a proxy that has none yet. The proxy is then bound to the existing
        /// client and server controllers.
        /// </summary>
        [Server]
        private void ReconnectExistingPlayer(PlayerControllerServer existingPlayerController)
        {
            Debug.Log("Player reconnected, attempting to return control.");

            existingPlayerController.FlagControllerForReconnection();

            if (_playerProxy.ServerController != null)
            {
                _playerProxy.ServerController.FlagControllerForReconnection();
            }

            _playerProxy.BindControllers(existingPlayerController.ClientController, existingPlayerController);
        }

        #endregion Event Handlers

        /// <summary>
        /// The seven strings are read in the same order CallCmdLogin writes them. Changing one
        /// order without the other shifts every argument.
        /// </summary>
        protected static void InvokeCmdCmdLogin(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdLogin called on client.");
                return;
            }
            ((LoginController)obj).CmdLogin(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString());
        }

        /// <summary>
        /// Reads four strings in the order CallCmdUpdatePlayerData writes them.
        /// </summary>
        protected static void InvokeCmdCmdUpdatePlayerData(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkServer.active)
            {
                Debug.LogError("Command CmdUpdatePlayerData called on client.");
                return;
            }
            ((LoginController)obj).CmdUpdatePlayerData(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadString());
        }

        public void CallCmdLogin(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId, string clientGameVersion, string clientApplicationPlatform, string clientUdid)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdLogin called on server.");
                return;
            }

            // On a host the command runs in-process with no serialization.
            if (isServer)
            {
                CmdLogin(sessionToken, gameSessionId, playerSessionId, clientSessionId, clientGameVersion, clientApplicationPlatform, clientUdid);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            // The server uses this ID to pick the delegate, so it must equal the value registered
            // in the static constructor.
            networkWriter.WritePackedUInt32((uint)LoginController.kCmdCmdLogin);
            // The netId lets the receiving side find this object before the arguments are read.
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(sessionToken);
            networkWriter.Write(gameSessionId);
            networkWriter.Write(playerSessionId);
            networkWriter.Write(clientSessionId);
            networkWriter.Write(clientGameVersion);
            networkWriter.Write(clientApplicationPlatform);
            networkWriter.Write(clientUdid);
            // Channel 4 matches the Command attribute on CmdLogin.
            base.SendCommandInternal(networkWriter, 4, "CmdLogin");
        }

        public void CallCmdUpdatePlayerData(string sessionToken, string gameSessionId, string playerSessionId, string clientSessionId)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("Command function CmdUpdatePlayerData called on server.");
                return;
            }

            if (isServer)
            {
                CmdUpdatePlayerData(sessionToken, gameSessionId, playerSessionId, clientSessionId);
                return;
            }
            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write((short)0);
            networkWriter.Write((short)5);
            // Must match the ID registered for InvokeCmdCmdUpdatePlayerData.
            networkWriter.WritePackedUInt32((uint)LoginController.kCmdCmdUpdatePlayerData);
            networkWriter.Write(GetComponent<NetworkIdentity>().netId);
            networkWriter.Write(sessionToken);
            networkWriter.Write(gameSessionId);
            networkWriter.Write(playerSessionId);
            networkWriter.Write(clientSessionId);
            base.SendCommandInternal(networkWriter, 4, "CmdUpdatePlayerData");
        }

        /// <summary>
        /// Runs once per type before any instance is used. It pairs each command ID with its Invoke
        /// delegate so that incoming messages can be dispatched.
        /// </summary>
        static LoginController()
        {
            LoginController.kCmdCmdLogin = -290552280;
            NetworkBehaviour.RegisterCommandDelegate(typeof(LoginController), LoginController.kCmdCmdLogin, new NetworkBehaviour.CmdDelegate(LoginController.InvokeCmdCmdLogin));
            LoginController.kCmdCmdUpdatePlayerData = 666669963;
            NetworkBehaviour.RegisterCommandDelegate(typeof(LoginController), LoginController.kCmdCmdUpdatePlayerData, new NetworkBehaviour.CmdDelegate(LoginController.InvokeCmdCmdUpdatePlayerData));
            NetworkCRC.RegisterBehaviour("LoginController", 0);
        }

        /// <summary>
        /// Assigned only in the static constructor, and used by both the senders and the
        /// registration.
        /// </summary>
        private static int kCmdCmdLogin;
        private static int kCmdCmdUpdatePlayerData;
    }
}
