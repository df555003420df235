/*
 * Wraps a Unity VideoPlayer that plays from a URL into a RenderTexture sized to fit within
 * maxRenderSize, and exposes playback state, volume and that texture. init attaches or reuses the
 * VideoPlayer once and subscribes to its started and prepareCompleted events; whichever fires
 * while no texture exists creates one, and each then runs the callback passed to Play or Prepare.
 * Changing url before Play or Prepare discards the old texture so the next event makes one at the
 * new video's size.
 */
using UnityEngine;
using UnityEngine.Video;
using SLua;

[CustomLuaClass]
public class VideoPlayerEx : MonoBehaviour
{
    /// <summary>
    /// 设置路径时使用本地路径，形式为：\\apps\\1.mp4
    /// </summary>

    VideoPlayer _vp;
    RenderTexture _rt;
    bool _inited = false;
    System.Action _started;

    public string url { get; set; }
    public Vector2 maxRenderSize = new Vector2(256, 256);
    Vector2 _playSize = Vector2.zero;

    public double length
    {
        get { return _vp == null ? 0 : _vp.length; }
    }
    
    public Vector2 size
    {
        get { return _playSize; }
    }

    public VideoAspectRatio scaleMode {get;set;}
    public bool loop { get; set; }

    public float volume
    {
        get { return _vp == null ? 0 : _vp.GetDirectAudioVolume(0); }
        set { if(_vp != null) _vp.SetDirectAudioVolume(0, value); }
    }

    public bool isPlaying
    {
        get { return _vp == null ? false : _vp.isPlaying; }
    }

    public bool isPaused
    {
        get { return _vp == null ? false : _vp.isPaused; }
    }

    public bool isPrepared
    {
        get { return _vp == null ? false : _vp.isPrepared; }
    }

    public Texture texture
    {
        get
        {
            if (_vp == null) return null;

            // Hands out the texture only while the player is playing, paused or prepared;
            // otherwise null, even when a texture exists.
            if (_vp.isPlaying || _vp.isPaused || _vp.isPrepared)
                return _rt;
            else
                return null;
        }
    }

    // 是否正在播放某段视频
    public bool IsPlaying(string url)
    {
        if (_vp == null) return false;

        if (!_vp.isPlaying)
            return false;
        else
        {
            return _vp.url == url;
        }
    }

    public void Play(System.Action started)
    {
        init();

        // 需要换个视频播放时对象不能重用
        if(_vp.url != url && _rt != null)
        {
            Destroy(_rt);
            _rt = null;
        }

        _started = started;
        _vp.isLooping = loop;
        _vp.url = url;
        _vp.Play();
    }

    public void Pause()
    {
        if (_vp != null)
        {
             _vp.Pause();
        }
    }

    public void Stop()
    {
        if(_vp != null)
        {
            _vp.Stop();
        }
    }

    System.Action _prepared;

    public void Prepare(System.Action prepared)
    {
        init();

        // 需要换个视频播放时对象不能重用
        if (_vp.url != url && _rt != null)
        {
            Destroy(_rt);
            _rt = null;
        }

        _vp.url = url;
        _prepared = prepared;
        _vp.Prepare();
    }

    void init()
    {
        // Runs its body once per component, whether reached from Awake, Play or Prepare, so the
        // event handlers are subscribed only once.
        if (_inited) return;
        _inited = true;

        _vp = gameObject.GetComponent<VideoPlayer>();
        if(_vp == null)
            _vp = gameObject.AddComponent<VideoPlayer>();
        _vp.source = VideoSource.Url;
        _vp.playOnAwake = false;
        _vp.started += (vp) => 
        {
            _playSize = getClampSize();

            if (_rt == null)
            {
                // Made at the clamped size with a 32-bit depth buffer and bound as the player's
                // target; while _rt remains, later events keep it at its old size.
                _rt = new RenderTexture((int)_playSize.x, (int)_playSize.y, 32);
                _vp.targetTexture = _rt;
            }
            if (_started != null)
                _started();
        };
        _vp.prepareCompleted += (vp) => 
        {
            _playSize = getClampSize();

            if (_rt == null)
            {
                _rt = new RenderTexture((int)_playSize.x, (int)_playSize.y, 32);
                _vp.targetTexture = _rt;
            }
            if (_prepared != null)
                _prepared();
        };
    }

    void Awake()
    {
        init();
    }

    private void OnDestroy()
    {
        if(_rt != null)
        {
            Destroy(_rt);
            _rt = null;
        }
    }

    Vector2 getClampSize()
    {
        Vector2 size = maxRenderSize;
        // Divides by the larger ratio so the video fits inside maxRenderSize with its aspect kept:
        // 1920x1080 into 256x256 gives ratios 7.5 and 4.21875, so height becomes 1080 / 7.5 = 144
        // and the size is 256x144.
        float u = _vp.width / maxRenderSize.x;
        float v = _vp.height / maxRenderSize.y;
        if(u > v)
        {
            size.y = (int)(_vp.height / u);
        }else
        {
            size.x = (int)(_vp.width / v);
        }
        return size;
    }
}
