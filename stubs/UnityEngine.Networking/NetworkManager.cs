// Stand-in for UNet's NetworkManager: starts the in-process server (StartServer: listen, then spawn the scene's
// NetworkIdentity objects), a client (StartClient: connect to networkAddress:networkPort) or both (StartHost:
// the server plus a local client sharing its objects), and routes the connection events to the virtual On*
// callbacks that a game's manager overrides, with UNet's default behaviour in the base methods. Fields such
// as playerPrefab, spawnPrefabs and autoCreatePlayer are the scene's settings.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public GameObject playerPrefab;
        public List<GameObject> spawnPrefabs = new List<GameObject>();
        public bool autoCreatePlayer = true;
        public bool runInBackground = true;
        public float maxDelay = 0.01f;
        internal NetworkClient client;

        ConnectionConfig m_ConnectionConfig;
        public ConnectionConfig connectionConfig => m_ConnectionConfig ??= new ConnectionConfig();

        void Awake()
        {
            if (singleton == null) singleton = this;
        }

        public bool StartServer()
        {
            RegisterPrefabs();
            if (!NetworkServer.Listen(networkPort)) return false;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, m.reader.ReadInt16()));
            using (NetContext.Server()) OnStartServer();
            NetworkServer.SpawnObjects();
            return true;
        }

        public NetworkClient StartClient()
        {
            var c = MakeClient();
            c.Connect(networkAddress, networkPort);
            OnStartClient(c);
            return c;
        }

        public virtual NetworkClient StartHost()
        {
            if (!StartServer()) return null;
            var c = MakeClient();
            c.ConnectLocal();
            OnStartClient(c);
            return c;
        }

        void RegisterPrefabs()
        {
            if (singleton == null) singleton = this;
            if (playerPrefab != null) ClientScene.RegisterPrefab(playerPrefab);
            foreach (var prefab in spawnPrefabs)
                if (prefab != null) ClientScene.RegisterPrefab(prefab);
        }

        NetworkClient MakeClient()
        {
            RegisterPrefabs();
            client = new NetworkClient();
            client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            return client;
        }

        public void StopServer()
        {
            if (!NetworkServer.s_IsActive) return;
            NetworkServer.Shutdown();
        }

        public void StopClient()
        {
            if (client == null) return;
            client.DestroyObjects();
            client.Disconnect();
            client.Shutdown();
            client = null;
        }

        public void StopHost()
        {
            StopServer();
            StopClient();
        }

        public static void Shutdown()
        {
            singleton = null;
            if (!NetworkServer.s_IsActive && NetworkClient.allClients.Count == 0) NetTransport.Clear();
        }

        // ---- server callbacks ----
        public virtual void OnStartServer() { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        public virtual void OnServerDisconnect(NetworkConnection conn)
        {
            NetworkServer.DestroyPlayersForConnection(conn);
            if (conn.lastError != NetworkError.Ok) Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
        }

        public virtual void OnServerReady(NetworkConnection conn) => NetworkServer.SetClientReady(conn);

        void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
            if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
            var player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
            NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
        }

        // ---- client callbacks ----
        public virtual void OnStartClient(NetworkClient client) { }

        public virtual void OnClientConnect(NetworkConnection conn)
        {
            ClientScene.Ready(conn);
            if (autoCreatePlayer) ClientScene.AddPlayer(0);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
            StopClient();
            if (conn.lastError != NetworkError.Ok) Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
        }
    }
}
