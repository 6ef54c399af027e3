// Stand-in for the game's renamed Json.NET copy: JsonConverter, JsonReader, JsonWriter and JsonSerializer.
// A Cobra JsonConverter is a Newtonsoft.Json converter whose ReadJson/WriteJson take the Cobra wrappers below,
// so the game's converters override them unchanged and run inside the real Newtonsoft.Json serializer.
using System;
using N = Newtonsoft.Json;

namespace CobraNewtonsoft.Json
{
    public abstract class JsonConverter : N.JsonConverter
    {
        public abstract void WriteJson(JsonWriter writer, object value, JsonSerializer serializer);

        public abstract object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer);

        public sealed override void WriteJson(N.JsonWriter writer, object value, N.JsonSerializer serializer)
        {
            WriteJson(new JsonWriter(writer), value, new JsonSerializer(serializer));
        }

        public sealed override object ReadJson(N.JsonReader reader, Type objectType, object existingValue, N.JsonSerializer serializer)
        {
            return ReadJson(new JsonReader(reader), objectType, existingValue, new JsonSerializer(serializer));
        }
    }

    public class JsonWriter
    {
        private readonly N.JsonWriter _writer;

        internal JsonWriter(N.JsonWriter writer)
        {
            _writer = writer;
        }

        public void WriteValue(string value)
        {
            _writer.WriteValue(value);
        }
    }

    public class JsonReader
    {
        internal readonly N.JsonReader Reader;

        internal JsonReader(N.JsonReader reader)
        {
            Reader = reader;
        }
    }

    public class JsonSerializer
    {
        internal readonly N.JsonSerializer Serializer;

        internal JsonSerializer(N.JsonSerializer serializer)
        {
            Serializer = serializer;
        }
    }
}
