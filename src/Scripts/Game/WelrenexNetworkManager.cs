/*
 * Runs the multiplayer networking for the game as a dedicated server, a host, or a client, built
 * on Unity's legacy UNET NetworkManager. Start tunes the connection settings and picks a mode from
 * the client state, the meta-server login and a "-t" command-line switch. A server does not accept
 * connections until the meta server (or a fallback) has supplied its parameters. It then gates
 * each connection behind a version handshake before spawning that player. Clients run a connection
 * timeout, answer the handshake (loading the server's asset version first when assets load
 * remotely), and turn forced or unexpected disconnects into a popup or a reconnect. On the server,
 * a player's disconnect tears down their controller, reports the departure to the meta server and
 * updates the player count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Lobby.Armory;
using System.Security.Authentication;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Serialization;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Types;
using Assets.Scripts.Units.Network;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.BuildTool;
using MideRel.ServerComms.GameServerComms;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Random = UnityEngine.Random;

/// <summary>
/// One live instance is expected; duplicates are destroyed in Start, and shared state lives in
/// static fields and events that OnDestroy resets.
/// </summary>
public class WelrenexNetworkManager : NetworkManager
{
    /// <summary>
    /// Keys into _serverUrls; JoinAws picks between these entries from the client configuration
    /// flags, not from the RemoteServerUrl field.
    /// </summary>
    public enum RemoteServerUrls
    {
        DevServer,
        QAServer,
    }

    /// <summary>
    /// Reason for the most recent disconnect, shared by the timeout, the force-disconnect handler
    /// and OnClientDisconnect; HandleForcedDisconnection reads it when building the popup and again
    /// when Confirm is clicked.
    /// </summary>
    private Assets.Scripts.Types.ForcedDisconnectionType _forcedDisconnectionType;
    public RemoteServerUrls RemoteServerUrl = RemoteServerUrls.DevServer;
    /// <summary>
    /// Static, so subscribers outlive any one manager; it is raised only when the player confirms
    /// the connection-lost popup.
    /// </summary>
    public static event Action<Assets.Scripts.Types.ForcedDisconnectionType> ClientDisconnectedForcefully;
    public static event Action ClientDisconnectedFromServer;
    public event Action<PlayerControllerServer> EndPlayerDisconnection;
    public event Action<PlayerControllerServer> StartPlayerDisconnection;
    public event Action ServerStarted;
    public event Action ClientStarted;

    /// <summary>
    /// Only the live instance tears down networking, so a destroyed duplicate cannot shut down the
    /// real session. The steps clear the role flags, stop client, server and host, drop server
    /// players, reset UNET's static server and client scene, then shut the manager down. The static
    /// PlayerLoggedIn handler is unsubscribed and the instance flags are cleared so the next
    /// Instance lookup searches again.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance != null && _instance != this)
        {
            return;
        }

        IsClient = false;
        IsServer = false;
        StopClient();
        StopServer();
        StopHost();

        ServerPlayerManager.Clear();

        NetworkServer.Reset();

        ClientScene.DestroyAllClientObjects();
        ClientScene.ClearSpawners();
        NetworkManager.Shutdown();

        PlayerControllerServer.PlayerLoggedIn -= OnPlayerLoggedIn;

        ConnectedPlayerAmountChanged = null;
        EndPlayerDisconnection = null;
        StartPlayerDisconnection = null;
        ServerStarted = null;
        ClientDisconnectedFromServer = null;
        _instance = null;
        _wasInstanceInitiated = false;
    }

    /// <summary>
    /// Seconds ConnectTimeout waits after a client starts before treating the attempt as failed.
    /// </summary>
    [Range(5, 60)]
    [Tooltip("The time in seconds to wait before giving up on connecting to server")]
    [SerializeField]
    private float _clientConnectionTimeout = 10f;

    /// <summary>
    /// The indexer throws KeyNotFoundException for any enum value missing from this map.
    /// </summary>
    private readonly Dictionary<RemoteServerUrls, string> _serverUrls =
        new Dictionary<RemoteServerUrls, string>
        {
            {RemoteServerUrls.DevServer, "203.0.113.10"},
            {RemoteServerUrls.QAServer, "qa-server.example"},
        };

    /// <summary>
    /// Resolves the inspector-selected RemoteServerUrl through _serverUrls.
    /// </summary>
    private string remoteServerUrlString => _serverUrls[RemoteServerUrl];

    private NetworkClient _client;
    private int _connectedPlayerAmount;
    private static WelrenexNetworkManager _instance;
    private ConnectionType _connectionType;
    private bool _connectLocally = false;
    /// <summary>
    /// Static readonly, so it is built once when the type is initialised and every instance reports
    /// the same "S_" plus GUID value.
    /// </summary>
    private static readonly string _serverId = string.Format("{0}_{1}", "S", Guid.NewGuid());

    private const string GameLiftGameSessionDevKey = "safeword";

    /// <summary>
    /// The handshake uses this one id in both directions: server to client carries the version,
    /// client to server carries the empty reply.
    /// </summary>
    private const short HandshakeBeginMsgType = 56;
    private const short ForceDisconnectMsgType = 61;
    /// <summary>
    /// Channel index passed to every SendByChannel call in this class.
    /// </summary>
    private const int ReliableSequencedChannel = 4;

    /// <summary>
    /// Static so values set by SetGameServerParameters before a scene load are still there for the
    /// manager in the new scene; JoinAws reads them in its default branch.
    /// </summary>
    private static string _serverUrl;
    private static int _port;

    /// <summary>
    /// Handle of the running ConnectTimeout, kept so a connect or disconnect can stop it; null when
    /// none is running.
    /// </summary>
    private Coroutine _connectionTimeoutCoroutine;
    private const float DELAYED_CLIENT_DISCONNECT_TIME = 5;

    /// <summary>
    /// One entry per server connection, added in OnServerConnect and removed in OnServerDisconnect;
    /// OnServerReady and OnServerCompleteHandshake consult it.
    /// </summary>
    private readonly Dictionary<NetworkConnection, HandshakeData> _connectionHandshakes =
        new Dictionary<NetworkConnection, HandshakeData>();

    public int ConnectedPlayerAmount
    {
        get { return _connectedPlayerAmount; }
        // The setter raises ConnectedPlayerAmountChanged with the new value on every assignment,
        // even when the value is unchanged.
        set
        {
            _connectedPlayerAmount = value;
            ConnectedPlayerAmountChanged.SafeInvoke(value);
        }
    }

    public static string ServerId
    {
        get { return _serverId; }
    }

    public event Action<int> ConnectedPlayerAmountChanged;

    /// <summary>
    /// The first lookup searches the scene; if nothing is found the flag stays false and later
    /// calls search again. Once an instance has been found, a null reference is only searched for
    /// again while the UNET singleton still exists. OnDestroy resets both fields.
    /// </summary>
    public static WelrenexNetworkManager Instance
    {
        get
        {
            if (_instance == null && !_wasInstanceInitiated)
            {
                _instance = FindObjectOfType<WelrenexNetworkManager>();
                _wasInstanceInitiated = _instance != null;
            }
            else if (_instance == null && singleton != null && _wasInstanceInitiated) // Serializer Dump hack
            {
                _instance = FindObjectOfType<WelrenexNetworkManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Static role flags set by Host, Server, JoinLocal, JoinAws and SimpleServer; OnStartServer
    /// also sets IsServer.
    /// </summary>
    public static bool IsClient { get; private set; }
    public static bool IsServer { get; private set; }

    public bool IsConnected
    {
        get
        {
            // Short-circuits so _client is only touched when this process is a client.
            return IsClient && _client.isConnected;
        }
    }

    public static string GameSessionId { get; private set; }
    public static string PlayerSessionId { get; private set; }

    private enum ConnectionType
    {
        Local,
        Remote
    }

    private static bool _wasInstanceInitiated = false;
    public static int GameliftPort = 0;

    /// <summary>
    /// The metadata coroutine and promise-exception listener start before the duplicate check, so
    /// they run even for an instance that then removes itself. Destroy(this) removes only the
    /// component, not its GameObject.
    /// </summary>
    private void Start()
    {
        StartCoroutine(DynamicAbilityMetadataManager.InitData());

        PromiseUtils.ListenToUnhandledPromiseExceptions();

        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        runInBackground = false;
        Application.targetFrameRate = 30;

        // Connection settings are written before any Start* call so the client or server is
        // created with them.
        connectionConfig.NetworkDropThreshold = 40;

        maxDelay = 0.01f;
        connectionConfig.PacketSize = 1024;
        connectionConfig.MaxCombinedReliableMessageCount = 5;
        connectionConfig.MaxCombinedReliableMessageSize = 400;
        connectionConfig.MaxSentMessageQueueSize = 256;

        connectionConfig.AcksType = ConnectionAcksType.Acks64;

        _connectLocally = StaticConfigurationManager.ClientConfiguration.ConnectLocal;

        // A "-t" argument forces local connection and starts the mode named by the next argument,
        // parsed case-insensitively; for example "-t host" calls Host.
        string[] args = Environment.GetCommandLineArgs();

        if (args != null)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-t")
                {
                    _connectLocally = true;
                    BuildToolConsts.ClientType clientType = (BuildToolConsts.ClientType) Enum.Parse(typeof(BuildToolConsts.ClientType), args[i + 1], true);
                    SetClientType(clientType);
                }
            }
        }

        // Only a process already logged in to the meta server loads scene index 8 additively.
        if (MetaServerWrapper.LoginResponse != null)
        {
            SceneUtil.TryLoadSceneAdditive(8, false);
        }

        // A non-regular client state always hosts. A regular client joins only when logged in and
        // not in DevMode, locally or remotely by _connectLocally; otherwise nothing is started
        // here.
        if (GameManager.ClientState != ClientStateType.Regular)
        {
            Host();
        }
        else if (MetaServerWrapper.LoginResponse != null && !StaticConfigurationManager.GameServerConfiguration.DevMode)
        {
            if (_connectLocally)
            {
                JoinLocal();
            }
            else
            {
                JoinAws();
            }
        }
    }

    /// <summary>
    /// Maps a build-tool client type to a start mode; a value not listed does nothing.
    /// </summary>
    private void SetClientType(BuildToolConsts.ClientType clientType)
    {
        switch (clientType)
        {
            case BuildToolConsts.ClientType.Server:
                Server();
                break;

            case BuildToolConsts.ClientType.Host:
                Host();
                break;

            case BuildToolConsts.ClientType.Local:
                JoinLocal();
                break;

            case BuildToolConsts.ClientType.Remote:
                JoinAws();
                break;
        }
    }

    /// <summary>
    /// Non-regular client states skip the meta server, apply the Fallback parameters and start
    /// listening at once. Otherwise listening waits for OnServerStartedCallback.
    /// </summary>
    private void InitServer()
    {
        if (GameManager.ClientState != ClientStateType.Regular) // No need to init local servers
        {
            UpdateServerParams(ServerParams.Fallback);

            OnServerStartComplete();
            return;
        }

        InternalMetaServerWrapper.ServerStarted(OnServerStartedCallback);
    }

    private void UpdateServerParams(ServerParams serverParams)
    {
        GlobalConfigManager.instance.UpdateConfig(serverParams);
        ScoreManager.UpdateScoreModifiers(serverParams);
    }

    /// <summary>
    /// A failed request at either the transport or the response level quits the application instead
    /// of running with unknown parameters.
    /// </summary>
    private void OnServerStartedCallback(Response<ServerStartedResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            Debug.LogErrorFormat("Server Start request has failed!\n{0}\n{1}", response.ServerResponse.ResponseStatus, response.ServerResponse.ErrorMessage);
            Application.Quit();
            return;
        }

        // On success the config and score modifiers are updated and the shared clock is set from
        // the server timestamp. When assets load remotely, listening waits until the server's
        // asset version has loaded, so no client connects before the server's version is in place.
        UpdateServerParams(response.ResponseData.ServerParams);

        var serverTime = DateTimeUtil.FromUnixTimestamp(response.ResponseData.Timestamp);
        DateTimeUtil.SetUnixDateTime(serverTime);

        if (StaticConfigurationManager.SharedConfiguration.LoadAssetsRemotely)
        {
            GameResourceSerializationManager.LoadVersion(response.ResponseData.Version)
                .Then(OnServerStartComplete);
        }
        else
        {
            OnServerStartComplete();
        }
    }

    /// <summary>
    /// Reverses the dontListen set in OnStartServer and opens the server port; ServerStarted is
    /// raised only after listening has begun.
    /// </summary>
    private void OnServerStartComplete()
    {
        UnityEngine.Debug.Log("Server started, listening to connections.");
        NetworkServer.dontListen = false;
        NetworkServer.Listen(networkPort);
        ServerStarted.SafeInvoke();
    }

    public void SetDefaultForcedDisconnectionType(Assets.Scripts.Types.ForcedDisconnectionType forcedDisconnectionType)
    {
        _forcedDisconnectionType = forcedDisconnectionType;
    }

    /// <summary>
    /// Ignored unless this process is a connected client. The reason is stored before disconnecting
    /// so the popup shows it.
    /// </summary>
    public void HandleForcedDisconnectionClient(Assets.Scripts.Types.ForcedDisconnectionType forcedDisconnectionType)
    {
        if(!IsClient || !_client.isConnected) { return; }

        _forcedDisconnectionType = forcedDisconnectionType;
        _client.Disconnect();
        _client.Shutdown();

        HandleForcedDisconnection();
    }

    /// <summary>
    /// Starts a server with no meta-server request or config update, listening immediately.
    /// </summary>
    public void SimpleServer(bool isClient = false)
    {
        IsClient = isClient;
        IsServer = true;

        StartServer();
        OnServerStartComplete();

        ClientStarted.SafeInvoke();
    }

    /// <summary>
    /// Tutorial phases and flags are set before Host so the hosted session starts in tutorial mode.
    /// </summary>
    public void Tutorial()
    {
        TutorialFlowManager.InitializeTutorialPhases(LobbyTutorialPhase.New, GameTutorialPhase.New);
        TutorialFlowManager.SetTutorial(true, true);

        Host();
    }

    /// <summary>
    /// Marks this process as both client and server, uses the dev session key, and records Local so
    /// Reconnect rejoins locally. StartHost runs OnStartServer, which stops listening; InitServer
    /// later opens it again.
    /// </summary>
    public void Host()
    {
        IsClient = true;
        IsServer = true;

        ClientStarted.SafeInvoke();

        GameSessionId = GameLiftGameSessionDevKey;

        _connectionType = ConnectionType.Local;
        _client = StartHost();

        if (MonoSingleton<GameUIManager>.instance != null)
        {
            MonoSingleton<GameUIManager>.instance.HideNetworkUi();
        }

        InitServer();
    }

    /// <summary>
    /// A non-zero GameliftPort replaces the inspector port before the server starts; with the
    /// default 0, networkPort is left as configured.
    /// </summary>
    public void Server()
    {
        IsClient = false;
        IsServer = true;

        if (WelrenexNetworkManager.GameliftPort != 0)
        {
            this.networkPort = WelrenexNetworkManager.GameliftPort;
        }

        StartServer();

        if (MonoSingleton<GameUIManager>.instance != null)
        {
            MonoSingleton<GameUIManager>.instance.HideNetworkUi();
        }

        InitServer();

        if(MonoSingleton<ArmoryUiManager>.instance!=null)
        {
            Destroy(MonoSingleton<ArmoryUiManager>.instance.gameObject);
        }
    }

    /// <summary>
    /// Connects to localhost on the configured networkPort and records Local for Reconnect.
    /// </summary>
    public void JoinLocal()
    {
        IsServer = false;
        IsClient = true;

        ClientStarted.SafeInvoke();

        GameSessionId = GameLiftGameSessionDevKey;

        _connectionType = ConnectionType.Local;
        networkAddress = "localhost";

        _client = StartClient();

        if (MonoSingleton<GameUIManager>.instance != null)
        {
            MonoSingleton<GameUIManager>.instance.HideNetworkUi();
        }
    }

    /// <summary>
    /// The QA flag takes precedence over the dev flag; both use the dev session key and keep
    /// networkPort. Otherwise the address and port come from SetGameServerParameters, and
    /// GameSessionId keeps the value stored there.
    /// </summary>
    public void JoinAws()
    {
        IsServer = false;
        IsClient = true;

        ClientStarted.SafeInvoke();

        _connectionType = ConnectionType.Remote;
        if (StaticConfigurationManager.ClientConfiguration.UseQaServer)
        {
            GameSessionId = GameLiftGameSessionDevKey;

            networkAddress = _serverUrls[RemoteServerUrls.QAServer];
        }
        else if (StaticConfigurationManager.ClientConfiguration.UseDevServer)
        {
            GameSessionId = GameLiftGameSessionDevKey;

            networkAddress = _serverUrls[RemoteServerUrls.DevServer];
        }
        else
        {
            networkAddress = _serverUrl;
            networkPort = _port;
        }

        UnityEngine.Debug.Log("Connecting to " + networkAddress + ":" + networkPort);
        _client = StartClient();

        if (MonoSingleton<GameUIManager>.instance != null)
        {
            MonoSingleton<GameUIManager>.instance.HideNetworkUi();
        }
    }

    /// <summary>
    /// A new timeout starts on every client start, including reconnects.
    /// </summary>
    public override void OnStartClient(NetworkClient client)
    {
        base.OnStartClient(client);
        _connectionTimeoutCoroutine = StartCoroutine(ConnectTimeout());
    }

    /// <summary>
    /// The handle is cleared first so TryStopConnectionTimeoutCoroutine never stops a finished
    /// coroutine. A client still unconnected after the wait gets the Timeout popup.
    /// </summary>
    private IEnumerator ConnectTimeout()
    {
        yield return new WaitForSeconds(_clientConnectionTimeout);

        _connectionTimeoutCoroutine = null;

        if (_client.isConnected)
        {
            yield break;
        }

        _forcedDisconnectionType = ForcedDisconnectionType.Timeout;

        HandleForcedDisconnection();
    }

    /// <summary>
    /// Servers are never sent back to the preloader; only clients without a live connection are.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        // Load back to landing if not connected to server
        if (pause && !IsServer && !IsConnected)
        {
            Scenes.LoadScene(Types.CobraSceneType.Preloader);
        }
    }

    private void OnApplicationQuit()
    {
        // Safeguard against skipping until disconnection event takes effect, see SKORP-3621
        if (PlayerControllerClient.Me != null)
        {
            PlayerControllerClient.Me.ForceClientDisconnect();
        }
    }

    /// <summary>
    /// The timeout is stopped and both client handlers are registered on this connection before
    /// base.OnClientConnect runs, so handshake and force-disconnect messages have handlers when
    /// they arrive.
    /// </summary>
    public override void OnClientConnect(NetworkConnection conn)
    {
        TryStopConnectionTimeoutCoroutine();

        conn.RegisterHandler(HandshakeBeginMsgType, OnClientHandshakeBegin);
        conn.RegisterHandler(ForceDisconnectMsgType, OnClientForceDisconnect);

        base.OnClientConnect(conn);

        if (MonoSingleton<PopupManager>.instance != null)
        {
            MonoSingleton<PopupManager>.instance.Close();
        }
    }

    /// <summary>
    /// A message that cannot be read is treated as WrongCredentials so the client still disconnects
    /// with a popup.
    /// </summary>
    private void OnClientForceDisconnect(NetworkMessage netMsg)
    {
        ForcedDisconnectionType disconnectionType;
        try
        {
            var msg = netMsg.ReadMessage<ForceDisconnectionMessage>();
            disconnectionType = msg.forcedDisconnectionType;
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Failed to read forced disconnection message: {0}", e);
            disconnectionType = ForcedDisconnectionType.WrongCredentials;
        }

        HandleForcedDisconnectionClient(disconnectionType);
    }

    /// <summary>
    /// Null or closed connections are ignored. A connection that is not ready is dropped at once
    /// with no message. A ready one gets the reason first and is dropped after
    /// DELAYED_CLIENT_DISCONNECT_TIME seconds only if still connected.
    /// </summary>
    public void DisconnectClient(NetworkConnection connection, ForcedDisconnectionType disconnectionType)
    {
        if (connection == null || !connection.isConnected) { return; }

        if (!connection.isReady)
        {
            connection.Disconnect();
            return;
        }

        Debug.LogWarningFormat("Force Disconnected Client, Reason: {0}", disconnectionType);
        connection.SendByChannel(ForceDisconnectMsgType, new ForceDisconnectionMessage(disconnectionType), ReliableSequencedChannel);
        StartCoroutine(DelayedClientDisconnect(connection));
    }

    /// <summary>
    /// The "!this" check stops the coroutine if the manager was destroyed during the wait.
    /// </summary>
    private IEnumerator DelayedClientDisconnect(NetworkConnection connection)
    {
        yield return new WaitForSeconds(DELAYED_CLIENT_DISCONNECT_TIME);

        if (!this || connection == null || !connection.isConnected)
        {
            yield break;
        }

        connection.Disconnect();
    }

    /// <summary>
    /// Client side of the handshake. The handler is removed so the step is handled once per
    /// connection. A pure client with remote assets loads the server's version before replying. A
    /// host, or a client without remote assets, replies at once with an empty message that the
    /// server's OnServerCompleteHandshake consumes.
    /// </summary>
    private void OnClientHandshakeBegin(NetworkMessage netMsg)
    {
        NetworkConnection clientConnection = netMsg.conn;

        clientConnection.UnregisterHandler(HandshakeBeginMsgType);

        if (StaticConfigurationManager.SharedConfiguration.LoadAssetsRemotely &&
            !IsServer)
        {
            var msg = netMsg.ReadMessage<HandshakeMessage>();
            string rVer = msg.Version;
            GameResourceSerializationManager.LoadVersion(rVer)
                .Then(() =>
                {
                    _client.connection.SendByChannel(
                        HandshakeBeginMsgType, new EmptyMessage(),
                        ReliableSequencedChannel);
                });
        }
        else
        {
            clientConnection.SendByChannel(HandshakeBeginMsgType, new EmptyMessage(),
            ReliableSequencedChannel);
        }
    }

    /// <summary>
    /// Network time steps are tied to the physics fixed step.
    /// </summary>
    public static float NetworkDeltaTime
    {
        get { return Time.fixedDeltaTime; }
    }

    /// <summary>
    /// After the base handling, the timeout is stopped and listeners are told before the stored
    /// reason is acted on. ShouldReconnect triggers Reconnect, and HandleForcedDisconnection still
    /// runs afterwards for the popup.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {

        base.OnClientDisconnect(conn);
        UnityEngine.Debug.Log("Disconnected from game server");

        TryStopConnectionTimeoutCoroutine();

        WelrenexNetworkManager.ClientDisconnectedFromServer.SafeInvoke();

        if (_forcedDisconnectionType == ForcedDisconnectionType.ShouldReconnect)
        {
            Reconnect();
        }

        HandleForcedDisconnection();
    }

    /// <summary>
    /// Safe to call when no timeout is running.
    /// </summary>
    private void TryStopConnectionTimeoutCoroutine()
    {
        if (_connectionTimeoutCoroutine == null)
        {
            return;
        }

        StopCoroutine(_connectionTimeoutCoroutine);
        _connectionTimeoutCoroutine = null;
    }

    /// <summary>
    /// Rejoins using the connection type recorded by the last Join or Host call; any other value
    /// throws.
    /// </summary>
    private void Reconnect()
    {
        UnityEngine.Debug.Log("Got disconnected, attemping to reconnect...");

        switch (_connectionType)
        {
            case ConnectionType.Local:
                JoinLocal();
                break;
            case ConnectionType.Remote:
                JoinAws();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// NormalDisconnection shows nothing. Any other reason shows a popup that can only be dismissed
    /// with Confirm. The confirm callback reads _forcedDisconnectionType when clicked, not when the
    /// popup was built.
    /// </summary>
    private void HandleForcedDisconnection()
    {
        if (_forcedDisconnectionType == Assets.Scripts.Types.ForcedDisconnectionType.NormalDisconnection)
        {
            return;
        }

        ConnectionLostPopupRequest request = new ConnectionLostPopupRequest(PopupButtonType.Confirm, _forcedDisconnectionType);
        request.HasCloseButton = false;
        request.BodyClickCloses = false;

        request.ConfirmClickedCallback = (inRequest) =>
        {
            ClientDisconnectedForcefully.SafeInvoke(_forcedDisconnectionType);

            if (_forcedDisconnectionType == Assets.Scripts.Types.ForcedDisconnectionType.WrongVersion)
            {
                Utils.PopupUtils.ShowNewGameVersionPopup();
            }

            // Returns to the preloader only if the client did not reconnect meanwhile.
            if (!_client.isConnected)
            {
                Scenes.LoadScene(Types.CobraSceneType.Preloader);
            }
        };

        PopupManager.ShowPopup(request);
    }

    /// <summary>
    /// dontListen is set so no client connects until OnServerStartComplete. The static
    /// PlayerLoggedIn subscription is removed again in OnDestroy.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        NetworkServer.dontListen = true;
        IsServer = true;

        PlayerControllerServer.PlayerLoggedIn += OnPlayerLoggedIn;

        NetworkServer.RegisterHandler(HandshakeBeginMsgType, OnServerCompleteHandshake);
    }

    /// <summary>
    /// Only logged-in players are counted; CleanupPlayerController decrements only for logged-in
    /// players, keeping the count balanced.
    /// </summary>
    private void OnPlayerLoggedIn(PlayerControllerServer playerControllerServer)
    {
        ConnectedPlayerAmount += 1;
        Debug.LogFormat("Player {0} logged in, total: {1}", playerControllerServer.IsBot ? "(BOT)" : string.Empty, ConnectedPlayerAmount);
    }

    /// <summary>
    /// True only for a tracked connection whose handshake reply has arrived.
    /// </summary>
    private bool IsHandshakeComplete(NetworkConnection conn)
    {
        return conn != null && _connectionHandshakes.ContainsKey(conn) && _connectionHandshakes[conn].DidComplete;
    }

    public override void OnServerConnect(NetworkConnection newConnection)
    {
        base.OnServerConnect(newConnection);
        Debug.LogFormat("New connection made ({0})", newConnection.connectionId);

        // Dictionary.Add throws if the same connection is added twice.
        _connectionHandshakes.Add(newConnection, new HandshakeData());
    }

    /// <summary>
    /// Until the handshake completes, the connection is held not ready and sent the server's asset
    /// version; the client's reply leads to OnServerCompleteHandshake, which makes it ready.
    /// </summary>
    public override void OnServerReady(NetworkConnection conn)
    {
        if (IsHandshakeComplete(conn))
        {
            base.OnServerReady(conn);
        }
        else
        {
            NetworkServer.SetClientNotReady(conn);

            conn.SendByChannel(HandshakeBeginMsgType, new HandshakeMessage(GameResourceSerializationManager.CurrentVersion),
                ReliableSequencedChannel);
        }
    }

    /// <summary>
    /// Per-connection handshake state stored in _connectionHandshakes.
    /// </summary>
    private class HandshakeData
    {
        public bool DidComplete;
    }

    /// <summary>
    /// Relies on the entry created in OnServerConnect. It marks the handshake done, spawns the
    /// player prefab as player controller 0 for the connection, and only then marks it ready.
    /// </summary>
    private void OnServerCompleteHandshake(NetworkMessage netMsg)
    {
        NetworkConnection connection = netMsg.conn;

        if (IsHandshakeComplete(connection))
        {
            Debug.LogError("Tried completing handshake twice for connection!");
            return;
        }

        _connectionHandshakes[connection].DidComplete = true;

        GameObject go = Instantiate(playerPrefab);
        NetworkServer.AddPlayerForConnection(connection, go, 0);

        NetworkServer.SetClientReady(connection);
    }

    /// <summary>
    /// The handshake entry is dropped first. A connection owning no objects gets the default
    /// handling only. Otherwise the owned ids are copied with ToList, since destroying objects
    /// during cleanup changes that set.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        if (conn != null)
        {
            _connectionHandshakes.Remove(conn);
        }

        if (conn == null || conn.clientOwnedObjects == null || conn.clientOwnedObjects.Count == 0)
        {
            base.OnServerDisconnect(conn);
            return;
        }

        Debug.Log(string.Format("Detected player disconnect: Destroying objects ({0}).", conn.clientOwnedObjects.Count));
        var networkInstances = conn.clientOwnedObjects.ToList();

        foreach (NetworkInstanceId ins in networkInstances)
        {
            GameObject go = NetworkServer.FindLocalObject(ins);

            if (go == null)
            {
                Debug.LogWarning("Tried to destroy player object, but can't find it!");
                continue;
            }

            PlayerProxy proxy = go.GetComponent<PlayerProxy>();
            if (proxy == null)
            {
                Debug.LogWarning("Tried to destroy player controller server, but can't find it!");
                continue;
            }

            if (proxy.ServerController == null)
            {
                Debug.LogWarning("Tried to destroy player controller server, but it's null!");
                continue;
            }

            // While a disconnect is being simulated, base handling is delayed 6 seconds and the
            // method returns at once.
            if (proxy.ServerController.IsSimulatingDisconnection)
            {
                Debug.Log("Simulating reconnection for player, delaying disconnection...");
                StartCoroutine(DelayedDisconnectSimulation(conn, 6));
                return;
            }

            // A non-Ok lastError reports the departure as a disconnect rather than a normal leave.
            // Bots get StartPlayerDisconnection but skip CleanupPlayerController.
            CleanupGameliftSession(conn.lastError != NetworkError.Ok, proxy.ServerController);
            this.StartPlayerDisconnection.SafeInvoke(proxy.ServerController);

            if (proxy.ServerController != null && !proxy.ServerController.IsBot)
            {
                CleanupPlayerController(proxy.ServerController);
            }
        }

        base.OnServerDisconnect(conn);
    }

    /// <summary>
    /// Runs only the base disconnect after the delay, without the cleanup steps in
    /// OnServerDisconnect.
    /// </summary>
    private IEnumerator DelayedDisconnectSimulation(NetworkConnection conn, int delay)
    {
        yield return new WaitForSeconds(delay);
        base.OnServerDisconnect(conn);
    }

    /// <summary>
    /// The networked object is destroyed for any non-null controller. The count, registry and
    /// disconnect steps run only for logged-in players, matching OnPlayerLoggedIn. When the last
    /// human leaves, the state machine goes to IdleGameServer.
    /// </summary>
    public void CleanupPlayerController(PlayerControllerServer playerController)
    {
        if (playerController == null)
        {
            Debug.LogWarning("Tried to CleanupPlayerController but PlayerControllerServer is null.");
            return;
        }

        Debug.LogFormat("Cleaning player controller for {0}", playerController.PlayerName);
        if (playerController.gameObject)
        {
            NetworkServer.Destroy(playerController.gameObject);
        }

        if (!playerController.IsLoggedIn)
        {
            return;
        }

        playerController.Disconnect();
        ConnectedPlayerAmount -= 1;
        ServerPlayerManager.UnregisterPlayer(playerController.SessionToken);

        // In case only last human player disconnects, destroy all bots
        if (!playerController.IsBot && ServerPlayerManager.HumanPlayersCount == 0)
        {
            Debug.Log("No human players remaining in round, destroying all bots");
            CobraStateMachine.Instance.SetGlobalState(GameStateType.IdleGameServer, false);
        }

        this.EndPlayerDisconnection.SafeInvoke(playerController);
    }

    /// <summary>
    /// Skips null controllers, players not logged in, and bots unless they are a bot takeover
    /// (&amp;&amp; binds tighter than ||). Others are reported to the meta server, whose answer
    /// reaches OnPlayerLeft, and have their GameLift session ended when GameLift is enabled.
    /// </summary>
    private void CleanupGameliftSession(bool isDisconnect, PlayerControllerServer playerController)
    {
        if (playerController == null || playerController.IsBot && !playerController.IsBotTakeOver || !playerController.IsLoggedIn)
        {
            return;
        }

        InternalMetaServerWrapper.PlayerLeft(isDisconnect, playerController, this.OnPlayerLeft);

        // end gamelift session
        if (StaticConfigurationManager.SharedConfiguration.GameLiftEnabled)
        {
            GameLiftManager.EndPlayerSession(playerController.GameLiftPlayerSession);
        }
    }

    private event Action<Response<PlayerLeftResponse>> InternalPlayerLeft;

    /// <summary>
    /// Forwards every meta-server PlayerLeft answer to the handlers added by WhenPlayerLeft.
    /// </summary>
    private void OnPlayerLeft(Response<PlayerLeftResponse> response)
    {
        InternalPlayerLeft.SafeInvoke(response);
    }

    /// <summary>
    /// The handler ignores successful responses for other players and unsubscribes on the first
    /// matching or failed one. For example, waiting on "A": a success for "B" is skipped, a success
    /// for "A" resolves, and a failed response rejects whichever player it concerned.
    /// </summary>
    public IPromise<PlayerLeftResponse> WhenPlayerLeft(string playerId)
    {
        Promise<PlayerLeftResponse> promise = new Promise<PlayerLeftResponse>();

        Action<Response<PlayerLeftResponse>> action = null;

        action = (Response<PlayerLeftResponse> playerLeftResponse) =>
        {
            if (playerLeftResponse.IsOk && playerLeftResponse.ResponseData.IsOk && playerLeftResponse.ResponseData.PlayerId != playerId)
            {
                return;
            }

            InternalPlayerLeft -= action;

            if (!playerLeftResponse.IsOk || !playerLeftResponse.ResponseData.IsOk)
            {
                string errorMsg = string.Format("Received bad PlayerLeftResponse {0} {1}", playerLeftResponse.ServerResponse.ResponseStatus, playerLeftResponse.ServerResponse.ErrorMessage);
                promise.Reject(new Exception(errorMsg));
            }
            else if (playerLeftResponse.ResponseData.PlayerId != playerId)
            {
                string errorMsg = string.Format("Received PlayerId: {0}, Expected: {1}", playerLeftResponse.ResponseData.PlayerId, playerId);
                promise.Reject(new Exception(errorMsg));
            }
            else
            {
                promise.Resolve(playerLeftResponse.ResponseData);
            }
        };

        InternalPlayerLeft += action;

        return promise;
    }

    /// <summary>
    /// Stores the target server and session ids in static fields, then loads the Game scene; the
    /// stored values survive the load.
    /// </summary>
    public static void ConnectToGameServer(string serverUrl, int port, string gameSessionId, string playerSessionId)
    {
        SetGameServerParameters(serverUrl, port, gameSessionId, playerSessionId);
        Scenes.LoadScene(Types.CobraSceneType.Game);
    }

    private static void SetGameServerParameters(string serverUrl, int port, string gameSessionId, string playerSessionId)
    {
        GameSessionId = gameSessionId;
        PlayerSessionId = playerSessionId;
        _serverUrl = serverUrl;
        _port = port;
    }
}
