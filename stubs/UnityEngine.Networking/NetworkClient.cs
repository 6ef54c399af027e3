// Stand-in for UNet's NetworkClient and ClientScene. A client connects to a server of this process that is
// listening on the port (a loopback address), else over loopback TCP to a server of another process (NetSocket.cs),
// or fails as an unreachable host would (a Disconnect with a Timeout error). Each client keeps its own view of the
// spawned objects: a remote client builds copies from the registered prefabs by asset id (scene objects: from the
// server's scene object in this process, else its own loaded scene's object with that scene id) and applies their
// OnSerialize state; the host's local client uses the server's objects themselves. ClientScene answers for
// the client whose message is being handled, else for the host's local client, else the latest client.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
        internal static NetworkClient s_LocalClient;

        internal readonly Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal readonly Dictionary<NetworkInstanceId, NetworkIdentity> m_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        readonly HashSet<NetworkInstanceId> m_PendingOwners = new HashSet<NetworkInstanceId>();
        internal NetworkConnection m_ReadyConnection;
        internal bool m_IsLocal;
        NetworkConnection m_Connection;

        internal static List<NetworkClient> allClients => s_Clients;
        public static bool active => s_Clients.Count > 0 && !(NetContext.s_Server && !NetworkServer.localClientActive);
        internal static NetworkClient Current => NetContext.s_Client ?? s_LocalClient ?? s_Clients.LastOrDefault();

        public NetworkConnection connection => m_Connection;
        public bool isConnected => m_Connection != null && m_Connection.m_Connected;

        internal NetworkClient()
        {
            s_Clients.Add(this);
            m_Handlers[MsgType.ObjectSpawn] = m => OnSpawn(m, false);
            m_Handlers[MsgType.ObjectSpawnScene] = m => OnSpawn(m, true);
            m_Handlers[MsgType.Owner] = OnOwner;
            m_Handlers[MsgType.ObjectDestroy] = m_Handlers[MsgType.ObjectHide] = m => Find(m.reader.ReadNetworkId())?.ClientDestroy(true);
            m_Handlers[MsgType.UpdateVars] = m => { var id = Find(m.reader.ReadNetworkId()); id?.Deserialize(m.reader.ReadBytesAndSize(), false); };
            m_Handlers[MsgType.Rpc] = m => OnBehaviourMessage(m, NetworkBehaviour.DelegateKind.Rpc);
            m_Handlers[MsgType.SyncList] = m => OnBehaviourMessage(m, NetworkBehaviour.DelegateKind.SyncList);
            m_Handlers[MsgType.NotReady] = m => { if (m_ReadyConnection != null) m_ReadyConnection.isReady = false; };
        }

        internal void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;

        internal void Connect(string serverIp, int serverPort)
        {
            m_Connection = new NetworkConnection { m_Client = this, m_Handlers = m_Handlers };
            var conn = m_Connection;
            string host = (serverIp ?? "").Trim().ToLowerInvariant();
            bool loopback = host == "localhost" || host == "::1" || host.StartsWith("127.") || host == Environment.MachineName.ToLowerInvariant();
            if (loopback) NetTransport.Post(() =>
            {
                if (NetworkServer.ListensOn(serverPort)) NetworkServer.Accept(conn, serverPort, false);
                else NetSocket.Connect(conn, host, serverPort);
            });
            else NetTransport.Post(() => { conn.lastError = NetworkError.Timeout; OnDisconnected(conn); });
        }

        internal void ConnectLocal()
        {
            m_IsLocal = true;
            s_LocalClient = this;
            NetworkServer.s_LocalClientActive = true;
            m_Connection = new NetworkConnection { m_Client = this, m_Handlers = m_Handlers, m_IsLocal = true };
            var conn = m_Connection;
            NetTransport.Post(() => NetworkServer.Accept(conn, 0, true));
        }

        internal void OnConnected(NetworkConnection conn)
        {
            if (conn != m_Connection || !conn.m_Connected || !s_Clients.Contains(this)) return;
            if (m_Handlers.ContainsKey(MsgType.Connect)) conn.InvokeHandler(MsgType.Connect, null);
        }

        internal void OnDisconnected(NetworkConnection conn)
        {
            if (conn != m_Connection) return;
            conn.m_Connected = false;
            if (m_ReadyConnection == conn) m_ReadyConnection = null;
            if (s_Clients.Contains(this) && m_Handlers.ContainsKey(MsgType.Disconnect)) conn.InvokeHandler(MsgType.Disconnect, null);
        }

        public void Disconnect()
        {
            m_ReadyConnection = null;
            m_Connection?.Close(false);
        }

        public void Shutdown()
        {
            s_Clients.Remove(this);
            if (s_LocalClient == this) s_LocalClient = null;
        }

        // ---- the client's view of spawned objects ----
        NetworkIdentity Find(NetworkInstanceId netId) => m_Objects.TryGetValue(netId, out var id) && id ? id : null;

        void OnSpawn(NetworkMessage msg, bool scene)
        {
            var r = msg.reader;
            var netId = r.ReadNetworkId();
            var sceneId = scene ? new NetworkSceneId(r.ReadPackedUInt32()) : default;
            var assetId = scene ? default : r.ReadNetworkHash128();
            var position = r.ReadVector3();
            var rotation = r.ReadQuaternion();
            var state = r.ReadBytesAndSize();
            var id = Find(netId);
            if (id != null) { id.Deserialize(state, true); return; }
            if (m_IsLocal)
            {
                NetworkServer.s_Objects.TryGetValue(netId, out id);
                if (!id) return;
            }
            else
            {
                GameObject go;
                var source = scene ? NetworkServer.FindLocalObject(netId) : null;
                if (source != null)
                {
                    go = Object.Instantiate(source, position, rotation);
                    go.name = source.name;
                }
                else if (scene)
                {
                    var own = Object.FindObjectsOfType<NetworkIdentity>().FirstOrDefault(i => !i.isClient && NetworkSceneId.Of(i).Equals(sceneId));
                    if (own == null) { Debug.LogError("Spawn scene object not found for " + netId); return; }
                    go = own.gameObject;
                }
                else if (ClientScene.s_Prefabs.TryGetValue(assetId, out var prefab) && prefab != null)
                    go = Object.Instantiate(prefab, position, rotation);
                else
                {
                    Debug.LogError("Failed to spawn server object, did you forget to add it to the NetworkManager? assetId=" + assetId + " netId=" + netId);
                    return;
                }
                if (!go.activeSelf) go.SetActive(true);
                id = go.GetComponent<NetworkIdentity>();
                id.Deserialize(state, true);
            }
            id.StartClient(this, netId);
            if (m_PendingOwners.Remove(netId)) id.SetLocalPlayer(msg.conn);
        }

        void OnOwner(NetworkMessage msg)
        {
            var netId = msg.reader.ReadNetworkId();
            var id = Find(netId);
            if (id != null) id.SetLocalPlayer(msg.conn);
            else m_PendingOwners.Add(netId);
        }

        void OnBehaviourMessage(NetworkMessage msg, NetworkBehaviour.DelegateKind kind)
        {
            int hash = (int)msg.reader.ReadPackedUInt32();
            var netId = msg.reader.ReadNetworkId();
            var id = Find(netId);
            if (id == null) { Debug.LogWarning("Did not find target for " + kind + " message for " + netId); return; }
            if (!NetworkBehaviour.Invoke(id, hash, msg.reader, kind))
                Debug.LogError("Found no receiver for incoming " + kind + " [" + hash + "] on " + id.gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
        }

        internal void DestroyObjects()
        {
            foreach (var id in m_Objects.Values.ToArray())
            {
                if (!id) continue;
                id.ClientDestroy(false);
                if (!m_IsLocal || id.m_SceneId.IsEmpty()) Object.Destroy(id.gameObject);
            }
            m_Objects.Clear();
            m_PendingOwners.Clear();
        }
    }

    public class ClientScene
    {
        internal static readonly Dictionary<NetworkHash128, GameObject> s_Prefabs = new Dictionary<NetworkHash128, GameObject>();

        public static NetworkConnection readyConnection => NetworkClient.Current?.m_ReadyConnection;

        public static GameObject FindLocalObject(NetworkInstanceId netId)
        {
            var client = NetworkClient.Current;
            return client != null && client.m_Objects.TryGetValue(netId, out var id) && id ? id.gameObject : null;
        }

        internal static bool Ready(NetworkConnection conn)
        {
            var client = conn?.m_Client;
            if (client == null) { Debug.LogError("Ready() called with invalid connection object: conn=null"); return false; }
            if (client.m_ReadyConnection != null && client.m_ReadyConnection.isReady) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
            client.m_ReadyConnection = conn;
            conn.isReady = true;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.Ready);
            writer.FinishMessage();
            return conn.SendWriter(writer, Channels.DefaultReliable);
        }

        internal static bool AddPlayer(short playerControllerId)
        {
            var conn = readyConnection;
            if (conn == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.AddPlayer);
            writer.Write(playerControllerId);
            writer.FinishMessage();
            return conn.SendWriter(writer, Channels.DefaultReliable);
        }

        // Prefabs made outside the editor have no asset id yet: one is made from the prefab's name (NetworkServer.Spawn
        // gives an instance without one the id of its prefab's name too).
        internal static void RegisterPrefab(GameObject prefab)
        {
            var id = prefab ? prefab.GetComponent<NetworkIdentity>() : null;
            if (id == null) { Debug.LogError("Could not register '" + (prefab ? prefab.name : "null") + "' since it contains no NetworkIdentity component"); return; }
            if (!id.assetId.IsValid()) id.SetAssetId(NetworkHash128.FromName(prefab.name));
            s_Prefabs[id.assetId] = prefab;
        }

        public static void ClearSpawners() => s_Prefabs.Clear();

        public static void DestroyAllClientObjects() => NetworkClient.Current?.DestroyObjects();
    }
}
