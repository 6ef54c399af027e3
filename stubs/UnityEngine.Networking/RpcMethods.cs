// Stand-in for the part of UNet's weaver (a build step of the engine) that some of the game's networked classes still
// lack for their [ClientRpc] and [TargetRpc] methods (NetworkedSegmentManager, NetworkedBuildingManager, CapturePoint,
// BaseNetworkedUnit, ...): the weaver turns a call of such a method on the server into a message to the clients. Once a
// server listens for, or a client connects to, another process, each such method (one with no generated Call* method
// beside it) is patched at run time (Harmony): a call on the server still runs its body there, as before (clients of
// this process share the server's objects), and also goes with its arguments to the clients of other processes (a
// TargetRpc only to its own connection, and then not run on the server), which run the method on their copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace UnityEngine.Networking
{
    internal static class RpcMethods
    {
        static bool s_Patched;
        [ThreadStatic] static bool s_Receiving;

        internal static void Patch()
        {
            if (s_Patched) return;
            s_Patched = true;
            var harmony = new Harmony("UnityEngine.Networking.RpcMethods");
            var prefix = new HarmonyMethod(typeof(RpcMethods).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var behaviours = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(RpcMethods).Assembly.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => typeof(NetworkBehaviour).IsAssignableFrom(t));
            foreach (var type in behaviours)
                foreach (var method in type.GetMethods(declared))
                    if ((method.IsDefined(typeof(ClientRpcAttribute)) || method.IsDefined(typeof(TargetRpcAttribute))) && type.GetMethod("Call" + method.Name, declared) == null)
                    {
                        var rpc = method;
                        NetworkBehaviour.Register(NetworkBehaviour.DelegateKind.Rpc, type, Hash(rpc), (behaviour, reader) => Receive(rpc, behaviour, reader));
                        harmony.Patch(rpc, prefix);
                    }
        }

        // The same number in every process (string.GetHashCode is not).
        static int Hash(MethodInfo method)
        {
            uint hash = 2166136261;
            foreach (var c in method.DeclaringType.FullName + "." + method.Name) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }

        static bool Prefix(NetworkBehaviour __instance, MethodBase __originalMethod, object[] __args)
        {
            if (s_Receiving || !__instance.isServer) return true;
            var method = (MethodInfo)__originalMethod;
            bool target = method.IsDefined(typeof(TargetRpcAttribute));
            var connections = target ? new[] { __args[0] as NetworkConnection } : __instance.GetComponent<NetworkIdentity>().ObserverList.ToArray();
            var remote = connections.Where(c => c != null && c.m_Socket != null && (target || c.isReady)).ToList();
            if (remote.Count > 0)
            {
                var writer = new NetworkWriter();
                writer.StartMessage(MsgType.Rpc);
                writer.WritePackedUInt32((uint)Hash(method));
                writer.Write(__instance.netId);
                var parameters = method.GetParameters();
                for (int i = target ? 1 : 0; i < parameters.Length; i++) Write(writer, __args[i], parameters[i].ParameterType);
                writer.FinishMessage();
                int channel = (target ? method.GetCustomAttribute<TargetRpcAttribute>().channel : method.GetCustomAttribute<ClientRpcAttribute>().channel);
                foreach (var conn in remote) conn.SendWriter(writer, channel);
            }
            return !(target && remote.Count > 0);
        }

        static void Receive(MethodInfo method, NetworkBehaviour behaviour, NetworkReader reader)
        {
            var parameters = method.GetParameters();
            bool target = method.IsDefined(typeof(TargetRpcAttribute));
            var args = parameters.Select((p, i) => target && i == 0 ? behaviour.connectionToServer : Read(reader, p.ParameterType)).ToArray();
            s_Receiving = true;
            try { method.Invoke(behaviour, args); }
            finally { s_Receiving = false; }
        }

        static void Write(NetworkWriter writer, object value, Type type)
        {
            if (type.IsArray)
            {
                var array = (Array)value;
                writer.Write(array?.Length ?? -1);
                if (array != null) foreach (var item in array) Write(writer, item, type.GetElementType());
            }
            else if (type == typeof(string)) writer.Write((string)value);
            else if (type.IsEnum || type == typeof(int)) writer.Write(Convert.ToInt32(value));
            else if (type == typeof(uint)) writer.Write((uint)value);
            else if (type == typeof(bool)) writer.Write((bool)value);
            else if (type == typeof(byte)) writer.Write((byte)value);
            else if (type == typeof(ushort)) writer.Write((short)(ushort)value);
            else if (type == typeof(float)) writer.Write((float)value);
            else if (type == typeof(Vector3)) writer.Write((Vector3)value);
            else if (type.IsValueType) foreach (var field in Fields(type)) Write(writer, field.GetValue(value), field.FieldType);
            else throw new NotSupportedException("RPC argument of type " + type);
        }

        static object Read(NetworkReader reader, Type type)
        {
            if (type.IsArray)
            {
                int length = reader.ReadInt32();
                if (length < 0) return null;
                var array = Array.CreateInstance(type.GetElementType(), length);
                for (int i = 0; i < length; i++) array.SetValue(Read(reader, type.GetElementType()), i);
                return array;
            }
            if (type == typeof(string)) return reader.ReadString();
            if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt32());
            if (type == typeof(int)) return reader.ReadInt32();
            if (type == typeof(uint)) return reader.ReadUInt32();
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(byte)) return reader.ReadByte();
            if (type == typeof(ushort)) return (ushort)reader.ReadInt16();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(Vector3)) return reader.ReadVector3();
            if (!type.IsValueType) throw new NotSupportedException("RPC argument of type " + type);
            object value = Activator.CreateInstance(type);
            foreach (var field in Fields(type)) field.SetValue(value, Read(reader, field.FieldType));
            return value;
        }

        // A struct argument's fields (its auto-properties' backing fields among them), in declaration order.
        static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken);
    }
}
