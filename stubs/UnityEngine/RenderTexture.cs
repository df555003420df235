// Stand-in for Unity's RenderTexture and Graphics.Blit: a GPU image held as pixels, which Blit
// fills from another texture.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_free = new List<RenderTexture>();
        readonly int m_depth;
        internal readonly Color32[] m_pixels;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
            m_depth = depth;
            m_pixels = new Color32[width * height];
        }

        internal override Color32[] GpuPixels()
        {
            return m_pixels;
        }

        /// <summary>A released temporary texture of the same size and depth, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            foreach (RenderTexture rt in s_free)
            {
                if (rt && rt.m_width == width && rt.m_height == height && rt.m_depth == depthBuffer)
                {
                    s_free.Remove(rt);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !s_free.Contains(temp))
                s_free.Add(temp);
        }

        internal static void ResetHost()
        {
            s_free.Clear();
            active = null;
        }
    }

    public static class Graphics
    {
        /// <summary>Copies what the source holds on the GPU, sampling the nearest pixel when the sizes
        /// differ. A null destination is the screen, which the stand-in does not have.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null)
                return;
            Color32[] src = source.GpuPixels();
            int sw = source.width, sh = source.height, dw = dest.m_width, dh = dest.m_height;
            if (src.Length < sw * sh || sw * sh == 0)
                return;
            for (int y = 0; y < dh; y++)
                for (int x = 0; x < dw; x++)
                    dest.m_pixels[y * dw + x] = src[(2 * y + 1) * sh / (2 * dh) * sw + (2 * x + 1) * sw / (2 * dw)];
        }

        /// <summary>Clears the media stand-ins' host state, for Engine.Reset.</summary>
        internal static void ResetMedia()
        {
            RenderTexture.ResetHost();
            WebCamTexture.s_devices.Clear();
            Microphone.ResetHost();
        }
    }
}
