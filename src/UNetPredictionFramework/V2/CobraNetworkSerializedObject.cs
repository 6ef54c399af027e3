/*
 * Gives every network message object a frame number, written first as a 32-bit int and followed by
 * the subclass payload. Read restores them in the same order, so a subclass's ReadInternal must
 * mirror its WriteInternal.
 */
using Assets.Scripts.Networking.V2.Interfaces;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.V2
{
    public abstract class CobraNetworkSerializedObject : ICobraNetworkSerializedObject
    {
        public int Frame;

        public void Write(NetworkWriter writer)
        {
            writer.Write(Frame);
            WriteInternal(writer);
        }

        public void Read(NetworkReader reader)
        {
            Frame = reader.ReadInt32();
            ReadInternal(reader);
        }

        protected abstract void WriteInternal(NetworkWriter writer);

        protected abstract void ReadInternal(NetworkReader reader);
    }
}
