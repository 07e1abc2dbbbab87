// Stand-in of the Unity player loop: message dispatch (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy), coroutines, delayed calls and a fixed time step per frame. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, float at)> delayedDestroys = new List<(Object, float)>();
        static readonly List<(MonoBehaviour mb, string method, float at)> delayedCalls = new List<(MonoBehaviour, string, float)>();
        /// <summary>Work queued by the stand-ins (tweens, MEC coroutines) that runs once a frame.</summary>
        public static event Action FrameTick;
        /// <summary>Real milliseconds slept each frame, so threads, sockets and tasks get time to answer.</summary>
        public static int RealSleepPerFrameMs = Settings.Int("LAYESTA_FRAME_SLEEP_MS", 1);

        static MethodInfo Find(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methods[(t, name)] = m;
            return m;
        }

        /// <summary>Calls a message on a MonoBehaviour; an exception is logged and the frame goes on, as in Unity.</summary>
        public static object Send(Component c, string message)
        {
            if (!(c is MonoBehaviour mb) || c.destroyed) return null;
            var m = Find(c.GetType(), message);
            if (m == null) return null;
            try
            {
                var r = m.Invoke(c, null);
                if (r is IEnumerator e && message == "Start") mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            return null;
        }

        static int building;
        static readonly List<Component> built = new List<Component>();

        /// <summary>Builds objects as a scene or a prefab is loaded: Awake and OnEnable run once the whole
        /// build is done and every reference is set, as when Unity loads a scene.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            if (building > 0) return;
            var list = built.ToArray();
            built.Clear();
            foreach (var c in list)
            {
                if (!(c is MonoBehaviour mb) || c.destroyed || c.gameObject.asset || !c.gameObject.activeInHierarchy) continue;
                Awake(mb);
                if (mb.enabled && !mb.destroyed) Send(mb, "OnEnable");
            }
        }

        /// <summary>Makes a built object an asset (a prefab): outside every scene, never updated, only cloned.</summary>
        public static GameObject Asset(GameObject go)
        {
            go.asset = true;
            GameObject.All.Remove(go);
            foreach (var t in go.GetComponentsInChildren<Transform>(true)) { t.gameObject.asset = true; GameObject.All.Remove(t.gameObject); }
            return go;
        }

        internal static void ComponentAdded(Component c)
        {
            if (building > 0) { built.Add(c); return; }
            if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy || c.gameObject.asset) return;
            Awake(mb);
            if (mb.enabled && !mb.destroyed) Send(mb, "OnEnable");
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (building > 0 || go.asset) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                if (active) { Awake(mb); if (mb.enabled) Send(mb, "OnEnable"); }
                else
                {
                    if (mb.enabled) Send(mb, "OnDisable");
                    mb.StopAllCoroutines();
                }
            }
            foreach (var child in go.transform.Children.ToArray())
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) { Awake(mb); Send(mb, "OnEnable"); }
            else Send(mb, "OnDisable");
        }

        internal static void DelayedDestroy(Object o, float at) => delayedDestroys.Add((o, at));
        internal static void DelayedCall(MonoBehaviour mb, string method, float at) => delayedCalls.Add((mb, method, at));

        static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            foreach (var go in GameObject.All.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled && go.activeInHierarchy) yield return mb;
            }
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, then delayed work.</summary>
        public static void Frame()
        {
            // This frame never sends FixedUpdate, whereas Unity calls it zero or more times per
            // frame on its fixed time step.
            Time.Advance();
            Input.BeginFrame();
            foreach (var mb in ActiveBehaviours())
                if (!mb.started) { mb.started = true; Send(mb, "Start"); }
            foreach (var mb in ActiveBehaviours())
                if (mb.started) Send(mb, "Update");
            AudioSource.TickAll();
            foreach (var mb in ActiveBehaviours().ToArray())
                foreach (var co in mb.coroutines.ToArray())
                    if (!co.done && co.StartedBefore(Time.frameCount)) co.Step();
            foreach (var go in GameObject.All.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray())
                        if (c is MonoBehaviour mb && !mb.enabled) foreach (var co in mb.coroutines.ToArray()) if (!co.done && co.StartedBefore(Time.frameCount)) co.Step();
            FrameTick?.Invoke();
            foreach (var mb in ActiveBehaviours())
                if (mb.started) Send(mb, "LateUpdate");
            foreach (var d in delayedDestroys.Where(d => d.at <= Time.time).ToArray()) { delayedDestroys.Remove(d); Object.Destroy(d.obj); }
            foreach (var d in delayedCalls.Where(d => d.at <= Time.time).ToArray()) { delayedCalls.Remove(d); if (d.mb) Send(d.mb, d.method); }
            SceneManagement.SceneManager.ProcessPending();
            if (RealSleepPerFrameMs > 0) System.Threading.Thread.Sleep(RealSleepPerFrameMs);
        }

        /// <summary>Runs frames until the given number of seconds of game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - Time.deltaTimeStep / 2f;
            while (Time.time < end) Frame();
        }

        /// <summary>Runs frames until the condition holds or the time (game seconds) is out; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Frame();
            }
            return true;
        }

        /// <summary>Sends a message to every live MonoBehaviour (OnApplicationQuit, OnApplicationFocus...).</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var mb in ActiveBehaviours().ToArray())
            {
                var m = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null) continue;
                try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            }
        }

        /// <summary>Destroys every object, as the player does when the application quits.</summary>
        public static void DestroyAll()
        {
            foreach (var go in GameObject.All.ToArray()) if (go.transform.parent == null) go.DestroySelf();
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        /// <summary>The routine and its nested routines, each with the frame it started in.</summary>
        readonly Stack<(IEnumerator routine, int frame)> stack = new Stack<(IEnumerator, int)>();
        readonly MonoBehaviour owner;
        readonly int startFrame;
        internal readonly IEnumerator Root;
        internal bool done;
        object waitingOn;
        float waitUntil = -1f;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Root = routine;
            startFrame = Time.frameCount;
            stack.Push((routine, startFrame));
        }
        internal bool StartedBefore(int frame) => startFrame < frame;

        internal static bool IsWaiting(object w)
        {
            switch (w)
            {
                case null: return false;
                case Coroutine c: return !c.done;
                case AsyncOperation a: return !a.isDone;
                case CustomYieldInstruction y: return y.keepWaiting;
                default: return false;
            }
        }

        internal void Step()
        {
            if (done) return;
            if (waitUntil >= 0f)
            {
                if (Time.time < waitUntil) return;
                waitUntil = -1f;
            }
            if (waitingOn != null)
            {
                if (IsWaiting(waitingOn)) return;
                waitingOn = null;
            }
            while (stack.Count > 0)
            {
                var (top, frame) = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    // A nested routine that ended in the frame it started in brings the outer one back on a later frame.
                    if (frame == Time.frameCount && stack.Count > 0) return;
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator nested) { stack.Push((nested, Time.frameCount)); continue; }
                if (cur is WaitForSeconds w) { waitUntil = Time.time + w.seconds - 0.0001f; return; }
                // Whatever is yielded, done or not, brings the routine back on a later frame, as in Unity.
                waitingOn = cur;
                return;
            }
            Finish();
        }

        void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> doneWhen = () => true;
        public bool isDone => doneWhen();
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, whereas Unity reports values in between while
        /// the operation is loading.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }

    /// <summary>Reads the stand-in's settings from environment variables.</summary>
    public static class Settings
    {
        public static string String(string key, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(key);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }
        public static int Int(string key, int fallback) => int.TryParse(Environment.GetEnvironmentVariable(key), out var v) ? v : fallback;
        public static float Float(string key, float fallback) =>
            float.TryParse(Environment.GetEnvironmentVariable(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : fallback;
    }
}
