// Stand-in for the part of UNet's weaver (a build step of the engine) that some of the game's networked classes still
// lack: a class that declares [SyncVar] fields but no OnSerialize of its own has them carried here, after what the
// behaviour's own OnSerialize writes, as the weaver's generated code would. The server sends their values in the spawn state, then the ones that changed since the last
// send (a mask, then the values); a client sets them, or calls the field's hook with the new value as UNet does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
    internal static class SyncVarFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // The [SyncVar] fields of the behaviour's classes that have no generated OnSerialize, base classes first.
        internal static FieldInfo[] Of(NetworkBehaviour behaviour)
        {
            var type = behaviour.GetType();
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
                {
                    const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    if (t.GetMethod(nameof(NetworkBehaviour.OnSerialize), declared) != null) continue;
                    list.InsertRange(0, t.GetFields(declared).Where(f => f.GetCustomAttribute<SyncVarAttribute>() != null));
                }
                return s_Fields[type] = list.ToArray();
            }
        }

        internal static object[] Values(NetworkBehaviour behaviour) => Of(behaviour).Select(f => f.GetValue(behaviour)).ToArray();

        internal static bool Changed(NetworkBehaviour behaviour, object[] sent)
        {
            var fields = Of(behaviour);
            for (int i = 0; i < fields.Length; i++)
                if (sent == null || !Equals(fields[i].GetValue(behaviour), sent[i])) return true;
            return false;
        }

        internal static bool Serialize(NetworkBehaviour behaviour, NetworkWriter writer, bool initialState, object[] sent)
        {
            var fields = Of(behaviour);
            if (fields.Length == 0) return false;
            uint mask = 0;
            for (int i = 0; i < fields.Length; i++)
                if (initialState || sent == null || !Equals(fields[i].GetValue(behaviour), sent[i])) mask |= 1u << i;
            if (!initialState) writer.WritePackedUInt32(mask);
            for (int i = 0; i < fields.Length; i++)
                if ((mask & (1u << i)) != 0) Write(writer, fields[i].GetValue(behaviour));
            return mask != 0;
        }

        internal static void Deserialize(NetworkBehaviour behaviour, NetworkReader reader, bool initialState)
        {
            var fields = Of(behaviour);
            if (fields.Length == 0) return;
            uint mask = initialState ? uint.MaxValue : reader.ReadPackedUInt32();
            for (int i = 0; i < fields.Length; i++)
            {
                if ((mask & (1u << i)) == 0) continue;
                var value = Read(reader, fields[i].FieldType);
                var hook = initialState ? null : fields[i].GetCustomAttribute<SyncVarAttribute>().hook;
                var method = hook != null ? fields[i].DeclaringType.GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (method != null) method.Invoke(behaviour, new[] { value });
                else fields[i].SetValue(behaviour, value);
            }
        }

        static void Write(NetworkWriter writer, object value)
        {
            switch (value)
            {
                case bool b: writer.Write(b); break;
                case float f: writer.Write(f); break;
                case string s: writer.Write(s); break;
                case uint u: writer.WritePackedUInt32(u); break;
                case Enum e: writer.Write(Convert.ToInt32(e)); break;
                case int n: writer.Write(n); break;
                case NetworkInstanceId id: writer.Write(id); break;
                case Vector2 v: writer.Write(v); break;
                case null: writer.Write((string)null); break;
                default: throw new NotSupportedException("SyncVar of type " + value.GetType());
            }
        }

        static object Read(NetworkReader reader, Type type)
        {
            if (type == typeof(bool)) return reader.ReadBoolean();
            if (type == typeof(float)) return reader.ReadSingle();
            if (type == typeof(string)) return reader.ReadString();
            if (type == typeof(uint)) return reader.ReadPackedUInt32();
            if (type.IsEnum) return Enum.ToObject(type, reader.ReadInt32());
            if (type == typeof(int)) return reader.ReadInt32();
            if (type == typeof(NetworkInstanceId)) return reader.ReadNetworkId();
            if (type == typeof(Vector2)) return reader.ReadVector2();
            throw new NotSupportedException("SyncVar of type " + type);
        }
    }
}
