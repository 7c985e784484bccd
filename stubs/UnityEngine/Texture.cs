// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture), Sprite, Graphics and ScreenCapture: sizes and pixels are kept, nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public abstract class Texture : Object
    {
        protected int m_width;
        protected int m_height;

        protected Texture()
        {
        }

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        // Pixels bottom row first, as the engine orders them; made on first use, blank until set.
        private Color[] m_pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored, and pixels are always kept as Color
        /// values. In Unity the format sets how the texture is stored and whether it has mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            filterMode = FilterMode.Bilinear;
        }

        private Color[] Pixels
        {
            get
            {
                if (m_pixels == null)
                {
                    m_pixels = new Color[m_width * m_height];
                }
                return m_pixels;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, Pixels, colors.Length);
        }

        public bool Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_pixels = null;
            return true;
        }

        public void Apply()
        {
            Apply(true, false);
        }

        /// <summary>
        /// Nothing is uploaded here, whereas Unity's Apply sends the pixels to the GPU. Asking for
        /// the texture to stop being readable only drops the pixels, so later reads give a blank
        /// texture. Unity would refuse such reads with an error.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                m_pixels = null;
            }
        }

        /// <summary>
        /// This does nothing, whereas Unity compresses the texture's pixel data.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        // Copies from RenderTexture.active; nothing is rendered, so the copied area is blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color[] pixels = Pixels;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                int ty = destY + y;
                if (ty < 0 || ty >= m_height)
                {
                    continue;
                }
                for (int x = 0; x < w; x++)
                {
                    int tx = destX + x;
                    if (tx >= 0 && tx < m_width)
                    {
                        pixels[ty * m_width + tx] = new Color(0f, 0f, 0f, 0f);
                    }
                }
            }
        }

        // An RGBA, 8-bit PNG of the pixels (top row first, as PNG stores them).
        public byte[] EncodeToPNG()
        {
            Color[] pixels = Pixels;
            byte[] raw = new byte[(m_width * 4 + 1) * m_height];
            int o = 0;
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < m_width; x++)
                {
                    Color c = pixels[y * m_width + x];
                    raw[o++] = ToByte(c.r);
                    raw[o++] = ToByte(c.g);
                    raw[o++] = ToByte(c.b);
                    raw[o++] = ToByte(c.a);
                }
            }

            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

                byte[] ihdr = new byte[13];
                WriteBigEndian(ihdr, 0, (uint)m_width);
                WriteBigEndian(ihdr, 4, (uint)m_height);
                ihdr[8] = 8;
                ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);

                using (MemoryStream zlib = new MemoryStream())
                {
                    zlib.WriteByte(0x78);
                    zlib.WriteByte(0x9C);
                    using (DeflateStream deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
                    {
                        deflate.Write(raw, 0, raw.Length);
                    }
                    byte[] adler = new byte[4];
                    WriteBigEndian(adler, 0, Adler32(raw));
                    zlib.Write(adler, 0, 4);
                    WriteChunk(png, "IDAT", zlib.ToArray());
                }

                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Mathf.Clamp(f, 0f, 1f) * 255f);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] header = new byte[8];
            WriteBigEndian(header, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                header[4 + i] = (byte)type[i];
            }
            stream.Write(header, 0, 8);
            stream.Write(data, 0, data.Length);

            uint crc = 0xFFFFFFFFu;
            crc = Crc32(crc, header, 4, 4);
            crc = Crc32(crc, data, 0, data.Length);
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            stream.Write(crcBytes, 0, 4);
        }

        private static uint[] sm_crcTable;

        private static uint Crc32(uint crc, byte[] data, int offset, int count)
        {
            if (sm_crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                sm_crcTable = table;
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = sm_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            for (int i = 0; i < data.Length; i++)
            {
                a = (a + data[i]) % 65521u;
                b = (b + a) % 65521u;
            }
            return (b << 16) | a;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are ignored and only the size is kept. In Unity they set the render
        /// target's buffers.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit are not stored, whereas Unity's Sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }
            Sprite sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            return sprite;
        }
    }

    /// <summary>
    /// Both Blit overloads do nothing, so dest keeps its old contents. Unity draws source into
    /// dest, through the material when one is given.
    /// </summary>
    public class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn: a blank texture of the screen's size.
        public static Texture2D CaptureScreenshotAsTexture()
        {
            return new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        }
    }
}
