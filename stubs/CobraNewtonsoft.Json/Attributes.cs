// Stand-in for the game's renamed Json.NET copy (CobraNewtonsoft.Json): the attributes its data classes carry.
// JsonConvert's contract resolver reads them the way Json.NET reads its own.
using System;

namespace CobraNewtonsoft.Json
{
    public enum MemberSerialization
    {
        OptOut = 0,
        OptIn = 1,
        Fields = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class JsonObjectAttribute : Attribute
    {
        public JsonObjectAttribute()
        {
        }

        public JsonObjectAttribute(MemberSerialization memberSerialization)
        {
            MemberSerialization = memberSerialization;
        }

        public MemberSerialization MemberSerialization { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class JsonPropertyAttribute : Attribute
    {
        public JsonPropertyAttribute()
        {
        }

        public JsonPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }
}
