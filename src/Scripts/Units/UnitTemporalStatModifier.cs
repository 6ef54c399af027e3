/*
 * A stat modifier with a type, a value and a duration. It can be serialized to JSON and written to
 * or read from UNet network streams through ICobraNetworkSerializedObject.
 */
namespace Assets.Scripts.Units
{
    using System;
    using Assets.Scripts.Networking.V2.Interfaces;
    using Assets.Scripts.Types;
    using Beebyte.Obfuscator;
    using CobraNewtonsoft.Json;
    using UnityEngine.Networking;

    [Serializable]
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public struct UnitTemporalStatModifier : ICobraNetworkSerializedObject
    {
        [JsonProperty]
        public float Duration;

        [JsonProperty]
        public TemporalStatModifierType StatModifierType;

        [JsonProperty]
        public float Modifier;

        public bool Equals(UnitTemporalStatModifier other)
        {
            // Compares all three fields exactly, with no tolerance on the floats.
            return Duration.Equals(other.Duration) && StatModifierType == other.StatModifierType && Modifier.Equals(other.Modifier);
        }

        public void Write(NetworkWriter writer)
        {
            // The type is cast to a single byte, so only enum values up to 255 survive the round
            // trip.
            writer.Write((byte)StatModifierType);
            writer.Write(Modifier);
            writer.Write(Duration);
        }

        public void Read(NetworkReader reader)
        {
            // Fields are read in the same order Write emits them: type, modifier, duration.
            // Changing one order without the other would mix the values up.
            StatModifierType = (TemporalStatModifierType)reader.ReadByte();
            Modifier = reader.ReadSingle();
            Duration = reader.ReadSingle();
        }
        
        public override string ToString()
        {
            return $"Duration: {Duration}, StatModifierType: {StatModifierType}, Modifier: {Modifier}";
        }
    }
}
