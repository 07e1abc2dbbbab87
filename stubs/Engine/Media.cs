// Stand-in of Unity's media and rendering objects: AudioSource/AudioClip (no sound: time advances while playing,
// a clip's length is read from its MP3 by NLayer), Texture2D (size read by StbImageSharp), Sprite, Material,
// Shader, renderers, Camera, Font, AssetBundle and WWW. It draws nothing. Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
        public int frequency { get; internal set; } = 44100;
        public int channels { get; internal set; } = 2;
        public int samples => (int)(length * frequency);

        /// <summary>A clip from MP3 bytes; its length is the decoded stream's duration.</summary>
        public static AudioClip FromMp3(byte[] bytes, string name = "")
        {
            try
            {
                using (var mpeg = new NLayer.MpegFile(new MemoryStream(bytes)))
                {
                    var clip = new AudioClip { name = name, frequency = mpeg.SampleRate, channels = mpeg.Channels };
                    var buffer = new float[mpeg.SampleRate * mpeg.Channels];
                    long total = 0;
                    int read;
                    while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0) total += read;
                    clip.length = (float)total / mpeg.Channels / mpeg.SampleRate;
                    return clip;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("AudioClip: not an MP3 stream: " + e.Message);
                return null;
            }
        }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> playing = new List<AudioSource>();
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float position;
        bool isPlayingValue;
        public bool isPlaying => isPlayingValue;
        public float time
        {
            get => position;
            set => position = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length);
        }

        public void Play()
        {
            if (clip == null) return;
            if (position >= clip.length) position = 0f;
            isPlayingValue = true;
            if (!playing.Contains(this)) playing.Add(this);
        }
        public void Pause() { isPlayingValue = false; playing.Remove(this); }
        public void Stop() { isPlayingValue = false; position = 0f; playing.Remove(this); }
        /// <summary>No device plays here: the spectrum of the silence the stand-in plays is all zeros.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);

        internal static void TickAll()
        {
            foreach (var s in playing.ToArray())
            {
                if (s.destroyed || s.clip == null) { playing.Remove(s); s.isPlayingValue = false; continue; }
                s.position += Time.deltaTime;
                if (s.position >= s.clip.length)
                {
                    if (s.loop) s.position -= s.clip.length;
                    else { s.position = s.clip.length; s.isPlayingValue = false; playing.Remove(s); }
                }
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>Reads the image's size from the file's bytes (PNG, JPEG, ...).</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                var info = StbImageSharp.ImageInfo.FromStream(new MemoryStream(data));
                if (info == null) return false;
                width = info.Value.Width;
                height = info.Value.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Create and IsCreated always give true and Release does nothing, since no GPU texture
        /// exists here; in Unity they allocate, report and free one.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name };
        /// <summary>
        /// pixelsPerUnit is dropped in this stub, while Unity uses it to set the sprite's size in
        /// world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
    }


    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        internal static string NameOf(int id) => ids.FirstOrDefault(p => p.Value == id).Key;
        /// <summary>
        /// Any name gives a new Shader here; Unity returns null when no shader of that name is
        /// found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    /// <summary>Keeps the values the game sets, and gives them back.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; values = new Dictionary<string, object>(source.values); name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int id, float value) => values[Shader.NameOf(id)] = value;
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetInt(int id, int value) => values[Shader.NameOf(id)] = (float)value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int id, Color value) => values[Shader.NameOf(id)] = value;
        public void SetFloatArray(string name, float[] value) => values[name] = value.ToArray();
        public void SetFloatArray(int id, float[] value) => values[Shader.NameOf(id)] = value.ToArray();
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int id) => GetFloat(Shader.NameOf(id));
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int id) => (int)GetFloat(id);
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        Material shared;
        Material instance;
        public bool enabled = true;
        public int sortingOrder;
        public Material sharedMaterial { get => shared; set { shared = value; instance = null; } }
        /// <summary>As in Unity, reading material makes the renderer's own copy of the shared one.</summary>
        public Material material
        {
            get
            {
                if (instance == null && shared != null) { instance = new Material(shared); shared = instance; }
                return instance;
            }
            set { shared = value; instance = value; }
        }
        /// <summary>
        /// Only one material is kept: the getter gives a one-item array and the setter keeps only
        /// the first entry, where Unity keeps the whole array.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => material = value.Length > 0 ? value[0] : null; }
        /// <summary>
        /// Only the enabled flag and the object's activity count here; in Unity isVisible is true
        /// when some camera renders the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
        public Vector2 size;
        public SpriteMaskInteraction maskInteraction;
    }
    public class MeshRenderer : Renderer { }
    public class SpriteMask : Behaviour
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public bool useWorldSpace = true;
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class ParticleSystem : Component
    {
        bool playingValue;
        public bool isPlaying => playingValue;
        public void Play() => playingValue = true;
        public void Play(bool withChildren) => playingValue = true;
        public void Stop() => playingValue = false;
        public void Stop(bool withChildren) => playingValue = false;
        public void Pause() => playingValue = false;
        /// <summary>
        /// Clear does nothing and no particles are ever emitted; Unity's Clear removes the live
        /// particles.
        /// </summary>
        public void Clear() { }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic;
        /// <summary>An orthographic camera's mapping of world points to screen pixels.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The orthographic field is ignored and every camera maps as orthographic, unlike a
            // perspective camera in Unity. For example, with Screen.height 600 and
            // orthographicSize 5, unit is 60 pixels per world unit, so a point 1 unit right of the
            // camera lands 60 pixels right of the screen centre.
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float unit = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width / 2f + local.x * unit, Screen.height / 2f + local.y * unit, local.z);
        }
    }

    public class Font : Object
    {
        public int fontSize = 14;
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>
    /// An asset bundle here is a UTF-8 text file: each line "name: text" is one asset, a GameObject of that name
    /// holding a Text with that text. A CRC other than 0 must match the bytes' CRC-32, or the bundle fails to load.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, string> assets = new Dictionary<string, string>();
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0) =>
            new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary, crc) };
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0)
        {
            if (binary == null || (crc != 0 && Crc32(binary) != crc))
            {
                Debug.LogError("AssetBundle: CRC mismatch or no data");
                return null;
            }
            var bundle = new AssetBundle();
            foreach (var line in System.Text.Encoding.UTF8.GetString(binary).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                var key = line.Substring(0, colon).Trim();
                bundle.assets[key] = (bundle.assets.TryGetValue(key, out var prev) ? prev + "\n" : "") + line.Substring(colon + 1).Trim();
            }
            return bundle;
        }
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out var text) || typeof(T) != typeof(GameObject)) return null;
            GameObject root = null;
            Player.Build(() =>
            {
                root = new GameObject(name, true);
                var child = new GameObject("Text", true);
                child.transform.SetParent(root.transform);
                child.AddComponent<UI.Text>().text = text;
                Player.Asset(root);
            });
            return root as T;
        }
        /// <summary>
        /// The argument is ignored and only the name table is cleared; with true, Unity also
        /// destroys the objects loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { assets.Clear(); }
        public static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return ~crc;
        }
    }

    /// <summary>Reads a file:// (or local) URL at once; gives its bytes, text and audio clip.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; }
        public byte[] bytes { get; }
        public string error { get; }
        public WWW(string url)
        {
            this.url = url;
            var path = url.StartsWith("file:///") && Path.DirectorySeparatorChar == '\\' ? url.Substring(8) : url.StartsWith("file://") ? url.Substring(7) : url;
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; }
        }
        public bool isDone => true;
        public override bool keepWaiting => false;
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        public AudioClip GetAudioClip() => bytes == null ? null : AudioClip.FromMp3(bytes, Path.GetFileNameWithoutExtension(url));
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip();
        public AudioClip GetAudioClipCompressed() => GetAudioClip();
        public AudioClip GetAudioClipCompressed(bool threeD) => GetAudioClip();
        public Texture2D texture { get { var t = new Texture2D(2, 2); if (bytes != null) t.LoadImage(bytes); return t; } }
        public void Dispose() { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly object value;
        /// <summary>
        /// className and args are kept only as a value; no Java object is created, unlike Unity,
        /// which builds one through JNI. Get and GetStatic give default here.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { value = className; }
        internal AndroidJavaObject(object value, bool wrap) { this.value = value; }
        /// <summary>Only the calls the game makes: a File's getPath/getAbsolutePath.</summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if ((methodName == "getPath" || methodName == "getAbsolutePath") && value is DirectoryInfo dir) return (T)(object)dir.FullName.Replace('\\', '/');
            throw new InvalidOperationException("AndroidJavaObject stand-in: no method " + methodName);
        }
        public void Call(string methodName, params object[] args) { }
        public T Get<T>(string fieldName) => default;
        public void Dispose() { }
    }

    /// <summary>Only android.os.Environment.getExternalStorageDirectory(): the folder LAYESTA_EXTERNAL_STORAGE names.
    /// As in Unity, there is no Java class to find on any other platform.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaClass(string className) : base(className)
        {
            if (Application.platform != RuntimePlatform.Android) throw new Exception("JNI: Init'd AndroidJavaClass with null ptr!");
            this.className = className;
        }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.os.Environment" && methodName == "getExternalStorageDirectory" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(new DirectoryInfo(Application.Folder("LAYESTA_EXTERNAL_STORAGE", "sdcard")), true);
            throw new InvalidOperationException("AndroidJavaClass stand-in: no static method " + className + "." + methodName);
        }
        public T GetStatic<T>(string fieldName) => default;
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes, string name) { content = bytes; this.name = name; }
        public string text => System.Text.Encoding.UTF8.GetString(content);
        public byte[] bytes => content;
    }
}
