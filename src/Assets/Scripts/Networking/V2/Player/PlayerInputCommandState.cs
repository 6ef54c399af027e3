/*
 * Serializes a player's command result as a one-byte field mask followed by only the fields whose
 * bits are set. The typed property setters flag a field when it gets a non-default value.
 * WriteInternal then writes the mask and the flagged fields in a fixed order, and ReadInternal
 * reads the mask and the same fields in the same order, filling in defaults for absent ones. The
 * stream carries no tags beyond the mask, so the two overrides must stay in step. Temporal stat
 * modifiers can afterwards be looked up by type.
 */
using System;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2.Player
{
    public class PlayerInputCommandState : CobraNetworkSerializedObject 
    {
        /// <summary>
        /// The property setters only ever add bits, so setting a field back to zero or null leaves
        /// its bit set, and the zero is then written. ReadInternal replaces the whole mask with the
        /// received byte.
        /// </summary>
        private PlayerInputCommandResultFieldMask _modifiedBitMask = PlayerInputCommandResultFieldMask.None;
        private Vector2 _velocity;
        private Vector2 _position;
        private float _rotation;
        private float[] _abilityCooldowns;
        private float[] _abilityCapacities;
        private UnitTemporalStatModifier[] _temporalStatModifiers;

        #region bitmask accessors

        /// <summary> Checks whether the given flag is set in this object's modified bit mask </summary>
        private bool IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask flag)
        {
            return (_modifiedBitMask & flag) == flag;
        }

        #endregion

        #region typed accessors

        /// <summary>
        /// Each setter stores the value but flags it only when it differs from the zero default.
        /// For example, Velocity = (0,0) on a fresh object leaves the Velocity bit clear, so
        /// nothing is sent and the reader restores zero itself.
        /// </summary>
        public Vector2 Velocity { get { return _velocity; } set { _velocity = value; if(_velocity != Vector2.zero) { _modifiedBitMask |= PlayerInputCommandResultFieldMask.Velocity; } } }
        public Vector2 Position { get { return _position; } set { _position = value; if(_position != Vector2.zero) { _modifiedBitMask |= PlayerInputCommandResultFieldMask.Position; } } }
        public float Rotation { get { return _rotation; } set { _rotation = value; if(_rotation != 0f) { _modifiedBitMask |= PlayerInputCommandResultFieldMask.Rotation; } } }

        /// <summary>
        /// An array whose length is not three is still stored, but it logs an error and is not
        /// flagged, because ReadInternal reads exactly three floats. A null or empty array is
        /// stored without a flag.
        /// </summary>
        public float[] AbilityCooldowns { get { return _abilityCooldowns; } set { _abilityCooldowns = value; if(_abilityCooldowns != null && _abilityCooldowns.Length > 0) { if(_abilityCooldowns.Length != 3) { Debug.LogErrorFormat("Expecting exactly {0} ability cooldowns", 3); return; } _modifiedBitMask |= PlayerInputCommandResultFieldMask.AbilityCooldowns; }}}

        public float[] AbilityCapacities { get { return _abilityCapacities; } set { _abilityCapacities = value; if (_abilityCapacities != null && _abilityCapacities.Length > 0) { if (_abilityCapacities.Length != 3) { Debug.LogErrorFormat("Expecting exactly {0} ability capacities", 3); return; } _modifiedBitMask |= PlayerInputCommandResultFieldMask.AbilityCapacities; } } }

        /// <summary>
        /// Any non-empty length is flagged here, since the length is sent along with the entries.
        /// </summary>
        public UnitTemporalStatModifier[] TemporalStatModifiers { get { return _temporalStatModifiers; } set { _temporalStatModifiers = value; if(_temporalStatModifiers != null && _temporalStatModifiers.Length > 0) { _modifiedBitMask |= PlayerInputCommandResultFieldMask.TemporalStatModifiers; }}}

        #endregion typed accessors

        /// <summary>
        /// The enum is byte-backed so the mask fits the single byte WriteInternal writes. Each bit
        /// is distinct, so a combination such as Velocity | Rotation = 5 decodes unambiguously.
        /// </summary>
        [Flags]
        private enum PlayerInputCommandResultFieldMask : byte
        {
            None = 0,
            Velocity = 1,
            Position = 2,
            Rotation = 4,
            AbilityCooldowns = 8,
            TemporalStatModifiers = 16,
            AbilityCapacities = 32,
        }

        // Construction

        public PlayerInputCommandState()
        {
        }

        #region OVERRIDES
        protected override void WriteInternal(NetworkWriter writer)
        {
            // The mask goes first so the reader knows which fields follow. With only Velocity and
            // Rotation set, the stream is the byte 5, then the two floats of the vector, then one
            // float.
            writer.Write((byte)_modifiedBitMask);
            
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Velocity)) { writer.Write(Velocity); }
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Position)) { writer.Write(Position); }
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Rotation)) { writer.Write(Rotation); }

            // The field order here must match ReadInternal exactly, and it is not the order of the
            // bit values: modifiers (16) come before cooldowns (8).
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.TemporalStatModifiers))
            {
                if(TemporalStatModifiers == null || TemporalStatModifiers.Length == 0)
                {
                    writer.Write((byte)0);
                }
                else
                {
                    // The count travels as a single byte ahead of the entries, and each entry then
                    // serializes itself.
                    writer.Write((byte)TemporalStatModifiers.Length);

                    foreach (var statModifier in TemporalStatModifiers)
                    {
                        statModifier.Write(writer);
                    }
                }
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCooldowns))
            {
                // Writing ability cooldowns one by one as floats, since we need float precision rather than
                // just byte.
                foreach (var abilityCooldown in AbilityCooldowns)
                {
                    writer.Write(abilityCooldown);
                }
            }

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCapacities))
            {
                foreach (var abilityCapacity in AbilityCapacities)
                {
                    writer.Write(abilityCapacity);
                }
            }
        }

        /// <summary>
        /// Does a linear search and returns the first modifier of the given type, or null when the
        /// array is null or holds no match.
        /// </summary>
        public UnitTemporalStatModifier? GetTemporalStatModifier(TemporalStatModifierType type)
        {
            if (_temporalStatModifiers == null) return null;

            foreach (var stat in _temporalStatModifiers)
            {
                if (stat.StatModifierType == type) return stat;
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for a missing modifier, so a caller cannot tell an absent modifier from one
        /// whose value is zero.
        /// </summary>
        public float GetTemporalStatModifierValue(TemporalStatModifierType type)
        {
            var statModifier = GetTemporalStatModifier(type);
            if (!statModifier.HasValue) return 0f;
            return statModifier.Value.Modifier;
        }

        protected override void ReadInternal(NetworkReader reader)
        {
            // Reading replaces the mask outright, so bits set locally before the read are
            // discarded.
            _modifiedBitMask = (PlayerInputCommandResultFieldMask)reader.ReadByte();

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Velocity)) { _velocity = reader.ReadVector2();  } else{_velocity = Vector2.zero;}
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Position)) { _position = reader.ReadVector2();  } else{_position = Vector2.zero;}
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.Rotation)) { _rotation = reader.ReadSingle();  } else{_rotation = 0f;}

            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.TemporalStatModifiers))
            {
                var length = reader.ReadByte();

                // A received count of zero, like an absent bit, leaves the array null rather than
                // empty, and GetTemporalStatModifier then returns null.
                if (length > 0)
                {
                    _temporalStatModifiers = new UnitTemporalStatModifier[length];

                    for (int i = 0; i < length; ++i)
                    {
                        var statModifier = new UnitTemporalStatModifier();
                        statModifier.Read(reader);
                        TemporalStatModifiers[i] = statModifier;
                    }
                }
                else
                {
                    TemporalStatModifiers = null;
                }
            }
            else
            {
                // Assigning null through the property leaves the mask as read, since the setter
                // only adds bits for non-empty arrays.
                TemporalStatModifiers = null;
            }
            
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCooldowns))
            {
                // Exactly three floats are read, matching the three-element length the setter
                // requires before flagging cooldowns.
                _abilityCooldowns = new float[3];
                for (int i = 0; i < 3; ++i)
                {
                    // Reading ability cooldowns one by one as floats, since we need float precision
                    // rather than just byte.
                    AbilityCooldowns[i] = reader.ReadSingle();
                }
            }
            else
            {
                // default to 0
                _abilityCooldowns = new float[3];
            }

            // Missing capacities default to infinity in all three slots, while missing cooldowns
            // above default to zero.
            if (IsFieldBitMaskFlagged(PlayerInputCommandResultFieldMask.AbilityCapacities))
            {
                _abilityCapacities = new float[3];
                for (int i = 0; i < 3; ++i)
                {
                    _abilityCapacities[i] = reader.ReadSingle();
                }
            }
            else
            {
                // default to infinity
                _abilityCapacities = new float[3];
                for (int index = 0; index < 3; index++)
                {
                    _abilityCapacities[index] = Mathf.Infinity;
                }
            }
        }
        #endregion OVERRIDES
    }
}
