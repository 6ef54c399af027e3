// Stand-in for Unity's UnityEngine.JsonUtility over Newtonsoft.Json, with Unity's serialization rules: public
// fields and [SerializeField] non-public fields (base class first), no properties, no static/readonly/[NonSerialized]
// fields; ISerializationCallbackReceiver is called; engine object references are written as {"instanceID":n};
// collections are replaced, not appended to. The same rules load JSON assets for Resources, where an engine component
// (a collider...) also takes its public properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, UnityJson.ForJsonUtility);
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            JsonConvert.PopulateObject(json, objectToOverwrite, UnityJson.ForJsonUtility);
        }
    }

    internal sealed class UnityJson : DefaultContractResolver
    {
        public static readonly JsonSerializerSettings ForJsonUtility = Settings(false), ForResources = Settings(true);

        static JsonSerializerSettings Settings(bool resources) => new JsonSerializerSettings
        {
            ContractResolver = new UnityJson(resources),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        readonly ObjectReference m_reference;
        readonly bool m_resources;
        UnityJson(bool resources) { m_reference = new ObjectReference(resources); m_resources = resources; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var levels = new List<List<MemberInfo>>();
            var seen = new HashSet<string>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                levels.Insert(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.Name.Contains("<") && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && seen.Add(f.Name))
                    .Cast<MemberInfo>().ToList());
            var members = levels.SelectMany(l => l).ToList();
            // An engine component in a prefab asset takes the values the engine keeps behind its properties (isTrigger, radius...).
            if (m_resources && typeof(Component).IsAssignableFrom(objectType) && objectType.Assembly == typeof(Object).Assembly)
                members.AddRange(objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Object) && seen.Add(p.Name)));
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            var type = member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
            var element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (typeof(Object).IsAssignableFrom(type)) p.Converter = m_reference;
            else if (element != null && typeof(Object).IsAssignableFrom(element)) p.ItemConverter = m_reference;
            return p;
        }

        // A Transform (enumerable over its children) takes its properties as the other engine components do.
        protected override JsonContract CreateContract(Type objectType) =>
            typeof(Transform).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
            {
                c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
            }
            if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface && !objectType.IsValueType)
                c.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
            return c;
        }

        // A field holding an engine object: JsonUtility writes its instance id and leaves it as it is when reading;
        // a Resources asset names another asset by its path (a prefab's own objects by "./path"), or holds a ScriptableObject inline.
        sealed class ObjectReference : JsonConverter
        {
            readonly bool m_resources;
            public ObjectReference(bool resources) { m_resources = resources; }
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (!m_resources) return existingValue;
                if (token.Type == JTokenType.String) return Resources.Reference((string)token, objectType);
                if (token is JObject jo) return Resources.Inline(jo, objectType);
                return null;
            }
        }
    }
}
