/*
 * Json converter that writes any enum by its name through ToString instead of as a number. Reading
 * through it throws NotImplementedException, so it serves serialization only.
 */
using System;
using CobraNewtonsoft.Json;

namespace Assets.Scripts.Serialization.CustomJsonConverters
{
    public class RawEnumConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var enumValue = (Enum)value;
            writer.WriteValue(enumValue.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }
    }
}
