// Stand-in for Unity's Texture and Texture2D: images held as pixels (rows bottom-up, as in Unity),
// encoded to PNG, JPG and TGA through StbImageWriteSharp and to EXR as a minimal OpenEXR file.
using System;
using System.IO;
using System.Text;
using StbImageWriteSharp;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D keeps two pixel arrays: the one that SetPixels, SetPixels32 and ReadPixels write,
    /// and an applied copy that GpuPixels hands to Graphics.Blit. The applied copy is refreshed
    /// only at construction and by Apply. Reads and encoders work on a fresh copy in which an RGB24
    /// texture's alpha is forced to 255. PNG, JPG, TGA and EXR output flips the bottom-up rows to
    /// top-down.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }

        /// <summary>What the GPU holds (what Graphics.Blit reads): width * height pixels, bottom-up.</summary>
        internal virtual Color32[] GpuPixels()
        {
            return new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        readonly bool m_alpha;
        Color32[] m_pixels;
        Color32[] m_applied;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored, so the stub keeps a single level, whereas Unity
        /// allocates a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            m_alpha = textureFormat != TextureFormat.RGB24;
            m_pixels = new Color32[width * height];
            m_applied = Read();
        }

        internal override Color32[] GpuPixels()
        {
            return m_applied;
        }

        /// <summary>A copy of the pixels, opaque when the format has no alpha.</summary>
        Color32[] Read()
        {
            Color32[] copy = (Color32[])m_pixels.Clone();
            if (!m_alpha)
                for (int i = 0; i < copy.Length; i++)
                    copy[i].a = 255;
            return copy;
        }

        public Color32[] GetPixels32()
        {
            return Read();
        }

        public Color[] GetPixels()
        {
            return Array.ConvertAll(Read(), c => (Color)c);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_width || y + blockHeight > m_height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least blockWidth*blockHeight");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_pixels[(y + j) * m_width + x + i] = colors[j * blockWidth + i];
        }

        /// <summary>Sends the pixels to the GPU copy that Graphics.Blit reads.</summary>
        public void Apply()
        {
            m_applied = Read();
        }

        /// <summary>Copies a rectangle of RenderTexture.active (pixel coordinates from the bottom
        /// left) to (destX, destY); what falls outside either image is left out with an error.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
            {
                Debug.LogError("ReadPixels: no active RenderTexture to read (there is no screen)");
                return;
            }
            Color32[] src = rt.GpuPixels();
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            bool outside = false;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int px = sx + i, py = sy + j, dx = destX + i, dy = destY + j;
                    if (px < 0 || py < 0 || px >= rt.m_width || py >= rt.m_height || dx < 0 || dy < 0 || dx >= m_width || dy >= m_height)
                        outside = true;
                    else
                        m_pixels[dy * m_width + dx] = src[py * rt.m_width + px];
                }
            }
            if (outside)
                Debug.LogError("Trying to read pixel out of bounds");
        }

        public byte[] EncodeToPNG()
        {
            return Encode((w, data, cc, s) => w.WritePng(data, m_width, m_height, cc, s));
        }

        public byte[] EncodeToJPG()
        {
            return Encode((w, data, cc, s) => w.WriteJpg(data, m_width, m_height, cc, s, 75));
        }

        public byte[] EncodeToTGA()
        {
            return Encode((w, data, cc, s) => w.WriteTga(data, m_width, m_height, cc, s));
        }

        /// <summary>The writer takes rows top-down: Unity's bottom row is written last.</summary>
        byte[] Encode(Action<ImageWriter, byte[], ColorComponents, Stream> write)
        {
            Color32[] px = Read();
            int comp = m_alpha ? 4 : 3;
            byte[] data = new byte[px.Length * comp];
            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = px[(m_height - 1 - y) * m_width + x];
                    int at = (y * m_width + x) * comp;
                    data[at] = c.r;
                    data[at + 1] = c.g;
                    data[at + 2] = c.b;
                    if (m_alpha)
                        data[at + 3] = c.a;
                }
            }
            var stream = new MemoryStream();
            write(new ImageWriter(), data, m_alpha ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        /// <summary>A single-part scanline OpenEXR file: half-float channels (A)BGR, no compression,
        /// one scanline a chunk, rows top-down.</summary>
        public byte[] EncodeToEXR()
        {
            Color32[] px = Read();
            string channels = m_alpha ? "ABGR" : "BGR";
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(new byte[] { 0x76, 0x2f, 0x31, 0x01, 2, 0, 0, 0 });
            ExrAttribute(w, "channels", "chlist", b =>
            {
                foreach (char c in channels)
                {
                    b.Write((byte)c);
                    b.Write((byte)0);
                    b.Write(1);
                    b.Write(0);
                    b.Write(1);
                    b.Write(1);
                }
                b.Write((byte)0);
            });
            ExrAttribute(w, "compression", "compression", b => b.Write((byte)0));
            ExrAttribute(w, "dataWindow", "box2i", b => ExrBox(b));
            ExrAttribute(w, "displayWindow", "box2i", b => ExrBox(b));
            ExrAttribute(w, "lineOrder", "lineOrder", b => b.Write((byte)0));
            ExrAttribute(w, "pixelAspectRatio", "float", b => b.Write(1f));
            ExrAttribute(w, "screenWindowCenter", "v2f", b => b.Write(0L));
            ExrAttribute(w, "screenWindowWidth", "float", b => b.Write(1f));
            w.Write((byte)0);

            int chunk = 8 + m_width * channels.Length * 2;
            long first = stream.Position + 8L * m_height;
            for (int y = 0; y < m_height; y++)
                w.Write((ulong)(first + (long)y * chunk));
            for (int y = 0; y < m_height; y++)
            {
                w.Write(y);
                w.Write(chunk - 8);
                foreach (char c in channels)
                {
                    for (int x = 0; x < m_width; x++)
                    {
                        Color32 p = px[(m_height - 1 - y) * m_width + x];
                        byte v = c == 'A' ? p.a : c == 'B' ? p.b : c == 'G' ? p.g : p.r;
                        w.Write((Half)(v / 255f));
                    }
                }
            }
            w.Flush();
            return stream.ToArray();
        }

        void ExrBox(BinaryWriter b)
        {
            b.Write(0);
            b.Write(0);
            b.Write(m_width - 1);
            b.Write(m_height - 1);
        }

        static void ExrAttribute(BinaryWriter w, string name, string type, Action<BinaryWriter> value)
        {
            var v = new MemoryStream();
            var b = new BinaryWriter(v);
            value(b);
            b.Flush();
            w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
            w.Write((int)v.Length);
            w.Write(v.ToArray());
        }
    }
}
