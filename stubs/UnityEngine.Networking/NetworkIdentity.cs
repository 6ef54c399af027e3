// Stand-in for UNet's NetworkIdentity: the networked object's id and its server/client roles. On the server it
// keeps the object's observers (ready connections that see it; behaviours may choose them through
// OnRebuildObservers/OnCheckObserver), shows it to them with a spawn message carrying every behaviour's
// OnSerialize state (the host's local client gets none: the object's client side starts at once), and sends the dirty state once its behaviours' send interval has passed. Runtime state is
// kept in an object of its own, so a copy made by Instantiate starts un-spawned as in Unity.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] NetworkHash128 m_AssetId;
        [SerializeField] bool m_LocalPlayerAuthority;
        internal NetworkSceneId m_SceneId;

        sealed class Runtime
        {
            public object owner;
            public NetworkInstanceId netId;
            public bool isServer, isClient, isLocalPlayer, hasAuthority, destroyed, hiddenLocally;
            public NetworkConnection connectionToClient, connectionToServer;
            public NetworkClient client;
            public NetworkBehaviour[] behaviours;
            public readonly List<NetworkConnection> observers = new List<NetworkConnection>();
            public ReadOnlyCollection<NetworkConnection> observersRO;
        }
        Runtime m_Runtime;
        Runtime R => m_Runtime != null && ReferenceEquals(m_Runtime.owner, this) ? m_Runtime : (m_Runtime = new Runtime { owner = this });

        public NetworkInstanceId netId => R.netId;
        public bool isServer => R.isServer && NetworkServer.s_IsActive;
        internal bool isClient => R.isClient;
        internal bool isLocalPlayer => R.isLocalPlayer;
        internal bool hasAuthority => R.hasAuthority;
        internal NetworkConnection connectionToClient => R.connectionToClient;
        internal NetworkConnection connectionToServer => R.connectionToServer;
        internal NetworkHash128 assetId => m_AssetId;
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        public ReadOnlyCollection<NetworkConnection> observers => R.observersRO ??= R.observers.AsReadOnly();

        internal NetworkClient client => R.client;
        internal List<NetworkConnection> ObserverList => R.observers;
        internal void SetAssetId(NetworkHash128 id) => m_AssetId = id;
        internal void SetNetId(NetworkInstanceId id) => R.netId = id;

        internal NetworkBehaviour[] Behaviours
        {
            get
            {
                var r = R;
                if (r.behaviours == null || r.behaviours.Any(b => !b)) r.behaviours = GetComponents<NetworkBehaviour>();
                return r.behaviours;
            }
        }

        void Each(System.Action<NetworkBehaviour> call, string what)
        {
            foreach (var b in Behaviours)
            {
                try { call(b); }
                catch (System.Exception e) { Debug.LogError("Exception in " + what + ":" + e.Message + " " + e.StackTrace); }
            }
        }

        // ---- server side ----
        internal void SetConnectionToClient(NetworkConnection conn) => R.connectionToClient = conn;

        internal void StartServer()
        {
            var r = R;
            r.isServer = true;
            r.destroyed = false;
            r.hasAuthority = !m_LocalPlayerAuthority;
            foreach (var b in Behaviours) b.ClearAllDirtyBits();
            using (NetContext.Server()) Each(b => b.OnStartServer(), "OnStartServer");
        }

        internal bool CheckObserver(NetworkConnection conn)
        {
            foreach (var b in Behaviours)
                if (!b.OnCheckObserver(conn)) return false;
            return true;
        }

        public void RebuildObservers(bool initialize)
        {
            var r = R;
            if (!isServer) return;
            var wanted = new HashSet<NetworkConnection>();
            bool handled = false;
            foreach (var b in Behaviours) handled |= b.OnRebuildObservers(wanted, initialize);
            if (!handled)
            {
                if (!initialize) return;
                foreach (var conn in NetworkServer.connections)
                    if (conn != null && conn.isReady) wanted.Add(conn);
            }
            if (r.connectionToClient != null && r.connectionToClient.isReady) wanted.Add(r.connectionToClient);
            foreach (var conn in r.observers.ToArray())
                if (!wanted.Contains(conn)) RemoveObserver(conn, true);
            foreach (var conn in wanted)
                if (conn != null && conn.isReady && conn.m_Connected) AddObserver(conn);
            var local = NetworkServer.s_LocalConnection;
            if (initialize && local != null && !r.observers.Contains(local) && !r.hiddenLocally)
            {
                r.hiddenLocally = true;
                Each(b => b.OnSetLocalVisibility(false), "OnSetLocalVisibility");
            }
        }

        internal void AddObserver(NetworkConnection conn)
        {
            var r = R;
            if (r.observers.Contains(conn)) return;
            r.observers.Add(conn);
            conn.m_VisList.Add(this);
            if (conn.m_IsLocal && r.isClient)
            {
                if (r.hiddenLocally) { r.hiddenLocally = false; Each(b => b.OnSetLocalVisibility(true), "OnSetLocalVisibility"); }
                return;
            }
            // The host's local client shares the object: no spawn message, its client side starts here and now.
            if (conn.m_IsLocal && conn.m_Peer?.m_Client is NetworkClient local)
            {
                using (NetContext.Client(local)) StartClient(local, r.netId);
                return;
            }
            bool scene = !m_SceneId.IsEmpty();
            var writer = new NetworkWriter();
            writer.StartMessage(scene ? MsgType.ObjectSpawnScene : MsgType.ObjectSpawn);
            writer.Write(r.netId);
            if (scene) writer.WritePackedUInt32(m_SceneId.Value);
            else writer.Write(m_AssetId);
            writer.Write(transform.position);
            writer.Write(transform.rotation);
            writer.WriteBytesFull(conn.m_IsLocal ? null : Serialize(true, out _));
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
        }

        internal void RemoveObserver(NetworkConnection conn, bool hide)
        {
            var r = R;
            if (!r.observers.Remove(conn)) return;
            conn.m_VisList.Remove(this);
            if (!hide) return;
            if (conn.m_IsLocal)
            {
                if (!r.hiddenLocally) { r.hiddenLocally = true; Each(b => b.OnSetLocalVisibility(false), "OnSetLocalVisibility"); }
                return;
            }
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectHide);
            writer.Write(r.netId);
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
        }

        internal byte[] Serialize(bool initialState, out bool wrote)
        {
            var writer = new NetworkWriter();
            wrote = false;
            foreach (var b in Behaviours) wrote |= b.OnSerialize(writer, initialState) | b.SerializeUnwoven(writer, initialState);
            return writer.ToArray();
        }

        internal void Deserialize(byte[] state, bool initialState)
        {
            if (state == null) return;
            var reader = new NetworkReader(state);
            foreach (var b in Behaviours)
            {
                b.OnDeserialize(reader, initialState);
                b.DeserializeUnwoven(reader, initialState);
            }
        }

        internal void SendDirtyState()
        {
            var r = R;
            if (!r.isServer || !Behaviours.Any(b => b.DueToSend())) return;
            var state = Serialize(false, out _);
            foreach (var b in Behaviours) b.MarkSent();
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.UpdateVars);
            writer.Write(r.netId);
            writer.WriteBytesFull(state);
            NetworkServer.SendToObservers(this, writer, Channels.DefaultReliable, false);
        }

        // Unspawn on the server: clients drop their copies; the host's local client forgets the shared object.
        internal void ServerDestroy()
        {
            var r = R;
            if (!r.isServer || !NetworkServer.s_Objects.TryGetValue(r.netId, out var found) || !ReferenceEquals(found, this)) return;
            NetworkServer.s_Objects.Remove(r.netId);
            r.connectionToClient?.clientOwnedObjects?.Remove(r.netId);
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.ObjectDestroy);
            writer.Write(r.netId);
            NetworkServer.SendToObservers(this, writer, Channels.DefaultReliable, false);
            foreach (var conn in r.observers.ToArray()) RemoveObserver(conn, false);
            if (r.isClient) ClientDestroy(false);
            r.isServer = false;
        }

        // The server stopped: a scene object starts afresh (a new server spawns it again), others stay as they are.
        internal void ForgetServer()
        {
            var r = R;
            foreach (var conn in r.observers.ToArray()) RemoveObserver(conn, false);
            r.isServer = false;
            if (!m_SceneId.IsEmpty()) m_Runtime = null;
        }

        // ---- client side ----
        internal void StartClient(NetworkClient client, NetworkInstanceId id)
        {
            var r = R;
            r.netId = id;
            r.client = client;
            r.isClient = true;
            r.destroyed = false;
            client.m_Objects[id] = this;
            Each(b => b.OnStartClient(), "OnStartClient");
        }

        internal void SetLocalPlayer(NetworkConnection toServer)
        {
            var r = R;
            r.isLocalPlayer = true;
            r.connectionToServer = toServer;
            if (m_LocalPlayerAuthority) r.hasAuthority = true;
            Each(b => b.OnStartLocalPlayer(), "OnStartLocalPlayer");
        }

        internal void ClientDestroy(bool destroyObject)
        {
            var r = R;
            if (r.client != null && r.client.m_Objects.TryGetValue(r.netId, out var found) && ReferenceEquals(found, this))
                r.client.m_Objects.Remove(r.netId);
            if (!r.destroyed && r.isClient) { r.destroyed = true; Each(b => b.OnNetworkDestroy(), "OnNetworkDestroy"); }
            r.isClient = false;
            if (destroyObject) Object.Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (m_Runtime == null || !ReferenceEquals(m_Runtime.owner, this)) return;
            if (m_Runtime.isServer) ServerDestroy();
            if (m_Runtime.client != null && m_Runtime.client.m_Objects.TryGetValue(m_Runtime.netId, out var found) && ReferenceEquals(found, this))
                m_Runtime.client.m_Objects.Remove(m_Runtime.netId);
        }
    }
}
