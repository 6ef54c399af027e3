// Stand-in for UNet's small value types and settings (UnityEngine.Networking): NetworkInstanceId,
// NetworkHash128 (a prefab's asset id), NetworkSceneId, NetworkCRC (the behaviours' channel table),
// NetworkTransport's timestamp, NetworkError, QosType, Channels, ConnectionConfig (values kept) and the
// weaver's attributes (they only mark code: the weaver's output already holds the guards and the calls).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        internal bool IsEmpty() => m_Value == 0;
        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value == b.m_Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.m_Value != b.m_Value;
    }

    internal struct NetworkHash128 : IEquatable<NetworkHash128>
    {
        internal readonly ulong m_Lo, m_Hi;
        internal NetworkHash128(ulong lo, ulong hi) { m_Lo = lo; m_Hi = hi; }
        public bool IsValid() => (m_Lo | m_Hi) != 0;
        public bool Equals(NetworkHash128 other) => m_Lo == other.m_Lo && m_Hi == other.m_Hi;
        public override bool Equals(object obj) => obj is NetworkHash128 other && Equals(other);
        public override int GetHashCode() => (m_Lo ^ m_Hi).GetHashCode();
        public override string ToString() => m_Hi.ToString("x16") + m_Lo.ToString("x16");

        // A stable id from a prefab's name (the editor would have stored one in the prefab).
        internal static NetworkHash128 FromName(string name)
        {
            ulong lo = 14695981039346656037UL, hi = 1099511628211UL;
            foreach (char c in name ?? "") { lo = (lo ^ c) * 1099511628211UL; hi = (hi ^ c) * 14695981039346656037UL + 1; }
            return new NetworkHash128(lo == 0 ? 1 : lo, hi);
        }
    }

    internal struct NetworkSceneId : IEquatable<NetworkSceneId>
    {
        readonly uint m_Value;
        internal NetworkSceneId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public bool IsEmpty() => m_Value == 0;
        public bool Equals(NetworkSceneId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkSceneId other && Equals(other);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();

        // A scene object's id, the same in every process that loads the scene (the editor would have stored one): from
        // its scene and its path in the scene's hierarchy (names, and the place among same-named siblings).
        internal static NetworkSceneId Of(NetworkIdentity id)
        {
            var path = id.gameObject.scene.buildIndex + ":";
            for (var t = id.transform; t != null; t = t.parent)
                path += "/" + t.name + "#" + t.Siblings().TakeWhile(s => s != t).Count(s => s.name == t.name);
            uint hash = 2166136261;
            foreach (char c in path) hash = (hash ^ c) * 16777619;
            return new NetworkSceneId(hash == 0 ? 1 : hash);
        }
    }

    public class NetworkCRC
    {
        static readonly Dictionary<string, int> s_Scripts = new Dictionary<string, int>();
        public static void RegisterBehaviour(string name, int channel) { lock (s_Scripts) s_Scripts[name] = channel; }
    }

    public class NetworkTransport
    {
        // The machine's monotonic clock in milliseconds, one clock for all the processes of this machine (the
        // stand-in's transport is loopback), so a remote timestamp's delay is the time since it was stamped.
        public static int GetNetworkTimestamp() => (int)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000));
        public static int GetRemoteDelayTimeMS(int hostId, int connectionId, int remoteTime, out byte error) { error = (byte)NetworkError.Ok; return GetNetworkTimestamp() - remoteTime; }
        // In one process nothing is in flight: no round trip time and no lost packets.
        public static int GetCurrentRTT(int hostId, int connectionId, out byte error) { error = (byte)NetworkError.Ok; return 0; }
        public static int GetOutgoingPacketNetworkLossPercent(int hostId, int connectionId, out byte error) { error = (byte)NetworkError.Ok; return 0; }
    }

    public enum NetworkError { Ok = 0, Timeout = 6 }

    public enum QosType { ReliableFragmented = 4 }

    public class Channels
    {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    public enum ConnectionAcksType { Acks32 = 1, Acks64 = 2 }

    public class ConnectionConfig
    {
        public ushort PacketSize { get; set; } = 1440;
        public byte NetworkDropThreshold { get; set; } = 5;
        public uint DisconnectTimeout { get; set; } = 2000;
        public ushort MaxCombinedReliableMessageCount { get; set; } = 10;
        public ushort MaxCombinedReliableMessageSize { get; set; } = 100;
        public ushort MaxSentMessageQueueSize { get; set; } = 512;
        public ConnectionAcksType AcksType { get; set; } = ConnectionAcksType.Acks32;
    }

    public class SyncVarAttribute : Attribute { public string hook; }
    public class CommandAttribute : Attribute { public int channel = Channels.DefaultReliable; }
    public class ClientRpcAttribute : Attribute { public int channel = Channels.DefaultReliable; }
    public class TargetRpcAttribute : Attribute { public int channel = Channels.DefaultReliable; }
    public class ServerAttribute : Attribute { }
    public class ServerCallbackAttribute : Attribute { }
    public class ClientAttribute : Attribute { }
    public class ClientCallbackAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkSettingsAttribute : Attribute
    {
        public int channel = Channels.DefaultReliable;
        public float sendInterval = 0.1f;
    }
}
