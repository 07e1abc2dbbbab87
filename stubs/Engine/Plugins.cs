// Stand-ins of the asset-store plug-ins the game imports: DOTween (tweens finish at once: the value lands
// on its end and the callbacks run in order), MEC (coroutines yielding seconds), ZString (string formatting),
// DoozyUI (UIElement show/hide), lzip (real zip archives through System.IO.Compression), NativeGallery,
// NativeShare and JPush (devices and services that are not rebuilt: they answer plainly and log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>A tween that lands on its end value at once; its callbacks run when it is started by the game.</summary>
    public class Tween : CustomYieldInstruction
    {
        readonly Action apply;
        TweenCallback onStart, onComplete;
        bool completed;
        internal Tween(Action apply)
        {
            this.apply = apply;
            DOTween.Pending.Add(this);
        }
        internal void Run()
        {
            if (completed) return;
            completed = true;
            onStart?.Invoke();
            apply();
            onComplete?.Invoke();
        }
        public Tween OnStart(TweenCallback action) { onStart = action; return this; }
        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }
        public void Kill(bool complete = false) { if (complete) Run(); else { completed = true; DOTween.Pending.Remove(this); } }
        public void Complete() => Run();
        public Tween WaitForCompletion() => this;
        public override bool keepWaiting { get { DOTween.Flush(); return !completed; } }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Pending = new List<Tween>();
        /// <summary>Tweens created in a frame finish at the end of that frame's updates (or when waited on).</summary>
        internal static void Flush()
        {
            while (Pending.Count > 0)
            {
                var t = Pending[0];
                Pending.RemoveAt(0);
                t.Run();
            }
        }
        internal static void Hook() { Player.FrameTick -= Flush; Player.FrameTick += Flush; }
    }

    public static class ShortcutExtensions
    {
        static Tween Make(Action apply) { DOTween.Hook(); return new Tween(apply); }
        public static Tween DOFade(this AudioSource target, float endValue, float duration) => Make(() => target.volume = endValue);
        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) => Make(() => target.alpha = endValue);
        public static Tween DOFade(this UnityEngine.UI.Graphic target, float endValue, float duration) =>
            Make(() => target.color = new Color(target.color.r, target.color.g, target.color.b, endValue));
        public static Tween DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Make(() => target.color = new Color(target.color.r, target.color.g, target.color.b, endValue));
    }
}

namespace MEC
{
    public struct CoroutineHandle
    {
        internal int id;
    }

    /// <summary>Runs IEnumerator&lt;float&gt; coroutines once a frame; a yielded value is the game time to wait until.</summary>
    public class Timing
    {
        class Routine { public int id; public IEnumerator<float> e; public float until; }
        static readonly List<Routine> routines = new List<Routine>();
        static int next;
        public static float DeltaTime => Time.deltaTime;
        public static float WaitForSeconds(float waitTime) => Time.time + waitTime;

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            Player.FrameTick -= Tick;
            Player.FrameTick += Tick;
            var r = new Routine { id = ++next, e = coroutine };
            if (Step(r)) routines.Add(r);
            return new CoroutineHandle { id = r.id };
        }
        public static int KillCoroutines(CoroutineHandle handle) => routines.RemoveAll(r => r.id == handle.id);

        static bool Step(Routine r)
        {
            try
            {
                if (!r.e.MoveNext()) return false;
                r.until = r.e.Current;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }
        static void Tick()
        {
            foreach (var r in routines.ToArray())
            {
                if (Time.time < r.until) continue;
                if (!Step(r)) routines.Remove(r);
            }
        }
    }
}

namespace ZString
{
    /// <summary>Formats strings: numbers with DecimalAccuracy decimals.</summary>
    public class zstring
    {
        public static int DecimalAccuracy = 3;
        readonly string value;
        zstring(string value) { this.value = value; }
        static string Show(object o) => o is float f ? f.ToString("F" + DecimalAccuracy) : o is double d ? d.ToString("F" + DecimalAccuracy) : o?.ToString();
        public static zstring Format(string format, object arg0) => new zstring(string.Format(format, Show(arg0)));
        public static zstring Format(string format, object arg0, object arg1) => new zstring(string.Format(format, Show(arg0), Show(arg1)));
        public static implicit operator string(zstring z) => z.value;
        public static implicit operator zstring(string s) => new zstring(s);
        public override string ToString() => value;
    }
}

namespace DoozyUI
{
    /// <summary>A UI element shown and hidden by the game (animations finish at once).</summary>
    public class UIElement : MonoBehaviour
    {
        public bool isVisible { get; private set; }
        void Awake() { isVisible = gameObject.activeSelf; }
        public void Show() => Show(false);
        public void Show(bool instantAction) { gameObject.SetActive(true); isVisible = true; }
    }
    public class UIManager : MonoBehaviour { }
}

/// <summary>Reads zip archives (a .layesta level is one) through System.IO.Compression.</summary>
public static class lzip
{
    public static bool validateFile(string zipArchive)
    {
        try { using (ZipFile.OpenRead(zipArchive)) return true; }
        catch (Exception) { return false; }
    }
    public static bool entryExists(string zipArchive, string entry)
    {
        try { using (var z = ZipFile.OpenRead(zipArchive)) return z.GetEntry(entry) != null; }
        catch (Exception) { return false; }
    }
    public static byte[] entry2Buffer(string zipArchive, string entry)
    {
        try
        {
            using (var z = ZipFile.OpenRead(zipArchive))
            {
                var e = z.GetEntry(entry);
                if (e == null) return null;
                using (var s = e.Open())
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
        }
        catch (Exception) { return null; }
    }
}

/// <summary>The photo gallery is a device here: it picks the file LAYESTA_GALLERY_PICK names, or nothing.</summary>
public static class NativeGallery
{
    public delegate void MediaPickCallback(string path);
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*", int maxSize = -1)
    {
        var pick = Settings.String("LAYESTA_GALLERY_PICK", null);
        Debug.Log("NativeGallery: picked " + (pick ?? "nothing"));
        callback?.Invoke(pick != null && File.Exists(pick) ? pick : null);
        return Permission.Granted;
    }
}

/// <summary>The share sheet is a device here: the apps LAYESTA_SHARE_TARGETS lists (comma-separated) exist;
/// a share is recorded in Shared and logged.</summary>
public class NativeShare
{
    public static readonly List<(string file, string target, string title)> Shared = new List<(string, string, string)>();
    string file, target, title;
    public static bool TargetExists(string androidPackageName) =>
        Settings.String("LAYESTA_SHARE_TARGETS", "").Split(',').Select(s => s.Trim()).Contains(androidPackageName);
    public NativeShare AddFile(string filePath, string mime = null) { file = filePath; return this; }
    public NativeShare SetTarget(string androidPackageName, string androidClassName = null) { target = androidPackageName; return this; }
    public NativeShare SetTitle(string t) { title = t; return this; }
    public NativeShare SetText(string s) => this;
    public void Share()
    {
        Shared.Add((file, target, title));
        Debug.Log("NativeShare: " + file + " -> " + (target ?? "chooser"));
    }
}

namespace JPush
{
    /// <summary>Push notifications are a service not rebuilt here: the calls are logged.</summary>
    public class JPushBinding
    {
        public static readonly JPushBinding Instance = new JPushBinding();
        public void Init(string gameObject) => Debug.Log("JPush: init for " + gameObject);
        public void RequestPermission() => Debug.Log("JPush: permission requested");
    }
}
