/*
 * Carries one frame of player input and serializes it compactly: a movement angle, a facing
 * rotation, a bit set of commands and a target point, plus the client's render frame and
 * interpolation amount. Int16.MaxValue marks a missing angle or rotation, and zero marks no
 * commands or no target. Each setter raises a bit in _modifiedBitMask when given a non-sentinel
 * value. WriteInternal writes the mask first and then only the flagged fields, and ReadInternal
 * restores unflagged fields to their sentinels.
 */
namespace Assets.Scripts.Networking.V2.Player
{
    using System;
    using Beebyte.Obfuscator;
    using Types;
    using Utils;
    using UnityEngine;
    using UnityEngine.Networking;

    [NoNeedToSkip]
    public class PlayerInputCommandInput : CobraNetworkSerializedObject
    {
        /// <summary>
        /// One bit per optional field in the payload; the mask travels as a single byte ahead of
        /// those fields.
        /// </summary>
        [Flags]
        private enum UnitNetworkDataType : byte
        {
            None = 0,
            MovementAngle = 1,
            Rotation = 2,
            Commands = 4,
            ArtillertyTarget = 8
        }

        /// <summary>
        /// These values are ORed into Commands. WriteInternal sends Commands as one byte, so only
        /// the low eight bits travel, which covers every value defined here.
        /// </summary>
        [Flags]
        public enum InputCommandType : short
        {
            None = 0,
            Fire1 = 1,
            Fire2 = 2,
            Fire3 = 4,
            Tap = 8,
            IsOverUiElement = 16
        }

        /// <summary>
        /// Setters only ever add bits and never clear them. A field set back to its sentinel stays
        /// flagged and is written with the sentinel value.
        /// </summary>
        private UnitNetworkDataType _modifiedBitMask;
        private Vector2 _target;

        /// <summary>
        /// An angle in degrees about the up axis, as CalculateMovementDirection uses it.
        /// </summary>
        private short _movementAngle;

        private short _commands;

        private short _rotation;

        /// <summary>
        /// Taken from NetworkedPlayerStateManager in the parameterised constructor and sent over
        /// the wire. ClientOnlyMovementMagnitude, by contrast, is never serialized and defaults to
        /// 1.
        /// </summary>
        public int ClientRenderFrame { get; private set; }
        public float ClientFrameInterpolationAmount { get; private set; }

        public float ClientOnlyMovementMagnitude { get; set; }

        /// <summary>
        /// Commands starts at 0 and each flag is ORed in, so Fire1 and Tap give 1 | 8 = 9.
        /// </summary>
        public PlayerInputCommandInput(short movementAngle, short rotation, params InputCommandType[] commands)
        {
            ClientOnlyMovementMagnitude = 1;
            MovementAngle = movementAngle;            
            Rotation = rotation;            
            Commands = 0;
            foreach (var command in commands)
            {
                Commands = (short)(Commands | (short)command);
            }            
            ClientRenderFrame = NetworkedPlayerStateManager.Instance.ClientRenderedFrame;
            ClientFrameInterpolationAmount = NetworkedPlayerStateManager.Instance.ClientLerpAmount;
        }

        /// <summary>
        /// Starts from the empty sentinels; the render frame and interpolation amount stay 0 until
        /// ReadInternal fills them.
        /// </summary>
        public PlayerInputCommandInput()
        {
            ClientOnlyMovementMagnitude = 1;
            Reset();
        }

        /// <summary>
        /// A zero vector means no target and does not raise the flag.
        /// </summary>
        public Vector2 Target
        {
            get
            {
                return _target;
            }

            set
            {
                _target = value;
                if (_target != Vector2.zero)
                {
                    _modifiedBitMask |= UnitNetworkDataType.ArtillertyTarget;
                }
            }
        }
        
        public short MovementAngle
        {
            get
            {
                return _movementAngle;
            }

            set
            {
                _movementAngle = value;
                if (_movementAngle != Int16.MaxValue)
                {
                    _modifiedBitMask |= UnitNetworkDataType.MovementAngle;
                }
            }
        }

        public short Commands
        {
            get
            {
                return _commands;
            }

            set
            {
                _commands = value;
                if (_commands != 0)
                {
                    _modifiedBitMask |= UnitNetworkDataType.Commands;
                }
            }
        }

        public short Rotation
        {
            get
            {
                return _rotation;
            }

            set
            {
                _rotation = value;
                if (Rotation != Int16.MaxValue)
                {
                    _modifiedBitMask |= UnitNetworkDataType.Rotation;
                }
            }
        }

        /// <summary>
        /// Puts the fields back to their sentinels without clearing bits already in the mask.
        /// </summary>
        public void Reset()
        {
            Rotation = Int16.MaxValue;
            MovementAngle = Int16.MaxValue;
            Commands = 0;
        }

        /// <summary>
        /// True when any field holds something other than its sentinel; this reads the values, not
        /// the mask.
        /// </summary>
        public bool DoesContainData
        {
            get
            {
                return MovementAngle != Int16.MaxValue ||
                       Target != Vector2.zero ||
                       Rotation != Int16.MaxValue ||
                       Commands != 0;
            }
        }

        public bool HasMovementData
        {
            get
            {
                return MovementAngle != Int16.MaxValue;
            }
        }

        public bool HasRotationData
        {
            get
            {
                return Rotation != Int16.MaxValue;
            }
        }

