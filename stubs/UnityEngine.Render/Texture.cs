// Stand-in for UnityEngine's textures, Sprite, Graphics.Blit and ImageConversion (the engine): pixels held on the CPU; PNG written for real.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        // Pixels row by row from the bottom, as Unity lays them out.
        internal Color[] pixels = new Color[0];
        internal int w, h;
        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        internal void Resize(int width, int height)
        {
            w = Math.Max(0, width); h = Math.Max(0, height);
            pixels = new Color[w * h];
        }
        internal Color At(int x, int y) => w == 0 || h == 0 ? default : pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (!white) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); }
                return white;
            }
        }

        void Readable() { if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable"); }
        public void SetPixel(int x, int y, Color color) { Readable(); if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
        public void SetPixels(Color[] colors) { Readable(); if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height"); Array.Copy(colors, pixels, pixels.Length); }
        public Color GetPixel(int x, int y) { Readable(); return At(x, y); }
        public Color[] GetPixels() { Readable(); return (Color[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public void Apply() => Apply(true, false);
        /// <summary>
        /// Only the readable flag changes. Unity also uploads the pixels to the GPU and, with
        /// updateMipmaps, rebuilds the mip levels; neither happens here.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) isReadable = false; }

        // Copies a block of the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    // With no active render texture the block is filled with default colors,
                    // unlike Unity, which reads from the screen then.
                    if (tx < w && ty < h) pixels[ty * w + tx] = from ? from.At((int)source.x + x, (int)source.y + y) : default;
                }
        }

        public byte[] EncodeToPNG() => Png.Encode(this);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Resize(width, height); this.depth = depth; this.format = format;
        }
        /// <summary>
        /// This keeps the size and blanks the pixels. In Unity, Release frees the GPU memory and a
        /// later use recreates the texture.
        /// </summary>
        public void Release() { Resize(w, h); }

        /// <summary>
        /// Each call makes a fresh texture, while Unity keeps a pool and may return a released one
        /// with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
            => new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer " + width + "x" + height };
        public static void ReleaseTemporary(RenderTexture temp) { if (temp) { if (active == temp) active = null; DestroyImmediate(temp); } }
    }

    public static class Graphics
    {
        // Copies source into dest, scaled by nearest texel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest does nothing and RenderTexture.active is left alone. In Unity, a null
            // dest blits to the screen, and dest becomes the active target after the blit.
            if (!dest) return;
            for (int y = 0; y < dest.h; y++)
                for (int x = 0; x < dest.w; x++)
                    dest.pixels[y * dest.w + x] = source && source.w > 0 && source.h > 0 ? source.At(x * source.w / dest.w, y * source.h / dest.h) : default;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        Sprite() { }
        // pivot comes as a fraction of the rect; the sprite keeps it in pixels.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (!texture) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        // Reads the size from a PNG or JPEG header and resizes the texture to it; the pixels are not decoded (left blank).
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (!tex || data == null || !ImageSize(data, out int width, out int height)) return false;
            tex.Resize(width, height);
            if (markNonReadable) tex.Apply(false, true);
            return true;
        }

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = Be(d, 16); height = Be(d, 20);
                return width > 0 && height > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // Walk the JPEG segments to a start-of-frame marker, which holds height then width.
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7) { i += 2; continue; }
                    int length = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = d[i + 5] << 8 | d[i + 6];
                        width = d[i + 7] << 8 | d[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
        static int Be(byte[] d, int at) => d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3];
    }

    // A small PNG writer: 8-bit RGBA, no filtering, zlib stream through DeflateStream.
    static class Png
    {
        internal static byte[] Encode(Texture2D tex)
        {
            int w = Math.Max(1, tex.w), h = Math.Max(1, tex.h);
            var raw = new byte[h * (w * 4 + 1)];
            for (int y = 0; y < h; y++)
            {
                int row = y * (w * 4 + 1);
                for (int x = 0; x < w; x++)
                {
                    // PNG rows run top-down; the texture's run bottom-up.
                    Color32 c = tex.At(x, h - 1 - y);
                    raw[row + 1 + x * 4] = c.r; raw[row + 2 + x * 4] = c.g; raw[row + 3 + x * 4] = c.b; raw[row + 4 + x * 4] = c.a;
                }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var deflate = new DeflateStream(z, CompressionLevel.Optimal, true)) deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBe(z, b << 16 | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteBe(header, (uint)w); WriteBe(header, (uint)h);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBe(s, (uint)data.Length);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(body, 0, body.Length);
            WriteBe(s, Crc(body));
        }

        static uint[] table;
        static uint Crc(byte[] data)
        {
            if (table == null)
            {
                table = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; table[n] = c; }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte x in data) crc = table[(crc ^ x) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteBe(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
    }
}
