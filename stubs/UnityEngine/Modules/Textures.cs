// Stand-in for Unity's Texture2D (+TextureFormat, TextureWrapMode, FilterMode), ImageConversion and Sprite: sizes, pixels and loaded PNG bytes are kept (size from the IHDR header); nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture2D : Object
    {
        int w, h;
        Color[] pixels;          // allocated on first use; blank (transparent) until set
        internal byte[] encoded; // image file bytes from LoadImage, until pixels change

        public Texture2D(int width, int height)
        {
            w = Math.Max(0, width); h = Math.Max(0, height);
            format = TextureFormat.RGBA32;
        }

        public int width => w;
        public int height => h;
        public TextureFormat format { get; private set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        Color[] Pixels => pixels ??= new Color[w * h];

        public Color[] GetPixels() => (Color[])Pixels.Clone();

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight || x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h)
                throw new ArgumentException("Texture2D.SetPixels: block is outside the texture or the array is too small");
            Color[] p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, p, (y + j) * w + x, blockWidth);
            encoded = null;
        }

        public void Apply() { }

        // Shelf packing in input order; the texture takes the atlas size (powers of two, at most maximumAtlasSize, rects scaled down to fit as Unity does).
        // Returns each texture's rect in UV units. Pixels are not copied (art is blank).
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            int maxW = 1; long area = 0;
            foreach (Texture2D t in textures) { maxW = Math.Max(maxW, t.width + padding); area += (long)(t.width + padding) * (t.height + padding); }
            int atlasW = NextPow2(Math.Max(maxW, (int)Math.Sqrt(area)));
            var places = new List<(int x, int y)>();
            int cx = 0, cy = 0, rowH = 0;
            foreach (Texture2D t in textures)
            {
                if (cx > 0 && cx + t.width > atlasW) { cx = 0; cy += rowH + padding; rowH = 0; }
                places.Add((cx, cy));
                cx += t.width + padding;
                rowH = Math.Max(rowH, t.height);
            }
            int usedH = NextPow2(cy + rowH);
            float scale = Math.Min(1f, (float)maximumAtlasSize / Math.Max(atlasW, usedH));
            w = Math.Min(atlasW, maximumAtlasSize); h = Math.Min(usedH, maximumAtlasSize);
            pixels = null; encoded = null;
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
                rects[i] = new Rect(places[i].x * scale / w, places[i].y * scale / h, textures[i].width * scale / w, textures[i].height * scale / h);
            return rects;
        }

        static int NextPow2(int v) { int p = 1; while (p < v) p <<= 1; return p; }

        // ---- used by ImageConversion ----
        internal bool Load(byte[] data)
        {
            // PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G'
                || data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
                return false;
            w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            format = TextureFormat.RGBA32;
            pixels = null;
            encoded = (byte[])data.Clone();
            return true;
        }

        // The loaded bytes as they were, or a PNG (RGBA, 8 bits) of the current pixels.
        internal byte[] Encode()
        {
            if (encoded != null) return (byte[])encoded.Clone();
            Color[] p = Pixels;
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)   // PNG rows go top-down, texture rows bottom-up
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = p[y * w + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) { raw.Position = 0; raw.CopyTo(zs); }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;   // 8 bits, RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        static void WriteBE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteBE(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
        static readonly uint[] crcTable = MakeCrcTable();
        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }
        static uint Crc(uint crc, byte b) => crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
    }

    public static class ImageConversion
    {
        // Takes PNG bytes (size from the header); other data is refused (false) and the texture is left as it was.
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { texture = texture, rect = rect };
        }

        // A blank sprite on a blank 1x1 texture.
        internal static Sprite Blank(string name)
        {
            Sprite s = Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
