// Stand-in for Unity's AudioClip and Microphone: the host sets what the microphone hears; a
// recording takes frequency/60 samples of it each frame (a frame is 1/60 s).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal readonly float[] m_data;

        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
            m_data = new float[samples * channels];
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>Fills data from offsetSamples on, wrapping round to the start of the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_data.Length == 0)
                return false;
            for (int i = 0; i < data.Length; i++)
                data[i] = m_data[(int)(((long)offsetSamples * channels + i) % m_data.Length)];
            return true;
        }
    }

    public static class Microphone
    {
        /// <summary>Host hook: what the microphone hears, one mono sample at the recording's frequency
        /// each, from the start of each recording (read as it goes); silence after its end or when
        /// null.</summary>
        public static float[] heard;

        static readonly Dictionary<string, Recording> s_recordings = new Dictionary<string, Recording>();

        /// <summary>A clip of lengthSec seconds that fills as frames pass; without loop the recording
        /// stops when the clip is full, with loop it goes on from the start of the clip.</summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            End(deviceName);
            var clip = new AudioClip("Microphone", lengthSec * frequency, 1, frequency);
            s_recordings[deviceName ?? ""] = new Recording(clip, loop);
            return clip;
        }

        public static void End(string deviceName)
        {
            Recording r;
            if (s_recordings.TryGetValue(deviceName ?? "", out r))
            {
                r.Stop();
                s_recordings.Remove(deviceName ?? "");
            }
        }

        internal static void ResetHost()
        {
            heard = null;
            s_recordings.Clear();
        }

        /// <summary>Ticked by the engine each frame, as every AsyncOperation is, until stopped.</summary>
        sealed class Recording : AsyncOperation
        {
            readonly AudioClip m_clip;
            readonly bool m_loop;
            int m_frames;
            long m_taken;

            internal Recording(AudioClip clip, bool loop)
            {
                m_clip = clip;
                m_loop = loop;
            }

            internal void Stop()
            {
                m_isDone = true;
            }

            internal override void Tick()
            {
                m_frames++;
                long due = (long)m_frames * m_clip.frequency / 60;
                float[] data = m_clip.m_data;
                for (; m_taken < due && !m_isDone; m_taken++)
                {
                    if (data.Length == 0 || (!m_loop && m_taken >= data.Length))
                    {
                        m_isDone = true;
                        break;
                    }
                    float[] h = heard;
                    data[m_taken % data.Length] = h != null && m_taken < h.Length ? h[m_taken] : 0f;
                }
            }
        }
    }
}
