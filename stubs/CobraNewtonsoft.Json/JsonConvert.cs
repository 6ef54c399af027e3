// Stand-in for the game's renamed Json.NET copy: JsonConvert forwards to the real Newtonsoft.Json serializer with a
// contract resolver that reads the Cobra attributes as Json.NET reads its own: [JsonObject(MemberSerialization)]
// (OptIn: only [JsonProperty] members; OptOut: public members), [JsonProperty(name)] on public or private fields and
// properties, and the Cobra Linq tokens read and written through the Newtonsoft tokens they wrap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CobraNewtonsoft.Json.Linq;
using N = Newtonsoft.Json;
using NL = Newtonsoft.Json.Linq;
using NS = Newtonsoft.Json.Serialization;

namespace CobraNewtonsoft.Json
{
    public static class JsonConvert
    {
        private static readonly N.JsonSerializerSettings Settings = new N.JsonSerializerSettings { ContractResolver = new CobraContractResolver() };

        public static string SerializeObject(object value)
        {
            var writer = new StringWriter();
            N.JsonSerializer.Create(Settings).Serialize(writer, value);
            return writer.ToString();
        }

        public static T DeserializeObject<T>(string value)
        {
            return (T)DeserializeObject(value, typeof(T));
        }

        public static object DeserializeObject(string value, Type type)
        {
            using (var reader = new N.JsonTextReader(new StringReader(value)))
            {
                return N.JsonSerializer.Create(Settings).Deserialize(reader, type);
            }
        }

        public static void PopulateObject(string value, object target)
        {
            using (var reader = new N.JsonTextReader(new StringReader(value)))
            {
                N.JsonSerializer.Create(Settings).Populate(reader, target);
            }
        }
    }

    internal sealed class CobraContractResolver : NS.DefaultContractResolver
    {
        private static readonly CobraTokenConverter TokenConverter = new CobraTokenConverter();

        private static JsonObjectAttribute ObjectAttribute(Type type)
        {
            return type.GetCustomAttribute<JsonObjectAttribute>(true);
        }

        protected override NS.JsonContract CreateContract(Type objectType)
        {
            if (typeof(JToken).IsAssignableFrom(objectType)) return new NS.JsonLinqContract(objectType) { Converter = TokenConverter };
            if (ObjectAttribute(objectType) != null) return CreateObjectContract(objectType);
            return base.CreateContract(objectType);
        }

        protected override NS.JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            var attribute = ObjectAttribute(objectType);
            if (attribute != null) contract.MemberSerialization = (N.MemberSerialization)attribute.MemberSerialization;
            return contract;
        }

        protected override IList<NS.JsonProperty> CreateProperties(Type type, N.MemberSerialization memberSerialization)
        {
            var attribute = ObjectAttribute(type);
            return base.CreateProperties(type, attribute != null ? (N.MemberSerialization)attribute.MemberSerialization : memberSerialization);
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = base.GetSerializableMembers(objectType);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var member in type.GetFields(flags).Cast<MemberInfo>().Concat(type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0)))
                {
                    if (member.IsDefined(typeof(JsonPropertyAttribute), true) && members.All(m => m.Name != member.Name)) members.Add(member);
                }
            }
            return members;
        }

        protected override NS.JsonProperty CreateProperty(MemberInfo member, N.MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var attribute = member.GetCustomAttribute<JsonPropertyAttribute>(true);
            if (attribute == null) return property;
            if (attribute.PropertyName != null) property.PropertyName = attribute.PropertyName;
            property.Ignored = member.IsDefined(typeof(N.JsonIgnoreAttribute), true) || member.IsDefined(typeof(NonSerializedAttribute), true);
            if (member is FieldInfo field)
            {
                property.Readable = true;
                property.Writable = !field.IsLiteral;
            }
            else if (member is PropertyInfo info)
            {
                property.Readable = info.GetMethod != null;
                property.Writable = info.SetMethod != null;
            }
            return property;
        }
    }

    internal sealed class CobraTokenConverter : N.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(JToken).IsAssignableFrom(objectType);
        }

        public override void WriteJson(N.JsonWriter writer, object value, N.JsonSerializer serializer)
        {
            ((JToken)value).Token.WriteTo(writer);
        }

        public override object ReadJson(N.JsonReader reader, Type objectType, object existingValue, N.JsonSerializer serializer)
        {
            if (reader.TokenType == N.JsonToken.Null) return null;
            var token = JToken.Wrap(NL.JToken.ReadFrom(reader));
            if (!objectType.IsInstanceOfType(token)) throw new N.JsonSerializationException("Cannot read " + token.Token.Type + " JSON as " + objectType.Name);
            return token;
        }
    }
}
