// Stand-in for UNet's UnityEngine.Networking.NetworkWriter / NetworkReader: a real little-endian binary
// encoding (own format: LEB128 packed ints, UTF-8 strings with a packed length, byte arrays with a packed
// length+1 so null survives) that every value the game writes reads back from; messages carry UNet's
// [length][msgType] header that StartMessage/FinishMessage write.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        byte[] m_Buffer = new byte[64];
        int m_Pos;

        internal byte[] ToArray()
        {
            var copy = new byte[m_Pos];
            Buffer.BlockCopy(m_Buffer, 0, copy, 0, m_Pos);
            return copy;
        }

        void SeekZero() => m_Pos = 0;

        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((short)0);
            Write(msgType);
        }

        public void FinishMessage()
        {
            int len = Math.Max(0, m_Pos - 4);
            m_Buffer[0] = (byte)len;
            m_Buffer[1] = (byte)(len >> 8);
        }

        void Put(byte b)
        {
            if (m_Pos == m_Buffer.Length) Array.Resize(ref m_Buffer, m_Buffer.Length * 2);
            m_Buffer[m_Pos++] = b;
        }

        void PutLE(ulong v, int bytes)
        {
            for (int i = 0; i < bytes; i++) Put((byte)(v >> (8 * i)));
        }

        public void WritePackedUInt32(uint value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                Put(value != 0 ? (byte)(b | 0x80) : b);
            } while (value != 0);
        }

        public void Write(byte value) => Put(value);
        public void Write(short value) => PutLE((ushort)value, 2);
        public void Write(int value) => PutLE((uint)value, 4);
        public void Write(uint value) => PutLE(value, 4);
        public void Write(bool value) => Put(value ? (byte)1 : (byte)0);
        public void Write(float value) => PutLE((uint)BitConverter.SingleToInt32Bits(value), 4);

        public void Write(string value)
        {
            if (value == null) { WritePackedUInt32(0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            WritePackedUInt32((uint)bytes.Length + 1);
            foreach (var b in bytes) Put(b);
        }

        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null) { WritePackedUInt32(0); return; }
            WritePackedUInt32((uint)buffer.Length + 1);
            foreach (var b in buffer) Put(b);
        }

        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        internal void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        internal void Write(NetworkHash128 value) { PutLE(value.m_Lo, 8); PutLE(value.m_Hi, 8); }
    }

    public class NetworkReader
    {
        readonly byte[] m_Buffer;
        int m_Pos;

        internal NetworkReader(byte[] buffer) { m_Buffer = buffer ?? Array.Empty<byte>(); }

        public byte ReadByte()
        {
            if (m_Pos >= m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range:" + ToString());
            return m_Buffer[m_Pos++];
        }

        ulong ReadLE(int bytes)
        {
            ulong v = 0;
            for (int i = 0; i < bytes; i++) v |= (ulong)ReadByte() << (8 * i);
            return v;
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = ReadByte();
                if (shift < 32) value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }

        public short ReadInt16() => (short)ReadLE(2);
        public int ReadInt32() => (int)ReadLE(4);
        public uint ReadUInt32() => (uint)ReadLE(4);
        public bool ReadBoolean() => ReadByte() != 0;
        public float ReadSingle() => BitConverter.Int32BitsToSingle((int)ReadLE(4));

        byte[] ReadBytes(int count)
        {
            if (count < 0 || m_Pos + count > m_Buffer.Length) throw new IndexOutOfRangeException("NetworkReader:ReadBytes out of range: (" + count + ") " + ToString());
            var result = new byte[count];
            Buffer.BlockCopy(m_Buffer, m_Pos, result, 0, count);
            m_Pos += count;
            return result;
        }

        public string ReadString()
        {
            uint n = ReadPackedUInt32();
            return n == 0 ? null : Encoding.UTF8.GetString(ReadBytes((int)n - 1));
        }

        public byte[] ReadBytesAndSize()
        {
            uint n = ReadPackedUInt32();
            return n == 0 ? null : ReadBytes((int)n - 1);
        }

        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        internal Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        internal NetworkHash128 ReadNetworkHash128() => new NetworkHash128(ReadLE(8), ReadLE(8));

        public override string ToString() => "NetBuf sz:" + m_Buffer.Length + " pos:" + m_Pos;
    }
}