        public Vector3 TargetAsVector3
        {
            get
            {
                return Target.AsVector3();
            }
        }

        public Vector3 MovementDirection
        {
            get
            {
                return CalculateMovementDirection();
            }
        }

        /// <summary>
        /// Returns a zero vector when there is no movement angle. Otherwise it rotates Forward by
        /// MovementAngle degrees about Up and zeroes y.
        /// </summary>
        private Vector3 CalculateMovementDirection()
        {
            var cachedMovementDirection = Vector3Util.Zero;
            if (MovementAngle != Int16.MaxValue)
            {
                cachedMovementDirection = Quaternion.AngleAxis(MovementAngle, Vector3Util.Up) * Vector3Util.Forward;
                cachedMovementDirection.y = 0;
            }
            return cachedMovementDirection;
        }

        /// <summary>
        /// Any value other than the three fire types throws.
        /// </summary>
        public bool IsFirePressed(FireType fireType)
        {
            switch (fireType)
            {
                case FireType.Fire1:
                    return IsFire1;
                case FireType.Fire2:
                    return IsFire2;
                case FireType.Fire3:
                    return IsFire3;
                default:
                    throw new ArgumentOutOfRangeException("fireType", fireType, null);
            }
        }

        /// <summary>
        /// Each flag accessor tests its bit and writes through the Commands setter, so setting a
        /// flag to true also flags Commands for sending. Clearing a flag ANDs Commands with that
        /// bit's complement.
        /// </summary>
        public bool IsFire1
        {
            get
            {
                return (Commands & (short)InputCommandType.Fire1) == (short)InputCommandType.Fire1;
            }
            set
            {
                if (value)
                    Commands |= (short)InputCommandType.Fire1;
                else
                    Commands &= (short) ~InputCommandType.Fire1;
            }
        }

        public bool IsFire2
        {
            get
            {
                return (Commands & (short)InputCommandType.Fire2) == (short)InputCommandType.Fire2;
            }
            set
            {
                if (value)
                    Commands |= (short)InputCommandType.Fire2;
                else
                    Commands &= (short)~InputCommandType.Fire2;
            }
        }

        public bool IsFire3
        {
            get
            {
                return (Commands & (short)InputCommandType.Fire3) == (short)InputCommandType.Fire3;
            }
            set
            {
                if (value)
                    Commands |= (short)InputCommandType.Fire3;
                else
                    Commands &= (short)~InputCommandType.Fire3;
            }
        }

        public bool DidTap
        {
            get
            {
                return (Commands & (short)InputCommandType.Tap) == (short)InputCommandType.Tap;
            }
            set
            {
                if (value)
                    Commands |= (short)InputCommandType.Tap;
                else
                    Commands &= (short)~InputCommandType.Tap;
            }
        }

        public bool IsOverUiElement
        {
            get
            {
                return (Commands & (short) InputCommandType.IsOverUiElement) == (short) InputCommandType.IsOverUiElement;
            }
            set
            {
                if (value)
                    Commands |= (short)InputCommandType.IsOverUiElement;
                else
                    Commands &= (short)~InputCommandType.IsOverUiElement;
            }
        }

        /// <summary>
        /// The field order must match ReadInternal exactly: mask byte, commands byte, movement
        /// angle, rotation, target, then the render frame and interpolation amount, which are
        /// always present.
        /// </summary>
        protected override void WriteInternal(NetworkWriter writer)
        {
            writer.Write((byte) _modifiedBitMask);

            if (HasNetworkDataFlag(UnitNetworkDataType.Commands))
            {
                writer.Write((byte)Commands);
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.MovementAngle))
            {
                writer.Write(MovementAngle);
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.Rotation))
            {
                writer.Write(Rotation);
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.ArtillertyTarget))
            {
                writer.Write(Target);
            }
            writer.Write(ClientRenderFrame);
            writer.Write(ClientFrameInterpolationAmount);
        }

        /// <summary>
        /// Assigns the backing fields directly, so the setters do not add bits to the mask just
        /// read from the wire.
        /// </summary>
        protected override void ReadInternal(NetworkReader reader)
        {
            _modifiedBitMask = (UnitNetworkDataType) reader.ReadByte();

            if (HasNetworkDataFlag(UnitNetworkDataType.Commands))
            {
                _commands = (short)reader.ReadByte();
            }
            else
            {
                _commands = 0;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.MovementAngle))
            {
                _movementAngle = reader.ReadInt16();
            }
            else
            {
                _movementAngle = Int16.MaxValue;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.Rotation))
            {
                _rotation = reader.ReadInt16();
            }
            else
            {
                _rotation = Int16.MaxValue;
            }

            if (HasNetworkDataFlag(UnitNetworkDataType.ArtillertyTarget))
            {
                _target = reader.ReadVector2();
            }
            else
            {
                _target = Vector2.zero;
            }
            ClientRenderFrame = reader.ReadInt32();
            ClientFrameInterpolationAmount = reader.ReadSingle();
        }

        public override string ToString()
        {
            // Frame comes from the base class.
            return String.Format("Frame: {3} MovementAngle: {0}, Commands: {1}, Rotation: {2}", MovementAngle, Commands, Rotation, Frame);
        }

        /// <summary>
        /// True only when every bit of the given flag is set in the mask.
        /// </summary>
        private bool HasNetworkDataFlag(UnitNetworkDataType flag)
        {
            return (_modifiedBitMask & flag) == flag;
        }
    }
}
