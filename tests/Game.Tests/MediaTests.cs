/*
 * Tests the media helpers against the test world's microphone, camera, video and network layers.
 * The areas covered are recording saved as WAV, DeviceCamera over WebCamTexture, VideoPlayerEx
 * sizing and playback of MP4 headers written here, Speech token and recognition requests, and
 * texture encoding and merging in UnityUtil. Make builds components with fields set before they
 * wake. Box and Mp4 write just the MP4 boxes the player reads. SpeechServer with MapSpeechHosts
 * sends the speech service's hosts to a local server.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Servers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static System.Buffers.Binary.BinaryPrimitives;

public class MediaTests : WorldTest
{
    /// <summary>A component set up before its Awake and OnEnable, as the inspector would.</summary>
    static T Make<T>(Action<T> set) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        // The object is inactive while the component is added, so Awake and OnEnable wait until
        // set has filled the fields and the object is activated again.
        go.SetActive(false);
        T c = go.AddComponent<T>();
        set(c);
        go.SetActive(true);
        return c;
    }

    static Color32[] Pixels(int count, int seed)
    {
        // Red counts up from seed and wraps past 255, so different seeds give distinguishable
        // frames, e.g. seed 50 gives red 50 to 55 for six pixels.
        return Enumerable.Range(seed, count).Select(i => new Color32((byte)i, 10, 20, 255)).ToArray();
    }

    static Texture2D Tex(int w, int h, int seed)
    {
        var t = new Texture2D(w, h);
        t.SetPixels32(Pixels(w * h, seed));
        t.Apply();
        return t;
    }

    [Fact]
    public void RecordsAToneAndSavesItTrimmedAsWav()
    {
        // 4800 samples: 1600 silent, then a square wave flipping sign every 20 samples. Sample
        // 1600 is +0.5 since 1600 / 20 = 80 is even, and sample 4799 is -0.5 since 239 is odd.
        Microphone.heard = new float[4800];
        for (int i = 1600; i < 4800; i++)
            Microphone.heard[i] = i / 20 % 2 == 0 ? 0.5f : -0.5f;
        AudioClip clip = AudioUtils.BeginRecord();
        Frames(30);
        AudioUtils.EndRecord();
        string path = Path.Combine(Application.persistentDataPath, "voice.wav");
        AudioUtils.SaveWavFile(clip, path);

        byte[] wav = File.ReadAllBytes(path);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        // The RIFF size excludes its own 8-byte tag and length field.
        Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
        // Format 1 is PCM, with one channel of 16-bit samples, read at offsets 20, 22 and 34.
        Assert.Equal(new[] { 1, 1, 16 }, new int[] { BitConverter.ToInt16(wav, 20), BitConverter.ToInt16(wav, 22), BitConverter.ToInt16(wav, 34) });
        Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
        Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
        // Only the 3200 non-silent samples are kept, two bytes each, so the leading silence has
        // been trimmed.
        Assert.Equal(3200 * 2, BitConverter.ToInt32(wav, 40));
        Assert.Equal(3200 * 2, wav.Length - 44);
        // The first and last samples are plus and minus 0.5 scaled to 16383.
        Assert.Equal(new[] { 16383, -16383 }, new int[] { BitConverter.ToInt16(wav, 44), BitConverter.ToInt16(wav, wav.Length - 2) });
        // The PCM conversion trims the same way and matches the WAV body byte for byte.
        Assert.Equal(wav.Skip(44), AudioUtils.ConvertAudioClipToPCM16(clip));
    }

    [Fact]
    public void NullClipWritesNoWavAndNoPcm()
    {
        string path = Path.Combine(Application.persistentDataPath, "none.wav");
        AudioUtils.SaveWavFile(null, path);
        Assert.False(File.Exists(path));
        Assert.Null(AudioUtils.ConvertAudioClipToPCM16(null));
    }

    [Fact]
    public void DeviceCameraShowsTheDeviceFrameAndStopsWhileDisabled()
    {
        Application.userAuthorization = UserAuthorization.WebCam;
        // Index 0 is a back device with no frame; index 1 is the 3 by 2 front device the component
        // asks for.
        WebCamTexture.SetDevice("back", 2, 2, null);
        WebCamTexture.SetDevice("front", 3, 2, Pixels(6, 0));
        RawImage img = new GameObject("img").AddComponent<RawImage>();
        DeviceCamera cam = Make<DeviceCamera>(c => { c.cameraIndex = 1; c.img = img; });
        Frames(2);
        var tex = (WebCamTexture)img.texture;
        Assert.True(tex.isPlaying);
        Assert.Equal(new[] { 3, 2 }, new[] { cam.width, cam.height });
        Assert.Equal(Pixels(6, 0), cam.GetColor());

        // Disabling stops the texture, and GetColor keeps the last frame even though the device
        // now shows new pixels; re-enabling restarts it and the new frame appears.
        cam.enabled = false;
        WebCamTexture.SetDevice("front", 3, 2, Pixels(6, 50));
        Assert.False(tex.isPlaying);
        Assert.Equal(Pixels(6, 0), cam.GetColor());
        cam.enabled = true;
        Assert.True(tex.isPlaying);
        Assert.Equal(Pixels(6, 50), cam.GetColor());
    }

    [Fact]
    public void DeviceCameraRefusedOrWithoutDeviceHasNoImage()
    {
        WebCamTexture.SetDevice("front", 3, 2, null);
        // No WebCam authorization has been granted when this camera wakes.
        DeviceCamera refused = Make<DeviceCamera>(c => { });
        Frames(2);
        Application.userAuthorization = UserAuthorization.WebCam;
        // Authorized, but index 1 asks for a second device while only one is registered in this
        // test.
        DeviceCamera missing = Make<DeviceCamera>(c => c.cameraIndex = 1);
        Frames(2);
        foreach (DeviceCamera cam in new[] { refused, missing })
        {
            Assert.Null(cam.GetColor());
            Assert.Equal(new[] { 0, 0 }, new[] { cam.width, cam.height });
        }
    }

    static byte[] Box(string type, params byte[][] content)
    {
        // An MP4 box is a 4-byte big-endian size that counts the 8-byte header, then the
        // 4-character type, then the body.
        byte[] body = content.SelectMany(b => b).ToArray(), box = new byte[8 + body.Length];
        WriteInt32BigEndian(box, box.Length);
        Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
        body.CopyTo(box, 8);
        return box;
    }

    /// <summary>The header boxes of an MP4 file: ftyp, and moov with mvhd and a track's tkhd.</summary>
    static string Mp4(string name, int width, int height, int timescale, int duration)
    {
        byte[] mvhd = new byte[100], tkhd = new byte[84];
        // In a version-0 mvhd the timescale sits at offset 12 and the duration at 16; a.mp4's 2500
        // units at 1000 per second make 2.5 s.
        WriteInt32BigEndian(mvhd.AsSpan(12), timescale);
        WriteInt32BigEndian(mvhd.AsSpan(16), duration);
        // tkhd stores width and height as 16.16 fixed point at offsets 76 and 80, hence the shift.
        WriteInt32BigEndian(tkhd.AsSpan(76), width << 16);
        WriteInt32BigEndian(tkhd.AsSpan(80), height << 16);
        string path = Path.Combine(Application.persistentDataPath, name);
        File.WriteAllBytes(path, Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\0\0isom")).Concat(Box("moov", Box("mvhd", mvhd), Box("trak", Box("tkhd", tkhd)))).ToArray());
        return path;
    }

    [Fact]
    public void VideoPlayerExPreparesPlaysAndClampsTheVideo()
    {
        string a = Mp4("a.mp4", 1920, 1080, 1000, 2500), b = Mp4("b.mp4", 480, 640, 600, 600);
        var video = new GameObject("video").AddComponent<VideoPlayerEx>();
        int prepared = 0, started = 0;
        video.url = a;
        video.Prepare(() => prepared++);
        Assert.Null(video.texture);
        Frames(3);
        Assert.Equal(1, prepared);
        // The size is scaled so the long side is 256: 1920 by 1080 becomes 256 by 144, and later
        // 480 by 640 becomes 192 by 256.
        Assert.Equal(new Vector2(256, 144), video.size);
        Texture first = video.texture;
        Assert.Equal(new[] { 256, 144 }, new[] { first.width, first.height });
        Assert.Equal(2.5, video.length);
        video.volume = 0.5f;
        Assert.Equal(0.5f, video.volume);

        video.loop = true;
        video.Play(() => started++);
        // With loop on, the 2.5 s video is still playing after 200 frames, and each callback has
        // fired once.
        Frames(200);
        Assert.Equal(new[] { 1, 1 }, new[] { prepared, started });
        Assert.True(video.IsPlaying(a));
        Assert.False(video.IsPlaying(b));
        video.Pause();
        Assert.False(video.IsPlaying(a));
        // Pause keeps the current texture; Stop releases it.
        Assert.Same(first, video.texture);
        video.Stop();
        Assert.Null(video.texture);

        video.url = b;
        video.loop = false;
        video.Play(() => started++);
        Frames(3);
        // Unity's == reports the first texture as destroyed once another url has started playing.
        Assert.True(first == null);
        Assert.Equal(2, started);
        Assert.Equal(new Vector2(192, 256), video.size);
        Assert.Equal(new[] { 192, 256 }, new[] { video.texture.width, video.texture.height });
        // b lasts one second (600 units at timescale 600) and does not loop, so it has stopped
        // after 60 more frames.
        Frames(60);
        Assert.False(video.IsPlaying(b));
    }

    static HttpServer SpeechServer()
    {
        // The key and secret given here match the ones MakeSpeech sets.
        var server = new HttpServer(null, "key", "secret");
        server.Start();
        return server;
    }

    static void MapSpeechHosts(HttpServer server)
    {
        // Requests to the speech service's host names go to the local server instead.
        UnityWebRequest.MapHost("openapi.baidu.com", server.baseUrl);
        UnityWebRequest.MapHost("vop.baidu.com", server.baseUrl);
    }

    static Speech MakeSpeech()
    {
        return Make<Speech>(s => { s.APIKey = "key"; s.SecretKey = "secret"; });
    }

    [Fact]
    public void SpeechGetsATokenAndRecognisesAudio()
    {
        using (HttpServer server = SpeechServer())
        {
            MapSpeechHosts(server);
            Speech speech = MakeSpeech();
            byte[] pcm = new byte[16000];
            // 16000 bytes are 8000 16-bit samples, 0.5 s at 16 kHz, with a single peak of 1000 in
            // the first sample; the server's answer reports both.
            WriteInt16LittleEndian(pcm, 1000);
            string text = null;
            speech.StartASR(pcm, t => text = t);
            Until(() => speech.IsRecoging());
            Until(() => text != null);
            Assert.Equal("0.50 s peak 1000", text);
            Assert.False(speech.IsRecoging());
            Assert.Empty(Debug.errors);

            // With the server gone the request fails: the callback gets null and the connection
            // error is the only log entry.
            server.Stop();
            text = "unset";
            speech.StartASR(pcm, t => text = t);
            Until(() => text != "unset");
            Assert.Null(text);
            Assert.Equal(new[] { "Cannot connect to destination host" }, Debug.errors);
        }
    }

    [Fact]
    public void SpeechAsksAgainAfterAFailedTokenAndHandlesNoAudioEmptyResultAndStop()
    {
        using (HttpServer server = SpeechServer())
        {
            Speech speech = MakeSpeech();
            // Before the hosts are mapped, the token request made when the component starts fails
            // and logs once.
            Until(() => Debug.errors.Contains("BaiduSpeechRecog : get token failed !!!"));
            MapSpeechHosts(server);
            // A wrong secret makes the renewed token request fail, so recognition answers null.
            speech.SecretKey = "wrong";
            string none = "unset";
            speech.StartASR(new byte[2], t => none = t);
            Until(() => none != "unset");
            Assert.Null(none);
            Assert.False(speech.IsRecoging());
            speech.SecretKey = "secret";

            none = "unset";
            // Null audio answers an empty string at once, before this call returns.
            speech.StartASR(null, t => none = t);
            Assert.Equal("", none);

            bool stopped = false;
            speech.StartASR(new byte[2], t => stopped = true);
            Until(() => speech.IsRecoging());
            // StopASR ends recognition, and its callback must not run later, which the check after
            // the frames below confirms.
            speech.StopASR();
            Assert.False(speech.IsRecoging());

            none = "unset";
            // An empty byte array answers null rather than an empty string.
            speech.StartASR(new byte[0], t => none = t);
            Until(() => none != "unset");
            Assert.Null(none);
            Frames(5);
            Assert.False(stopped);
            // The log ends with exactly two token failures, so none of the later calls logged
            // anything.
            Assert.Equal(new[] { "BaiduSpeechRecog : get token failed !!!", "BaiduSpeechRecog : get token failed !!!" }, Debug.errors);
        }
    }

    [Fact]
    public void ReadTextureBytesEncodesEachFormatAtTheTextureSize()
    {
        Texture2D tex = Tex(5, 3, 0);
        byte[] png = UnityUtil.ReadTextureBytes(tex, null);
        // A null extension encodes as PNG.
        Assert.Equal(png, UnityUtil.ReadTextureBytes(tex, ".png"));
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
        // After the 8-byte signature comes IHDR, whose big-endian width and height sit at offsets
        // 16 and 20.
        Assert.Equal(new[] { 5, 3 }, new[] { ReadInt32BigEndian(png.AsSpan(16)), ReadInt32BigEndian(png.AsSpan(20)) });

        byte[] jpg = UnityUtil.ReadTextureBytes(tex, ".jpg");
        int sof = jpg.AsSpan().IndexOf(new byte[] { 0xFF, 0xC0 });
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpg.Take(2));
        // In the baseline start-of-frame segment, height comes before width: 3, then 5.
        Assert.Equal(new[] { 3, 5 }, new int[] { ReadInt16BigEndian(jpg.AsSpan(sof + 5)), ReadInt16BigEndian(jpg.AsSpan(sof + 7)) });

        byte[] tga = UnityUtil.ReadTextureBytes(tex, ".tga");
        // TGA image type 10 is run-length-encoded true colour, with little-endian width and height
        // at offsets 12 and 14.
        Assert.Equal(10, tga[2]);
        Assert.Equal(new[] { 5, 3 }, new int[] { BitConverter.ToInt16(tga, 12), BitConverter.ToInt16(tga, 14) });

        byte[] exr = UnityUtil.ReadTextureBytes(tex, ".exr");
        // The attribute value starts 21 bytes after the name: 17 bytes of name and type strings
        // plus a 4-byte size. It holds xMin, yMin, xMax and yMax, so the inclusive maximums are 4
        // and 2 for a 5 by 3 image.
        int window = exr.AsSpan().IndexOf(Encoding.ASCII.GetBytes("dataWindow\0box2i\0")) + 21;
        Assert.Equal(new byte[] { 0x76, 0x2f, 0x31, 0x01 }, exr.Take(4));
        Assert.Equal(new[] { 4, 2 }, new[] { BitConverter.ToInt32(exr, window + 8), BitConverter.ToInt32(exr, window + 12) });

        // Unknown extensions and sources that are not Texture2D give null.
        Assert.Null(UnityUtil.ReadTextureBytes(tex, ".bmp"));
        Assert.Null(UnityUtil.ReadTextureBytes(new RenderTexture(5, 3, 0), ".png"));
    }

    [Fact]
    public void MergesTexturesAndReadsThemBackAsTexture2D()
    {
        Texture2D src = Tex(2, 2, 100), to = Tex(4, 3, 0);
        Color32[] before = to.GetPixels32(), merged = to.GetPixels32();
        for (int i = 0; i < 4; i++)
            merged[(1 + i / 2) * 4 + 2 + i % 2] = src.GetPixels32()[i];
        // With copy true a new texture is returned and to is left as it was.
        Texture2D copy = UnityUtil.MergeTexture(src, to, 2, 1, true);
        Assert.Equal(merged, copy.GetPixels32());
        Assert.Equal(before, to.GetPixels32());

        Assert.Same(to, UnityUtil.MergeTexture(src, to, 2, 1, false));
        Assert.Equal(merged, to.GetPixels32());
        // At x 3 the 2-wide source would run past the last column, so nothing is drawn, to comes
        // back unchanged and an error is logged.
        Assert.Same(to, UnityUtil.MergeTexture(src, to, 3, 0, false));
        Assert.Equal(merged, to.GetPixels32());
        Assert.Contains("merge texture failed, args out of range", Debug.errors);

        Assert.Equal(merged, UnityUtil.TextureToTexture2D(to).GetPixels32());
        // The read-back must leave no RenderTexture active behind it.
        Assert.Null(RenderTexture.active);
    }
}
