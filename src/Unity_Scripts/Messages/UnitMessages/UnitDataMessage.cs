/*
 * Network message carrying one unit's state snapshot: 2D position, rotation, frame number, firing
 * flag and health. Deserialize must read the fields in the order Serialize writes them.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class UnitDataMessage : MessageBase
    {
        public Vector2 position;
        public float rotation;
        public int frame;
        public bool isFiring;
        public float health;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(position);
            writer.Write(rotation);
            // Frame travels as a packed uint and is cast back in Deserialize, so small
            // non-negative frame numbers take fewer bytes.
            writer.WritePackedUInt32((uint) frame);
            writer.Write(isFiring);
            writer.Write(health);
        }

        public override void Deserialize(NetworkReader reader)
        {
            position = reader.ReadVector2();
            rotation = reader.ReadSingle();
            frame = (int) reader.ReadPackedUInt32();
            isFiring = reader.ReadBoolean();
            health = reader.ReadSingle();
        }
    }
}
