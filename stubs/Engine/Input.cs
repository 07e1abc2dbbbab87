// Stand-in of Unity's Input: touches, mouse buttons, keys and axes, fed by the host between frames
// (TouchDown/TouchMove/TouchUp, MouseDown/MouseUp, KeyDown/KeyUp, SetAxis). Not the real engine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        class Finger { public Vector2 position, last; public bool down, up, began; public float lastTime; }
        static readonly SortedDictionary<int, Finger> fingers = new SortedDictionary<int, Finger>();
        static Touch[] current = new Touch[0];
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>(), queuedUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Vector2 mouse;

        public static Touch[] touches => current;
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => pressed.Contains(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out var v)) return v;
            // The keyboard axes jump straight to -1, 0 or 1 here, while Unity's GetAxis ramps
            // toward those values with its smoothing.
            if (axisName == "Horizontal") return (held.Contains(KeyCode.RightArrow) || held.Contains(KeyCode.D) ? 1f : 0f) - (held.Contains(KeyCode.LeftArrow) || held.Contains(KeyCode.A) ? 1f : 0f);
            if (axisName == "Vertical") return (held.Contains(KeyCode.UpArrow) || held.Contains(KeyCode.W) ? 1f : 0f) - (held.Contains(KeyCode.DownArrow) || held.Contains(KeyCode.S) ? 1f : 0f);
            return 0f;
        }

        // The host's side.
        public static void TouchDown(int id, Vector2 position) { fingers[id] = new Finger { position = position, last = position, down = true, began = true }; }
        public static void TouchMove(int id, Vector2 position) { if (fingers.TryGetValue(id, out var f)) f.position = position; }
        public static void TouchUp(int id) { if (fingers.TryGetValue(id, out var f)) f.up = true; }
        public static void MouseDown(int button, Vector2 position) { mouse = position; queuedDown.Add(KeyCode.Mouse0 + button); }
        public static void MouseUp(int button) => queuedUp.Add(KeyCode.Mouse0 + button);
        public static void KeyDown(KeyCode key) => queuedDown.Add(key);
        public static void KeyUp(KeyCode key) => queuedUp.Add(key);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void BeginFrame()
        {
            pressed.Clear();
            released.Clear();
            foreach (var k in queuedDown) { pressed.Add(k); held.Add(k); }
            foreach (var k in queuedUp) { released.Add(k); held.Remove(k); }
            queuedDown.Clear();
            queuedUp.Clear();

            var list = new List<Touch>();
            foreach (var pair in fingers.ToArray())
            {
                var f = pair.Value;
                if (f.down && !f.began && f.up && f.lastTime < 0) { fingers.Remove(pair.Key); continue; }
                var phase = f.began ? TouchPhase.Began : f.up ? TouchPhase.Ended : f.position == f.last ? TouchPhase.Stationary : TouchPhase.Moved;
                list.Add(new Touch
                {
                    fingerId = pair.Key, position = f.position, phase = phase,
                    deltaPosition = f.began ? Vector2.zero : f.position - f.last,
                    deltaTime = f.began ? 0f : Time.deltaTime,
                });
                f.last = f.position;
                f.began = false;
                if (phase == TouchPhase.Ended) f.lastTime = -1f;
            }
            current = list.ToArray();
        }
    }
}
