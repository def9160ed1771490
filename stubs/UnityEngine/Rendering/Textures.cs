// Part of the plain engine stand-in: textures and sprites. Texture2D keeps the bytes it was given, reads a PNG's or
// JPEG's size from its header and a PNG's pixels (a JPEG's are not decoded); a PNG is written back from the pixels.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, BC4 = 26, BC5 = 27,
        BC6H = 24, BC7 = 25, DXT1Crunched = 28, DXT5Crunched = 29, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34, EAC_R = 41, ETC2_RGB = 45, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_5x5 = 49, ASTC_6x6 = 50,
        ASTC_8x8 = 51, ASTC_10x10 = 52, ASTC_12x12 = 53, RG16 = 62, R8 = 63, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        /// <summary>
        /// Both axes share one wrapMode here, so setting wrapModeU also changes wrapModeV. In Unity
        /// the two axes are set separately.
        /// </summary>
        public TextureWrapMode wrapModeU { get { return wrapMode; } set { wrapMode = value; } }
        public TextureWrapMode wrapModeV { get { return wrapMode; } set { wrapMode = value; } }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual bool isReadable { get { return true; } }
        public Vector2 texelSize { get { return new Vector2(m_Width == 0 ? 0f : 1f / m_Width, m_Height == 0 ? 0f : 1f / m_Height); } }
        public int mipmapCount { get; protected set; } = 1;
        public Experimental.Rendering.GraphicsFormat graphicsFormat { get; protected set; } = Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
        public uint updateCount { get; protected set; }
        /// <summary>
        /// This is always IntPtr.Zero in this stub, since no native texture exists. Unity returns
        /// the graphics API's handle for the texture.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
        public void IncrementUpdateCount() { updateCount++; }
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        byte[] m_Encoded;
        bool m_EncodedIsPng;
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(m_Width, m_Height), 2)) : 1;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1, linear) { }

        public TextureFormat format { get; private set; }
        public override bool isReadable { get { return m_Readable; } }
        public bool alphaIsTransparency { get; set; }

        static Texture2D Solid(Color32 c, string n)
        {
            var t = new Texture2D(4, 4) { name = n };
            t.SetPixels32(Fill(16, c));
            return t;
        }

        static Color32[] Fill(int n, Color32 c) { var a = new Color32[n]; for (int i = 0; i < n; i++) a[i] = c; return a; }

        /// <summary>
        /// Each access builds a new 4x4 texture. Unity hands back the same built-in texture every
        /// time.
        /// </summary>
        public static Texture2D whiteTexture { get { return Solid(new Color32(255, 255, 255, 255), "white"); } }
        public static Texture2D blackTexture { get { return Solid(new Color32(0, 0, 0, 255), "black"); } }
        public static Texture2D grayTexture { get { return Solid(new Color32(128, 128, 128, 255), "gray"); } }
        public static Texture2D redTexture { get { return Solid(new Color32(255, 0, 0, 255), "red"); } }
        public static Texture2D normalTexture { get { return Solid(new Color32(128, 128, 255, 255), "normal"); } }

        Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null && m_Encoded != null && m_EncodedIsPng) m_Pixels = PngReader.Read(m_Encoded, m_Width, m_Height);
                if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[m_Width * m_Height];
                return m_Pixels;
            }
        }

        void Touch() { m_Encoded = null; }

        // ---- image files ----

        internal static bool ReadImageSize(byte[] data, out int w, out int h, out bool png)
        {
            w = h = 0; png = false;
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                png = true;
                return w > 0 && h > 0;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ReadImageSize(data, out int w, out int h, out bool png))
            {
                // the engine shows a small red-question-mark texture for bytes it can't read
                m_Width = m_Height = 8;
                m_Pixels = null;
                m_Encoded = null;
                return false;
            }
            m_Width = w; m_Height = h;
            m_Pixels = null;
            m_Encoded = (byte[])data.Clone();
            m_EncodedIsPng = png;
            m_Readable = !markNonReadable;
            format = png ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            if (m_Encoded != null && m_EncodedIsPng) return (byte[])m_Encoded.Clone();
            return PngWriter.Write(m_Width, m_Height, Pixels);
        }

        // without a JPEG encoder the stand-in hands back the JPEG it loaded, else the pixels as PNG
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            if (m_Encoded != null && !m_EncodedIsPng) return (byte[])m_Encoded.Clone();
            return EncodeToPNG();
        }

        // ---- pixels ----

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return Pixels[y * m_Width + x];
        }

        /// <summary>
        /// This picks the nearest texel, clamped at the edges, with no blending. Unity interpolates
        /// between the four nearest texels and follows the wrap mode.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * m_Width), (int)(v * m_Height)); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
            Touch();
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }
        /// <summary>
        /// The mip level is ignored here and in the other miplevel overloads, so the full-size
        /// pixels are always used. Unity reads or writes the pixels of the given mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = p[Mathf.Clamp(y + j, 0, m_Height - 1) * m_Width + Mathf.Clamp(x + i, 0, m_Width - 1)];
            return r;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) { return GetPixels(x, y, blockWidth, blockHeight); }

        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) { return GetPixels32(); }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_Width, m_Height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j, k = j * blockWidth + i;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height || k >= colors.Length) continue;
                    p[py * m_Width + px] = colors[k];
                }
            Touch();
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) { SetPixels(x, y, blockWidth, blockHeight, colors); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j, k = j * blockWidth + i;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height || k >= colors.Length) continue;
                    p[py * m_Width + px] = colors[k];
                }
            Touch();
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors, int miplevel) { SetPixels32(x, y, blockWidth, blockHeight, colors); }

        int BytesPerPixel
        {
            get
            {
                switch (format)
                {
                    case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGB565: case TextureFormat.ARGB4444: case TextureFormat.RGBA4444: case TextureFormat.R16: case TextureFormat.RG16: return 2;
                    default: return 4;
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            var p = Pixels;
            int bpp = BytesPerPixel;
            var r = new byte[p.Length * bpp];
            for (int i = 0; i < p.Length; i++)
            {
                var c = p[i];
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8: r[o] = c.a; break;
                    case TextureFormat.R8: r[o] = c.r; break;
                    case TextureFormat.RGB24: r[o] = c.r; r[o + 1] = c.g; r[o + 2] = c.b; break;
                    case TextureFormat.ARGB32: r[o] = c.a; r[o + 1] = c.r; r[o + 2] = c.g; r[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: r[o] = c.b; r[o + 1] = c.g; r[o + 2] = c.r; r[o + 3] = c.a; break;
                    // Two-byte formats such as RGB565 and R16 fall through here and leave their
                    // bytes zero. Block-compressed formats are written as four plain bytes a
                    // pixel. Unity returns the data in the texture's real layout.
                    default: if (bpp == 4) { r[o] = c.r; r[o + 1] = c.g; r[o + 2] = c.b; r[o + 3] = c.a; } break;
                }
            }
            return r;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel;
            if (data == null || data.Length < m_Width * m_Height * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            var p = Pixels;
            for (int i = 0; i < p.Length; i++)
            {
                int o = i * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8: p[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: p[i] = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: p[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: p[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: p[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    // Two-byte formats leave the pixels unchanged here, and compressed formats are
                    // read as plain RGBA bytes. Unity takes the data in the texture's own layout.
                    default: if (bpp == 4) p[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
            Touch();
        }

        public void LoadRawTextureData(IntPtr data, int size)
        {
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, size);
            LoadRawTextureData(bytes);
        }

        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }
        /// <summary>
        /// The pixels are already live, so only updateCount and the readable flag change here, and
        /// the pixels stay readable through Pixels. Unity uploads the pixels to the GPU, and with
        /// makeNoLongerReadable it also frees the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { updateCount++; if (makeNoLongerReadable) m_Readable = false; }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Reinitialize(width, height); }
        public bool Reinitialize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; m_Encoded = null; return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Reinitialize(width, height); }

        /// <summary>
        /// The body is empty, so the format and pixels stay as they are. Unity compresses the
        /// texture and changes its format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // reads from the active RenderTexture; the stand-in renders nothing, so the block reads as clear
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int w = (int)source.width, h = (int)source.height;
            var block = new Color32[w * h];
            if (rt != null && rt.m_Pixels != null)
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int sx = (int)source.x + i, sy = (int)source.y + j;
                        if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height) block[j * w + i] = rt.m_Pixels[sy * rt.width + sx];
                    }
            SetPixels32(destX, destY, w, h, block);
        }

        internal Color32[] PixelsForCopy { get { return Pixels; } }
    }

    // reads the pixels of a non-interlaced PNG of 8 or 16 bits a channel (bottom row first, as the engine keeps them);
    // null for any other kind (a JPEG's pixels are not decoded in the stand-in)
    internal static class PngReader
    {
        internal static Color32[] Read(byte[] data, int w, int h)
        {
            try
            {
                int i = 8, depth = 0, type = 0, interlace = 0;
                byte[] palette = null, trns = null;
                var idat = new MemoryStream();
                while (i + 8 <= data.Length)
                {
                    int len = (data[i] << 24) | (data[i + 1] << 16) | (data[i + 2] << 8) | data[i + 3];
                    string t = System.Text.Encoding.ASCII.GetString(data, i + 4, 4);
                    int o = i + 8;
                    if (t == "IHDR") { depth = data[o + 8]; type = data[o + 9]; interlace = data[o + 12]; }
                    else if (t == "PLTE") { palette = new byte[len]; Array.Copy(data, o, palette, 0, len); }
                    else if (t == "tRNS") { trns = new byte[len]; Array.Copy(data, o, trns, 0, len); }
                    else if (t == "IDAT") idat.Write(data, o, len);
                    else if (t == "IEND") break;
                    i = o + len + 4;
                }
                if (interlace != 0 || (depth != 8 && depth != 16) || (type == 3 && depth != 8)) return null;
                int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : 4;
                int bpp = channels * depth / 8, stride = w * bpp;
                var raw = new MemoryStream();
                idat.Position = 2;
                using (var d = new DeflateStream(idat, CompressionMode.Decompress)) d.CopyTo(raw);
                var src = raw.ToArray();
                var cur = new byte[stride];
                var prev = new byte[stride];
                var px = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    int rowStart = y * (stride + 1);
                    byte filter = src[rowStart];
                    for (int x = 0; x < stride; x++)
                    {
                        int a = x >= bpp ? cur[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
                        int v = src[rowStart + 1 + x];
                        switch (filter)
                        {
                            case 1: v += a; break;
                            case 2: v += b; break;
                            case 3: v += (a + b) >> 1; break;
                            case 4:
                                int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                                v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                                break;
                        }
                        cur[x] = (byte)v;
                    }
                    int row = (h - 1 - y) * w;
                    int step = depth / 8;
                    for (int x = 0; x < w; x++)
                    {
                        int o = x * bpp;
                        byte C(int k) { return cur[o + k * step]; }
                        Color32 col;
                        switch (type)
                        {
                            case 0: col = new Color32(C(0), C(0), C(0), 255); break;
                            case 2: col = new Color32(C(0), C(1), C(2), 255); break;
                            case 3:
                                int idx = cur[o];
                                col = palette != null && idx * 3 + 2 < palette.Length ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], trns != null && idx < trns.Length ? trns[idx] : (byte)255) : new Color32(0, 0, 0, 255);
                                break;
                            case 4: col = new Color32(C(0), C(0), C(0), C(1)); break;
                            default: col = new Color32(C(0), C(1), C(2), C(3)); break;
                        }
                        px[row + x] = col;
                    }
                    var tmp = prev; prev = cur; cur = tmp;
                }
                return px;
            }
            catch (Exception) { return null; }
        }
    }

    // writes RGBA pixels (bottom row first, as the engine keeps them) as a PNG file
    // raw pixel bytes (rows from the bottom, as GetRawTextureData gives them) written as a PNG file
    public static class ImageConversion
    {
        public static byte[] EncodeArrayToPNG(byte[] array, Experimental.Rendering.GraphicsFormat format, uint width, uint height, uint rowBytes = 0)
        {
            int bpp;
            switch (format)
            {
                case Experimental.Rendering.GraphicsFormat.R8_SRGB: case Experimental.Rendering.GraphicsFormat.R8_UNorm: bpp = 1; break;
                case Experimental.Rendering.GraphicsFormat.R8G8_SRGB: bpp = 2; break;
                case Experimental.Rendering.GraphicsFormat.R8G8B8_SRGB: case Experimental.Rendering.GraphicsFormat.R8G8B8_UNorm: bpp = 3; break;
                default: bpp = 4; break;
            }
            bool bgra = format == Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB || format == Experimental.Rendering.GraphicsFormat.B8G8R8A8_UNorm;
            int w = (int)width, h = (int)height;
            int stride = rowBytes != 0 ? (int)rowBytes : w * bpp;
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int o = y * stride + x * bpp;
                    if (o + bpp > array.Length) continue;
                    byte r = array[o], g = bpp > 1 ? array[o + 1] : r, b = bpp > 2 ? array[o + 2] : (bpp > 1 ? (byte)0 : r), a = bpp > 3 ? array[o + 3] : (byte)255;
                    pixels[y * w + x] = bgra ? new Color32(b, g, r, a) : new Color32(r, g, b, a);
                }
            return PngWriter.Write(w, h, pixels);
        }
    }

    internal static class PngWriter
    {
        static uint[] s_crcTable;

        static uint Crc(byte[] buf, int off, int len, uint crc = 0xFFFFFFFF)
        {
            if (s_crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_crcTable = t;
            }
            for (int i = 0; i < len; i++) crc = s_crcTable[(crc ^ buf[off + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            head[0] = (byte)(data.Length >> 24); head[1] = (byte)(data.Length >> 16); head[2] = (byte)(data.Length >> 8); head[3] = (byte)data.Length;
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(data, 0, data.Length, Crc(head, 4, 4)) ^ 0xFFFFFFFF;
            s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }

        internal static byte[] Write(int w, int h, Color32[] pixels)
        {
            var raw = new byte[(w * 4 + 1) * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w, o = y * (w * 4 + 1);
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[row + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            uint adler = (b << 16) | a;
            z.WriteByte((byte)(adler >> 24)); z.WriteByte((byte)(adler >> 16)); z.WriteByte((byte)(adler >> 8)); z.WriteByte((byte)adler);

            var s = new MemoryStream();
            s.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(s, "IHDR", ihdr);
            Chunk(s, "IDAT", z.ToArray());
            Chunk(s, "IEND", new byte[0]);
            return s.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        internal Color32[] m_Pixels;
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// readWrite is dropped, so sRGB stays true. In Unity this argument decides the texture's
        /// color space.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB { get { return true; } }

        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; m_Pixels = null; }
        public bool IsCreated() { return m_Created; }
        public void DiscardContents() { m_Pixels = null; }
        public void MarkRestoreExpected() { }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        /// <summary>
        /// Every call makes a fresh texture, and ReleaseTemporary only releases it. Unity reuses
        /// pooled textures across these calls.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { var r = new RenderTexture(width, height, depthBuffer, format); r.Create(); return r; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return GetTemporary(width, height, depthBuffer, format); }
        /// <summary>
        /// antiAliasing is ignored, so the texture keeps an antiAliasing of 1.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing) { return GetTemporary(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public bool packed { get { return false; } }
        public SpritePackingMode packingMode { get { return SpritePackingMode.Rectangle; } }
        public Bounds bounds { get { return new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }
        public Texture2D associatedAlphaSplitTexture { get { return null; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            if (rect.xMax > texture.width + 0.001f || rect.yMax > texture.height + 0.001f || rect.x < 0 || rect.y < 0)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            // the pivot is given normalized and kept in pixels
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8, B8G8R8A8_SRGB = 56, B8G8R8A8_UNorm = 60 }
}
