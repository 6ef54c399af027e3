// Stand-in for UNet's NetworkBehaviour and SyncList<T>/SyncListStruct<T>: the base of the game's networked
// scripts, running the UNet weaver's output that the game's files hold. The weaver's static constructors
// register a delegate per command/RPC/SyncList hash; CallCmd*/CallRpc*/CallTarget* write a message into a
// NetworkWriter and hand it to Send*Internal, which carries the bytes to the other side, where the delegate
// registered for that hash reads them back on the right copy of the object. SetSyncVar marks dirty bits that
// the server sends through OnSerialize (SyncVars that the weaver's output lacks: SyncVarFields.cs); a SyncList's
// changes go to clients as SyncList messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Networking
{
    public class NetworkBehaviour : MonoBehaviour
    {
        uint m_SyncVarDirtyBits;
        object[] m_SentSyncVars; // the values of the SyncVars the weaver left to the stand-in, as last sent
        float m_LastSendTime = float.NegativeInfinity;
        NetworkIdentity m_MyView;

        NetworkIdentity myView => m_MyView != null ? m_MyView : (m_MyView = GetComponent<NetworkIdentity>());

        public bool isServer => myView != null && myView.isServer;
        public bool isClient => myView != null && myView.isClient;
        public bool isLocalPlayer => myView != null && myView.isLocalPlayer;
        public bool hasAuthority => myView != null && myView.hasAuthority;
        public NetworkInstanceId netId => myView != null ? myView.netId : default;
        public NetworkConnection connectionToServer => myView != null ? myView.connectionToServer : null;
        public NetworkConnection connectionToClient => myView != null ? myView.connectionToClient : null;

        protected uint syncVarDirtyBits => m_SyncVarDirtyBits;
        protected bool syncVarHookGuard { get; set; }

        // ---- the weaver's registrations ----
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        internal enum DelegateKind { Command, Rpc, SyncList }
        sealed class Invoker { public DelegateKind kind; public Type invokeClass; public CmdDelegate func; }
        static readonly Dictionary<int, List<Invoker>> s_Invokers = new Dictionary<int, List<Invoker>>();

        internal static void Register(DelegateKind kind, Type invokeClass, int hash, CmdDelegate func)
        {
            lock (s_Invokers)
            {
                if (!s_Invokers.TryGetValue(hash, out var list)) s_Invokers[hash] = list = new List<Invoker>();
                list.RemoveAll(i => i.kind == kind && i.invokeClass == invokeClass);
                list.Add(new Invoker { kind = kind, invokeClass = invokeClass, func = func });
            }
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(DelegateKind.Command, invokeClass, cmdHash, func);
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(DelegateKind.Rpc, invokeClass, cmdHash, func);
        protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => Register(DelegateKind.SyncList, invokeClass, cmdHash, func);

        internal static bool Invoke(NetworkIdentity id, int hash, NetworkReader reader, DelegateKind kind)
        {
            List<Invoker> list;
            lock (s_Invokers) if (!s_Invokers.TryGetValue(hash, out list)) return false;
            foreach (var behaviour in id.Behaviours)
                foreach (var inv in list.ToArray())
                    if (inv.kind == kind && inv.invokeClass.IsInstanceOfType(behaviour))
                    {
                        inv.func(behaviour, reader);
                        return true;
                    }
            return false;
        }

        // ---- sending what the weaver's Call* methods wrote ----
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            var conn = myView.client != null && myView.client.m_ReadyConnection != null ? myView.client.m_ReadyConnection : connectionToServer;
            if (conn == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            NetworkServer.SendToObservers(myView, writer, channelId, true);
        }

        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            if (conn == null) return;
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        // ---- SyncVars ----
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(fieldValue, value)) return;
            m_SyncVarDirtyBits |= dirtyBit;
            fieldValue = value;
        }

        internal void ClearAllDirtyBits()
        {
            m_SyncVarDirtyBits = 0;
            m_SentSyncVars = SyncVarFields.Values(this);
        }

        bool IsDirty => m_SyncVarDirtyBits != 0 || SyncVarFields.Changed(this, m_SentSyncVars);
        internal bool DueToSend() => IsDirty && Time.time - m_LastSendTime >= GetNetworkSendInterval();
        internal void MarkSent()
        {
            if (!IsDirty) return;
            ClearAllDirtyBits();
            m_LastSendTime = Time.time;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }

        // What the weaver would have added to OnSerialize/OnDeserialize for the SyncVars it left out.
        internal bool SerializeUnwoven(NetworkWriter writer, bool initialState) => SyncVarFields.Serialize(this, writer, initialState, m_SentSyncVars);
        internal void DeserializeUnwoven(NetworkReader reader, bool initialState) => SyncVarFields.Deserialize(this, reader, initialState);

        public virtual int GetNetworkChannel() => GetType().GetCustomAttribute<NetworkSettingsAttribute>(true)?.channel ?? Channels.DefaultReliable;
        public virtual float GetNetworkSendInterval() => GetType().GetCustomAttribute<NetworkSettingsAttribute>(true)?.sendInterval ?? 0.1f;

        // ---- callbacks ----
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnNetworkDestroy() { }
        public virtual bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) => false;
        public virtual bool OnCheckObserver(NetworkConnection conn) => true;
        public virtual void OnSetLocalVisibility(bool vis) { }
    }

    public abstract class SyncList<T>
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public enum Operation { OP_ADD = 0, OP_CLEAR = 1 }

        readonly List<T> m_Objects = new List<T>();
        NetworkBehaviour m_Behaviour;
        int m_CmdHash;

        public SyncListChanged Callback { get; set; }
        public int Count => m_Objects.Count;
        public T GetItem(int i) => m_Objects[i];

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
        {
            m_Behaviour = beh;
            m_CmdHash = cmdHash;
        }

        public void Add(T item) { m_Objects.Add(item); Changed(Operation.OP_ADD, m_Objects.Count - 1, item); }
        public void Clear() { m_Objects.Clear(); Changed(Operation.OP_CLEAR, 0, default); }

        // On the server each change goes to the remote observers; on the host the local client's callback runs.
        void Changed(Operation op, int index, T item)
        {
            var view = m_Behaviour != null ? m_Behaviour.GetComponent<NetworkIdentity>() : null;
            if (view == null || !view.isServer) return;
            var writer = new NetworkWriter();
            writer.StartMessage(MsgType.SyncList);
            writer.WritePackedUInt32((uint)m_CmdHash);
            writer.Write(view.netId);
            writer.Write((byte)op);
            if (op == Operation.OP_ADD) SerializeItem(writer, item);
            NetworkServer.SendToObservers(view, writer, m_Behaviour.GetNetworkChannel(), false);
            if (view.isClient) Callback?.Invoke(op, index);
        }

        public void HandleMsg(NetworkReader reader)
        {
            if (m_Behaviour != null && m_Behaviour.isServer) return;
            var op = (Operation)reader.ReadByte();
            if (op == Operation.OP_ADD) m_Objects.Add(DeserializeItem(reader));
            else m_Objects.Clear();
            Callback?.Invoke(op, op == Operation.OP_ADD ? m_Objects.Count - 1 : 0);
        }
    }

    public abstract class SyncListStruct<T> : SyncList<T> where T : struct { }
}
