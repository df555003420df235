// Stand-in for Unity's VideoPlayer: reads the size (tkhd) and length (mvhd) of the MP4 file at url;
// preparing and starting finish on a later frame, and playback time advances with the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url,
    }

    public enum VideoAspectRatio
    {
        NoScaling,
        FitInside,
        FitOutside,
        Stretch,
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler started;
        public event EventHandler prepareCompleted;

        readonly Dictionary<ushort, float> m_volumes = new Dictionary<ushort, float>();
        string m_url;
        bool m_preparing;
        bool m_starting;
        int m_askedFrame;
        double m_time;

        public VideoSource source { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        /// <summary>
        /// In this stub the texture is only stored and nothing is drawn into it, unlike Unity,
        /// which renders the decoded frames into targetTexture.
        /// </summary>
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }
        public double length { get; private set; }

        /// <summary>Another url stops the player.</summary>
        public string url
        {
            get { return m_url; }
            set
            {
                if (value != m_url)
                    Stop();
                m_url = value;
            }
        }

        public void Prepare()
        {
            if (!isPrepared && !m_preparing)
            {
                m_preparing = true;
                m_askedFrame = Time.frameCount;
            }
        }

        /// <summary>Prepares first when needed; started follows on a later frame.</summary>
        public void Play()
        {
            if (isPlaying)
                return;
            Prepare();
            if (isPrepared && m_time >= length)
                m_time = 0;
            isPlaying = true;
            isPaused = false;
            m_starting = true;
            m_askedFrame = Time.frameCount;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            isPlaying = false;
            isPaused = true;
            m_starting = false;
        }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = m_preparing = m_starting = false;
            m_time = 0;
        }

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            float v;
            return m_volumes.TryGetValue(trackIndex, out v) ? v : 1f;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            m_volumes[trackIndex] = Mathf.Clamp01(volume);
        }

        void Start()
        {
            if (playOnAwake && !string.IsNullOrEmpty(m_url))
                Play();
        }

        void Update()
        {
            if (Time.frameCount <= m_askedFrame)
                return;
            if (m_preparing)
            {
                m_preparing = false;
                // A failed load only goes to Debug.LogError here; Unity also reports it through
                // the VideoPlayer.errorReceived event, which this stub does not have.
                string error = Load();
                if (error != null)
                {
                    Debug.LogError("VideoPlayer cannot play " + m_url + ": " + error);
                    isPlaying = m_starting = false;
                    return;
                }
                isPrepared = true;
                Raise(prepareCompleted);
            }
            if (m_starting)
            {
                m_starting = false;
                if (isPlaying)
                    Raise(started);
            }
            else if (isPlaying)
            {
                // Playback time only counts Time.deltaTime against the length read from the
                // header; this stub decodes no frames and plays no audio, unlike Unity.
                m_time += Time.deltaTime;
                if (m_time >= length && isLooping)
                    m_time = length > 0 ? m_time % length : 0;
                else if (m_time >= length)
                    isPlaying = false;
            }
        }

        void Raise(EventHandler handler)
        {
            try
            {
                if (handler != null)
                    handler(this);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>Reads the MP4 header: null, or what is wrong.</summary>
        string Load()
        {
            // Only url sources can be prepared; a player set to VideoSource.VideoClip always fails
            // here, while Unity plays the assigned clip.
            if (source != VideoSource.Url)
                return "no video clip";
            string path = m_url != null && m_url.StartsWith("file://") ? new Uri(m_url).LocalPath : m_url;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return "file not found";
            try
            {
                byte[] moov = null;
                using (FileStream fs = File.OpenRead(path))
                {
                    while (moov == null && fs.Length - fs.Position >= 8)
                    {
                        byte[] head = ReadBytes(fs, 8);
                        long size = BigEndian(head, 0, 4), skip;
                        if (size == 1)
                            skip = BigEndian(ReadBytes(fs, 8), 0, 8) - 16;
                        else
                            skip = size == 0 ? fs.Length - fs.Position : size - 8;
                        if (skip < 0 || skip > fs.Length - fs.Position)
                            break;
                        if (Encoding.ASCII.GetString(head, 4, 4) == "moov")
                            moov = ReadBytes(fs, (int)skip);
                        else
                            fs.Seek(skip, SeekOrigin.Current);
                    }
                }
                if (moov == null)
                    return "not an MP4 file (no moov box)";
                double len = -1;
                long w = 0, h = 0;
                foreach (var box in Boxes(moov, 0, moov.Length))
                {
                    if (box.Item1 == "mvhd")
                    {
                        int v = moov[box.Item2];
                        int at = box.Item2 + (v == 1 ? 20 : 12);
                        long scale = BigEndian(moov, at, 4);
                        len = scale > 0 ? (double)BigEndian(moov, at + 4, v == 1 ? 8 : 4) / scale : -1;
                    }
                    if (box.Item1 != "trak" || w > 0)
                        continue;
                    foreach (var tkhd in Boxes(moov, box.Item2, box.Item3))
                    {
                        if (tkhd.Item1 != "tkhd")
                            continue;
                        int at = tkhd.Item2 + (moov[tkhd.Item2] == 1 ? 88 : 76);
                        w = BigEndian(moov, at, 4) >> 16;
                        h = BigEndian(moov, at + 4, 4) >> 16;
                    }
                }
                if (len < 0 || w == 0 || h == 0)
                    return "no mvhd or no video track in the MP4 header";
                width = (uint)w;
                height = (uint)h;
                length = len;
                return null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>The boxes within [at, end) of b: type, content start, end.</summary>
        static List<Tuple<string, int, int>> Boxes(byte[] b, int at, int end)
        {
            var list = new List<Tuple<string, int, int>>();
            while (end - at >= 8)
            {
                long size = BigEndian(b, at, 4);
                int head = 8;
                if (size == 1)
                {
                    size = BigEndian(b, at + 8, 8);
                    head = 16;
                }
                else if (size == 0)
                {
                    size = end - at;
                }
                if (size < head || size > end - at)
                    break;
                list.Add(Tuple.Create(Encoding.ASCII.GetString(b, at + 4, 4), at + head, at + (int)size));
                at += (int)size;
            }
            return list;
        }

        static byte[] ReadBytes(Stream s, int count)
        {
            byte[] b = new byte[count];
            s.ReadExactly(b, 0, count);
            return b;
        }

        static long BigEndian(byte[] b, int at, int count)
        {
            long v = 0;
            for (int i = 0; i < count; i++)
                v = (v << 8) | b[at + i];
            return v;
        }
    }
}
