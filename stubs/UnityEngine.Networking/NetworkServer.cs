// Stand-in for UNet's NetworkServer, with the in-process transport under it. Listen marks the server active
// on a port; clients of this process connect to it through NetTransport, clients of other processes over loopback
// TCP (NetSocket.cs, not while dontListen). Spawn gives a netId,
// runs OnStartServer and shows the object to its observers (ready connections): a remote client gets a spawn
// message with the object's initial OnSerialize state and builds its own copy, the host's local client
// shares the server's object. Commands arriving as bytes are handed to the delegate registered for their hash
// on the server's object with that netId. Once a frame the pump delivers the queued messages in send order and
// sends the OnSerialize state of objects whose SyncVars are dirty.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        static bool s_Active;
        internal static bool s_LocalClientActive;
        static int s_ListenPort = -1;
        static uint s_NextNetId = 1;
        static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> s_ConnectionsRO = s_Connections.AsReadOnly();
        static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        internal static NetworkConnection s_LocalConnection;

        NetworkServer() { }

        internal static bool s_IsActive => s_Active;
        public static bool active => s_Active && (NetContext.s_Client == null || NetContext.s_Client.m_IsLocal);
        public static bool localClientActive => s_LocalClientActive;
        public static bool dontListen { get; set; }
        public static ReadOnlyCollection<NetworkConnection> connections => s_ConnectionsRO;

        public static bool Listen(int serverPort)
        {
            s_Handlers.TryAdd(MsgType.Ready, m => SetClientReady(m.conn));
            s_Handlers.TryAdd(MsgType.Command, OnCommandMessage);
            s_ListenPort = serverPort;
            s_Active = true;
            if (!dontListen) NetSocket.Listen(serverPort);
            NetTransport.EnsurePump();
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => s_Handlers[msgType] = handler;

        // ---- connections ----
        internal static bool ListensOn(int port) => s_Active && port == s_ListenPort;

        internal static void Accept(NetworkConnection clientEnd, int port, bool local)
        {
            var client = clientEnd.m_Client;
            if (!s_Active || (!local && (dontListen || port != s_ListenPort)) || (local && s_LocalConnection != null))
            {
                if (local && s_LocalConnection == null) s_LocalClientActive = false;
                clientEnd.lastError = NetworkError.Timeout;
                client.OnDisconnected(clientEnd);
                return;
            }
            var serverEnd = AddConnection(local);
            serverEnd.m_Peer = clientEnd;
            clientEnd.m_Peer = serverEnd;
            clientEnd.connectionId = serverEnd.connectionId;
            clientEnd.m_Connected = true;
            NetTransport.Post(() => client.OnConnected(clientEnd));
            if (s_Handlers.ContainsKey(MsgType.Connect)) serverEnd.InvokeHandler(MsgType.Connect, null);
        }

        // A client of another process connected to the listening port.
        internal static void AcceptRemote(NetSocket socket, int port)
        {
            if (!s_Active || dontListen || port != s_ListenPort) { socket.Close(); return; }
            var serverEnd = AddConnection(false);
            socket.Attach(serverEnd);
            if (s_Handlers.ContainsKey(MsgType.Connect)) serverEnd.InvokeHandler(MsgType.Connect, null);
        }

        static NetworkConnection AddConnection(bool local)
        {
            int id = local ? 0 : 1;
            while (!local && id < s_Connections.Count && s_Connections[id] != null) id++;
            while (s_Connections.Count <= id) s_Connections.Add(null);
            var serverEnd = new NetworkConnection { connectionId = id, m_Connected = true, m_Handlers = s_Handlers, m_IsLocal = local };
            s_Connections[id] = serverEnd;
            if (local) { s_LocalConnection = serverEnd; s_LocalClientActive = true; }
            return serverEnd;
        }

        internal static void OnDisconnected(NetworkConnection conn)
        {
            if (conn.connectionId >= 0 && conn.connectionId < s_Connections.Count && s_Connections[conn.connectionId] == conn)
                s_Connections[conn.connectionId] = null;
            if (conn == s_LocalConnection) { s_LocalConnection = null; s_LocalClientActive = false; }
            if (s_Handlers.ContainsKey(MsgType.Disconnect)) conn.InvokeHandler(MsgType.Disconnect, null);
            RemoveObservers(conn);
        }

        static void RemoveObservers(NetworkConnection conn)
        {
            foreach (var id in conn.m_VisList.ToArray()) id.RemoveObserver(conn, false);
            conn.m_VisList.Clear();
        }

        public static void SetClientReady(NetworkConnection conn)
        {
            if (conn == null || conn.isReady) return;
            conn.isReady = true;
            foreach (var id in s_Objects.Values.OrderBy(i => i.netId.Value).ToArray())
                if (id && id.CheckObserver(conn)) id.AddObserver(conn);
        }

        public static void SetClientNotReady(NetworkConnection conn)
        {
            if (conn == null || !conn.isReady) return;
            conn.isReady = false;
            RemoveObservers(conn);
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.NotReady);
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
        }

        // ---- objects ----
        public static void Spawn(GameObject obj)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (id == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return; }
            if (!id.netId.IsEmpty() && s_Objects.ContainsKey(id.netId)) return;
            if (id.m_SceneId.IsEmpty() && !id.assetId.IsValid()) id.SetAssetId(NetworkHash128.FromName(obj.name.Replace("(Clone)", "").Trim()));
            id.SetNetId(new NetworkInstanceId(s_NextNetId++));
            s_Objects[id.netId] = id;
            id.StartServer();
            id.RebuildObservers(true);
        }

        internal static void SpawnObjects()
        {
            foreach (var id in Object.FindObjectsOfType<NetworkIdentity>())
            {
                if (!id.netId.IsEmpty()) continue;
                if (id.m_SceneId.IsEmpty()) id.m_SceneId = NetworkSceneId.Of(id);
                Spawn(id.gameObject);
            }
        }

        public static void Destroy(GameObject obj)
        {
            if (obj == null) { Debug.LogError("NetworkServer DestroyObject is null"); return; }
            var id = obj.GetComponent<NetworkIdentity>();
            if (id == null) { Debug.LogWarning("GameObject " + obj.name + " doesn't have NetworkIdentity."); return; }
            id.ServerDestroy();
            Object.Destroy(obj);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            s_Objects.TryGetValue(netId, out var id) && id ? id.gameObject : null;

        // ---- players ----
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var id = player ? player.GetComponent<NetworkIdentity>() : null;
            if (id == null) { Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player); return false; }
            if (conn == null) { Debug.LogError("AddPlayer: connection is null"); return false; }
            var pcs = conn.playerControllers;
            if (playerControllerId < pcs.Count && pcs[playerControllerId].gameObject != null)
            {
                Debug.LogError("AddPlayer: playerControllerId of " + playerControllerId + " already in use.");
                return false;
            }
            while (pcs.Count <= playerControllerId) pcs.Add(new PlayerController());
            pcs[playerControllerId] = new PlayerController { gameObject = player, unetView = id };
            id.SetConnectionToClient(conn);
            Spawn(player);
            if (id.netId.IsEmpty()) return false;
            conn.AddOwnedObject(id.netId);
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.Owner);
            writer.Write(id.netId);
            writer.FinishMessage();
            conn.SendWriter(writer, Channels.DefaultReliable);
            return true;
        }

        internal static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            if (conn == null) return;
            foreach (var netId in conn.clientOwnedObjects?.ToArray() ?? Array.Empty<NetworkInstanceId>())
            {
                var go = FindLocalObject(netId);
                if (go != null) Destroy(go);
            }
            conn.clientOwnedObjects?.Clear();
            foreach (var pc in conn.playerControllers)
                if (pc.gameObject != null && pc.unetView != null) Destroy(pc.gameObject);
            conn.playerControllers.Clear();
        }

        // ---- messages carried for behaviours ----
        static void OnCommandMessage(NetworkMessage msg)
        {
            int hash = (int)msg.reader.ReadPackedUInt32();
            var netId = msg.reader.ReadNetworkId();
            if (!s_Objects.TryGetValue(netId, out var id) || !id)
            {
                Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
                return;
            }
            if (id.connectionToClient != msg.conn)
            {
                Debug.LogWarning("Command for object without authority [netId=" + netId + "]");
                return;
            }
            if (!NetworkBehaviour.Invoke(id, hash, msg.reader, NetworkBehaviour.DelegateKind.Command))
                Debug.LogError("Found no receiver for incoming command [" + hash + "] on " + id.gameObject + ",  the server and client should have the same NetworkBehaviour instances [netId=" + netId + "].");
        }

        internal static void SendToObservers(NetworkIdentity id, NetworkWriter writer, int channelId, bool includeLocal)
        {
            writer.FinishMessage();
            foreach (var conn in id.ObserverList.ToArray())
                if (conn.isReady && (includeLocal || !conn.m_IsLocal)) conn.SendWriter(writer, channelId);
        }

        internal static void SendDirtyState()
        {
            if (!s_Active) return;
            foreach (var id in s_Objects.Values.ToArray())
                if (id) id.SendDirtyState();
        }

        // ---- shutdown ----
        internal static void Shutdown()
        {
            foreach (var conn in s_Connections.ToArray())
                if (conn != null) { conn.m_Connected = false; conn.m_Peer?.Close(true); conn.m_Socket?.Close(); RemoveObservers(conn); }
            s_Connections.Clear();
            foreach (var id in s_Objects.Values.ToArray()) if (id) id.ForgetServer();
            s_Objects.Clear();
            s_LocalConnection = null;
            s_Active = s_LocalClientActive = false;
            s_ListenPort = -1;
            NetSocket.StopListening();
            dontListen = false;
        }

        public static void Reset()
        {
            Shutdown();
            s_Handlers.Clear();
        }
    }

    // Which side of the process is running: while a message is handled for a connection, or a callback runs
    // for one side, UNet's static "am I a server / a client" flags answer for that side, as in its own process.
    internal static class NetContext
    {
        internal static NetworkClient s_Client;
        internal static bool s_Server;

        internal static Scope Server() => new Scope(null, true);
        internal static Scope Client(NetworkClient client) => new Scope(client, false);
        internal static Scope For(NetworkConnection conn) => conn.m_Client != null ? Client(conn.m_Client) : Server();

        internal readonly struct Scope : IDisposable
        {
            readonly NetworkClient m_PrevClient;
            readonly bool m_PrevServer;
            internal Scope(NetworkClient client, bool server)
            {
                m_PrevClient = s_Client; m_PrevServer = s_Server;
                s_Client = client; s_Server = server;
            }
            public void Dispose() { s_Client = m_PrevClient; s_Server = m_PrevServer; }
        }
    }

    // The wire: one queue for the whole process, so messages arrive in the order they were sent (what came over a
    // socket joins it when the pump runs). The pump runs
    // once a frame after the scripts' LateUpdate, hooked into the engine loop (the hook outlives EngineLoop.Reset).
    internal static class NetTransport
    {
        struct Packet { public NetworkConnection to; public byte[] data; public Action action; }
        static readonly Queue<Packet> s_Queue = new Queue<Packet>();

        static NetTransport()
        {
            EngineLoop.OnFrame(EngineLoop.FramePoint.AfterLateUpdate, Pump);
            EngineLoop.OnReset(Reset);
        }

        // An engine reset (a new launch): no server, no clients, no spawners, nothing on the wire, as in a new process.
        static void Reset()
        {
            NetworkServer.Reset();
            foreach (var client in NetworkClient.allClients.ToArray()) client.Shutdown();
            ClientScene.ClearSpawners();
            NetworkManager.singleton = null;
            NetContext.s_Client = null;
            NetContext.s_Server = false;
            Clear();
            NetSocket.Reset();
        }

        internal static void Post(NetworkConnection to, byte[] data) => s_Queue.Enqueue(new Packet { to = to, data = data });
        internal static void Post(Action action) => s_Queue.Enqueue(new Packet { action = action });

        // Touching the class registers the pump (its static constructor).
        internal static void EnsurePump() { }

        internal static void Pump()
        {
            Deliver();
            NetworkServer.SendDirtyState();
            Deliver();
        }

        // Delivers what is on the wire now; a message sent while delivering waits for the next delivery (as UNet hands
        // a host's local client its messages on its next update).
        static void Deliver()
        {
            while (NetSocket.TryTake(out var action)) s_Queue.Enqueue(new Packet { action = action });
            for (int count = s_Queue.Count; count > 0; count--)
            {
                var p = s_Queue.Dequeue();
                try
                {
                    if (p.action != null) p.action();
                    else Receive(p.to, p.data);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Hands a message's bytes to the handler of its id on the receiving end.
        internal static void Receive(NetworkConnection to, byte[] data)
        {
            if (!to.m_Connected) return;
            var reader = new NetworkReader(data);
            reader.ReadInt16();
            to.InvokeHandler(reader.ReadInt16(), reader);
        }

        internal static void Clear() => s_Queue.Clear();
    }
}
