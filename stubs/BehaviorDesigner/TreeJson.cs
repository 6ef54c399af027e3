// Stand-in for how Behavior Designer stores a tree in its asset (BehaviorDesigner.Runtime; the asset is not rebuilt):
// the Resources loader fills an ExternalBehaviorTree from JSON, where each task is an object whose "$type" is the
// task class (full or short name) and whose other members are its serialized fields, and a shared variable is
// written as the name of the tree's variable it is bound to ("Units"), as a plain value (unnamed), or as
// {"$type": ..., "Name": ..., "Value": ...} (the form the asset's Variables list uses). A task keeps its serialized
// fields, from which each tree reads its own copy (Task.CloneTask).
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BehaviorDesigner.Runtime
{
    sealed class TaskJson : JsonConverter
    {
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        internal static Type FindType(string name, Type baseType)
        {
            if (name == null) return null;
            lock (s_types)
            {
                if (!s_types.TryGetValue(name, out var found))
                    s_types[name] = found = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                        .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract)
                        .OrderBy(t => t.FullName == name ? 0 : 1)
                        .FirstOrDefault(t => t.FullName == name || t.Name == name);
                return found;
            }
        }

        public override bool CanConvert(Type objectType) => typeof(Task).IsAssignableFrom(objectType);
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var jo = JObject.Load(reader);
            var type = FindType((string)jo["$type"], typeof(Task)) ?? throw new JsonSerializationException("No task type " + jo["$type"]);
            jo.Remove("$type");
            return Read(type, jo, serializer);
        }

        // A new task of the type given filled with its serialized fields, which it keeps for the copies trees make of it.
        internal static Task Read(Type type, JObject fields, JsonSerializer serializer = null)
        {
            var task = (Task)Activator.CreateInstance(type, true);
            using (var data = fields.CreateReader()) (serializer ?? JsonSerializer.Create(UnityEngine.UnityJson.ForResources)).Populate(data, task);
            task.m_fields = fields;
            return task;
        }
    }

    sealed class SharedVariableJson : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(SharedVariable).IsAssignableFrom(objectType);
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null) return null;
            var jo = token as JObject;
            var type = jo?["$type"] != null ? TaskJson.FindType((string)jo["$type"], typeof(SharedVariable)) : objectType;
            if (type == null || type.IsAbstract) throw new JsonSerializationException("No shared variable type " + (jo?["$type"] ?? objectType.Name));
            var variable = (SharedVariable)Activator.CreateInstance(type, true);
            var valueType = type;
            while (!valueType.IsGenericType || valueType.GetGenericTypeDefinition() != typeof(SharedVariable<>)) valueType = valueType.BaseType;
            if (token.Type == JTokenType.String && valueType.GetGenericArguments()[0] != typeof(string)) variable.Name = (string)token;
            else if (jo != null)
            {
                variable.Name = (string)jo["Name"];
                if (jo["Value"] != null) variable.SetValue(jo["Value"].ToObject(valueType.GetGenericArguments()[0], serializer));
            }
            else variable.SetValue(token.ToObject(valueType.GetGenericArguments()[0], serializer));
            return variable;
        }
    }
}
