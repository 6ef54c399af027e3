// Stand-in for Unity's UnityEngine.Texture, Texture2D, TextureFormat, Sprite and Mesh (nothing is drawn): textures
// keep their size but no pixels (LoadImage reads the size from PNG/JPEG bytes and keeps them, EncodeToPNG writes a
// real PNG, PackTextures lays textures out in rows), sprites keep their texture and rect, meshes their uv and bounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
    }

    public class Texture2D : Texture
    {
        byte[] m_encoded;

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_width = width; m_height = height; }

        internal void Resize(int width, int height) { m_width = width; m_height = height; m_encoded = null; }

        public bool LoadImage(byte[] data)
        {
            if (!ImageSize(data, out int w, out int h)) return false;
            Resize(w, h);
            m_encoded = data;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return w > 0 && h > 0;
                }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF) { i += marker == 0xFF ? 1 : 2; continue; }
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return false;
        }

        // The PNG it was loaded from, else a real PNG of its size (transparent: no pixels are kept).
        public byte[] EncodeToPNG()
        {
            if (m_encoded != null && m_encoded[0] == 0x89) return (byte[])m_encoded.Clone();
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + 4 * m_width];
                for (int y = 0; y < m_height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, m_width); BigEndian(ihdr, 4, m_height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) typed[i] = (byte)type[i];
            Array.Copy(data, 0, typed, 4, data.Length);
            var head = new byte[4];
            BigEndian(head, 0, data.Length);
            s.Write(head, 0, 4);
            s.Write(typed, 0, typed.Length);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)Crc32.Compute(typed));
            s.Write(crc, 0, 4);
        }

        // Shelf packing: the textures laid out in rows, this texture resized to hold them (up to maximumAtlasSize);
        // returns each one's rect in UV space.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            int size = 1;
            var places = new List<(int x, int y)>();
            while (true)
            {
                places.Clear();
                int x = 0, y = 0, row = 0;
                bool fits = true;
                foreach (var t in textures)
                {
                    int w = Math.Min(t.width, size), h = Math.Min(t.height, size);
                    if (x + w > size) { x = 0; y += row + padding; row = 0; }
                    if (y + h > size) { fits = false; break; }
                    places.Add((x, y));
                    x += w + padding; row = Math.Max(row, h);
                }
                if (fits || size >= maximumAtlasSize) break;
                size *= 2;
            }
            Resize(size, size);
            var result = new Rect[textures.Length];
            for (int i = 0; i < places.Count; i++)
            {
                var (px, py) = places[i];
                result[i] = new Rect((float)px / size, (float)py / size, (float)Math.Min(textures[i].width, size - px) / size, (float)Math.Min(textures[i].height, size - py) / size);
            }
            return result;
        }
    }

    internal static class Crc32
    {
        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }

    public sealed class Sprite : Object
    {
        float m_pixelsPerUnit = 100f;
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        internal Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / m_pixelsPerUnit, (rect.height * 0.5f - pivot.y) / m_pixelsPerUnit, 0f),
            new Vector3(rect.width / m_pixelsPerUnit, rect.height / m_pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public sealed class Mesh : Object
    {
        Vector2[] m_uv = new Vector2[0];
        internal MeshFilter m_instanceOwner;
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Bounds bounds { get; set; }
    }
}
