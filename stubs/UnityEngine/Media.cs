/*
 * Stand-in for Unity's pictures and sound: Texture2D decoding real images (StbImageSharp) and
 * encoding JPG/PNG, RenderTexture, WebCamTexture whose frames are the picture that the player's
 * camera command holds up, AudioClip with an MP3's real length (NLayer), AudioSource that advances
 * its time while it plays and ends after its clip, Camera, Canvas, and the VideoPlayer that plays a
 * clip for its length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        /// <summary>RGBA pixels, bottom row first as in Unity.</summary>
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new Color32[width * height];
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                ImageResult img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                SetFromTopDown(img.Width, img.Height, img.Data);
                return true;
            }
            catch (Exception)
            {
                // A failed decode leaves a plain 8x8 magenta image in this stub. Unity leaves its
                // 8x8 question-mark picture instead; both return false.
                SetFromTopDown(8, 8, Enumerable.Repeat(new byte[] { 255, 0, 255, 255 }, 64).SelectMany(b => b).ToArray());
                return false;
            }
        }
        internal void SetFromTopDown(int w, int h, byte[] rgba)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = ((h - 1 - y) * w + x) * 4;
                    pixels[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
                }
        }
        byte[] TopDown(int components)
        {
            var data = new byte[width * height * components];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * components;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b;
                    if (components == 4) data[i + 3] = c.a;
                }
            return data;
        }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDown(3), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToPNG()
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDown(4), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
        public Color[] GetPixels() { return pixels.Select(p => (Color)p).ToArray(); }
        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, ignoring wrapMode, so
        /// GetPixelBilinear clamps too. Unity repeats the coordinates when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }
        /// <summary>
        /// Apply does nothing here because the pixels array is the only copy. In Unity, Apply
        /// uploads CPU-side pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        /// <summary>
        /// ReleaseTemporary and Release do nothing, and GetTemporary makes a new texture on every
        /// call. Unity pools temporary render textures and frees their GPU memory on release.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
        public void Release() { }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>The webcam: its frames are the picture last held up with the player's camera command.</summary>
    public class WebCamTexture : Texture
    {
        static Texture2D _picture;
        static int _pictureVersion;
        int _seenVersion = -1;
        /// <summary>
        /// The device list always holds one device named Camera that is not front-facing. Unity
        /// lists the machine's real cameras, which may be none.
        /// </summary>
        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Camera" } }; } }

        /// <summary>Holds a picture (an image file) in front of the camera; null takes it away.</summary>
        public static void HoldUp(string file)
        {
            if (file == null) { _picture = null; _pictureVersion++; return; }
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(File.ReadAllBytes(file))) throw new IOException("not a picture: " + file);
            _picture = t;
            _pictureVersion++;
        }

        public string deviceName;
        public int requestedWidth, requestedHeight, requestedFPS;
        public bool isPlaying { get; private set; }
        public WebCamTexture() { }
        /// <summary>
        /// requestedFPS is not stored, so that field keeps 0 here. Unity keeps the requested frame
        /// rate.
        /// </summary>
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS = 30)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this(null, requestedWidth, requestedHeight) { }
        public void Play() { isPlaying = true; Player.Host("webcam on"); }
        public void Pause() { isPlaying = false; }
        public void Stop() { if (isPlaying) Player.Host("webcam off"); isPlaying = false; }
        public override int width { get { return isPlaying ? (_picture != null ? _picture.width : requestedWidth > 0 ? requestedWidth : 640) : 16; } }
        public override int height { get { return isPlaying ? (_picture != null ? _picture.height : requestedHeight > 0 ? requestedHeight : 480) : 16; } }
        /// <summary>
        /// Rotation is always 0 and mirroring always false here. Unity reports the device camera's
        /// real orientation.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        /// <summary>
        /// Reading this marks the current picture as seen, so it is true only on the first read
        /// after a new picture is held up. A second read in the same frame gives false. In Unity
        /// the flag holds its value for the whole frame and is true on each frame the camera
        /// delivers.
        /// </summary>
        public bool didUpdateThisFrame
        {
            get
            {
                bool changed = isPlaying && _seenVersion != _pictureVersion;
                _seenVersion = _pictureVersion;
                return changed;
            }
        }
        /// <summary>The frame: the held-up picture, or a blank grey one when nothing is held up.</summary>
        public Color32[] GetPixels32()
        {
            if (!isPlaying) return new Color32[0];
            if (_picture != null) return _picture.GetPixels32();
            return Enumerable.Repeat(new Color32(128, 128, 128, 255), width * height).ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int frequency { get; private set; }
        public int samples { get { return (int)(length * frequency); } }
        public int channels { get; private set; } = 1;
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

        /// <summary>A clip from an MP3's bytes: its length is the decoded stream's.</summary>
        public static AudioClip FromBytes(string name, byte[] data)
        {
            var clip = new AudioClip { name = name, frequency = 44100 };
            try
            {
                using (var mp3 = new NLayer.MpegFile(new MemoryStream(data)))
                {
                    clip.frequency = mp3.SampleRate;
                    clip.channels = mp3.Channels;
                    clip.length = (float)mp3.Duration.TotalSeconds;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("AudioClip " + name + " can't be read: " + e.Message);
            }
            return clip;
        }
        public static AudioClip FromFile(string file) { return FromBytes(Path.GetFileName(file), File.ReadAllBytes(file)); }
    }
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    /// <summary>Plays its clip in real time: time advances while it plays, and it stops at the clip's end.</summary>
    public class AudioSource : Behaviour
    {
        AudioClip _clip;
        bool _playing, _paused;
        double _startedAt;
        float _startTime;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public float minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public float spatialBlend;

        public AudioClip clip
        {
            get { return _clip; }
            set { Stop(); _clip = value; _startTime = 0; }
        }
        float Length { get { return _clip == null ? 0 : _clip.length; } }
        float Elapsed { get { return _startTime + (float)(Player.Now - _startedAt) * pitch; } }
        void Settle()
        {
            if (!_playing || _paused) return;
            if (Elapsed < Length) return;
            if (loop && Length > 0) { _startTime = Elapsed % Length; _startedAt = Player.Now; return; }
            _playing = false;
            _startTime = 0;
        }
        public bool isPlaying { get { Settle(); return _playing && !_paused && enabled && gameObject.activeInHierarchy; } }
        public float time
        {
            get
            {
                Settle();
                return !_playing ? _startTime : _paused ? _startTime : Math.Min(Elapsed, Length);
            }
            set
            {
                _startTime = Mathf.Clamp(value, 0, Length);
                _startedAt = Player.Now;
            }
        }
        public void Play()
        {
            if (_clip == null) return;
            if (!_paused) { Settle(); if (!_playing) _startTime = Math.Min(_startTime, Length); }
            else _paused = false;
            if (_startTime >= Length) _startTime = 0;
            _playing = true;
            _startedAt = Player.Now;
            Player.Host("audio " + gameObject.name + ": play " + _clip.name + " at " + _startTime.ToString("0.0") + "s of " + Length.ToString("0.0") + "s");
        }
        public void Pause()
        {
            if (!_playing || _paused) return;
            _startTime = time;
            _paused = true;
            Player.Host("audio " + gameObject.name + ": pause " + _clip?.name + " at " + _startTime.ToString("0.0") + "s");
        }
        public void UnPause() { if (_paused) Play(); }
        public void Stop()
        {
            if (_playing) Player.Host("audio " + gameObject.name + ": stop " + _clip?.name);
            _playing = _paused = false;
            _startTime = 0;
        }
        /// <summary>
        /// This sets clip, which stops whatever was playing, and then plays the clip from the
        /// start. Unity plays a one-shot over the current sound and leaves clip unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip c) { clip = c; Play(); }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        /// <summary>
        /// This returns any Camera that FindObjectOfType finds. Unity's Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;
        public bool orthographic;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public Color backgroundColor = Color.black;
        public RenderTexture targetTexture;

        /// <summary>
        /// The stand-in's camera looks straight down onto the XZ plane, where image targets lie:
        /// x and z map to the viewport around the camera's position, the viewport's height
        /// spanning the field of view at the point's distance below it.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float distance = c.y - p.y;
            float half = distance * (float)Math.Tan(fieldOfView * Math.PI / 360);
            float aspect = Screen.width / (float)Screen.height;
            if (half <= 0) return new Vector3(0.5f, 0.5f, distance);
            return new Vector3(0.5f + (p.x - c.x) / (2 * half * aspect), 0.5f + (p.z - c.z) / (2 * half), distance);
        }
    }

    public class AudioListener : Behaviour { public static float volume = 1f; }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }
    public class MeshRenderer : Renderer { }
    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture;
        public void SetColor(string name, Color value) { _colors[name] = value; }
        public Color GetColor(string name) { return _colors.TryGetValue(name, out Color c) ? c : Color.white; }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    /// <summary>A video file: its length is read from an MP4's movie header (a blank placeholder is enough).</summary>
    public class VideoClip : Object
    {
        public double length { get; private set; }
        public string originalPath { get; private set; }
        public VideoClip(string file)
        {
            originalPath = file;
            name = Path.GetFileNameWithoutExtension(file);
            length = Mp4Length(File.ReadAllBytes(file));
        }
        internal static double Mp4Length(byte[] d)
        {
            for (int i = 4; i + 24 < d.Length; i++)
                if (d[i] == 'm' && d[i + 1] == 'v' && d[i + 2] == 'h' && d[i + 3] == 'd')
                {
                    int p = i + 4 + 4 + 8;
                    uint scale = BE(d, p), duration = BE(d, p + 4);
                    return scale == 0 ? 0 : (double)duration / scale;
                }
            return 0;
        }
        static uint BE(byte[] d, int p) { return (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]); }
    }

    /// <summary>Plays a clip or a URL for its length in real time, then raises loopPointReached.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler started;

        public VideoSource source;
        public VideoClip clip;
        public string url;
        public bool playOnAwake = true, isLooping, waitForFirstFrame = true;
        public RenderTexture targetTexture;
        public VideoRenderMode renderMode = VideoRenderMode.RenderTexture;
        public VideoAudioOutputMode audioOutputMode;
        AudioSource _audio;
        IDisposable _end;
        double _length = -1;
        public bool isPlaying { get; private set; }
        public bool isPrepared { get; private set; }
        public double length { get { return _length; } }

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { _audio = source; }
        public bool IsAudioTrackEnabled(ushort trackIndex) { return true; }
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

        string What { get { return source == VideoSource.Url ? url : clip != null ? clip.name : "(no clip)"; } }

        public void Prepare()
        {
            isPrepared = false;
            _length = -1;
            if (source == VideoSource.VideoClip)
            {
                _length = clip != null ? clip.length : 0;
                Player.Post(Prepared);
                return;
            }
            string u = url ?? string.Empty;
            Networking.Web.Fetch(u).ContinueWith(t =>
            {
                if (t.Exception != null || t.Result.error != null)
                {
                    Player.Post(() => Debug.LogError("VideoPlayer cannot read " + u));
                    return;
                }
                _length = VideoClip.Mp4Length(t.Result.data);
                Player.Post(Prepared);
            });
        }
        void Prepared()
        {
            if (this == null) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (_playRequested) Begin();
        }
        bool _playRequested;

        public void Play()
        {
            _playRequested = true;
            if (!isPrepared) { Prepare(); return; }
            Begin();
        }
        void Begin()
        {
            _playRequested = false;
            if (isPlaying) return;
            isPlaying = true;
            Player.Host("video " + gameObject.name + ": play " + What + " (" + _length.ToString("0.0") + "s)");
            started?.Invoke(this);
            _end?.Dispose();
            _end = Player.After(Math.Max(_length, 0), () =>
            {
                if (this == null || !isPlaying) return;
                if (!isLooping) isPlaying = false;
                Player.Host("video " + gameObject.name + ": end " + What);
                loopPointReached?.Invoke(this);
            });
        }
        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            _end?.Dispose();
        }
        public void Stop()
        {
            _playRequested = false;
            _end?.Dispose();
            if (isPlaying) Player.Host("video " + gameObject.name + ": stop " + What);
            isPlaying = false;
            isPrepared = false;
        }
        void OnDisable() { Stop(); }
    }
}
