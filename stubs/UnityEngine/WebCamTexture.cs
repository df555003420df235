// Stand-in for Unity's WebCamTexture and WebCamDevice: the host sets the cameras and their frames;
// a playing texture shows its camera's current frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal int m_width;
        internal int m_height;
        internal Color32[] m_frame;

        public string name { get; internal set; }
    }

    public class WebCamTexture : Texture
    {
        internal static readonly List<WebCamDevice> s_devices = new List<WebCamDevice>();
        readonly string m_deviceName;
        Color32[] m_last;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            m_deviceName = deviceName;
        }

        /// <summary>Host hook: adds the camera named, or replaces its frame. The frame has width *
        /// height pixels, rows bottom-up; null is a blank frame.</summary>
        public static void SetDevice(string name, int width, int height, Color32[] frame)
        {
            if (frame != null && frame.Length < width * height)
                throw new ArgumentException("frame must hold width*height pixels");
            var device = new WebCamDevice { name = name, m_width = width, m_height = height, m_frame = frame };
            int i = s_devices.FindIndex(d => d.name == name);
            if (i < 0)
                s_devices.Add(device);
            else
                s_devices[i] = device;
        }

        public static WebCamDevice[] devices { get { return s_devices.ToArray(); } }

        public bool isPlaying { get; private set; }

        /// <summary>The camera named, or the first one for an empty name.</summary>
        WebCamDevice? Device()
        {
            foreach (WebCamDevice d in s_devices)
                if (d.name == m_deviceName || string.IsNullOrEmpty(m_deviceName))
                    return d;
            return null;
        }

        public override int width { get { WebCamDevice? d = Device(); return d.HasValue ? d.Value.m_width : 0; } }
        public override int height { get { WebCamDevice? d = Device(); return d.HasValue ? d.Value.m_height : 0; } }

        public void Play()
        {
            if (!Device().HasValue)
            {
                Debug.LogError("Cannot find webcam device " + m_deviceName);
                return;
            }
            isPlaying = true;
        }

        /// <summary>The texture keeps the last frame it showed.</summary>
        public void Stop()
        {
            if (isPlaying)
                m_last = GpuPixels();
            isPlaying = false;
        }

        internal override Color32[] GpuPixels()
        {
            WebCamDevice? d = Device();
            if (isPlaying && d.HasValue)
                return d.Value.m_frame ?? new Color32[d.Value.m_width * d.Value.m_height];
            return m_last ?? new Color32[width * height];
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])GpuPixels().Clone();
        }
    }
}
