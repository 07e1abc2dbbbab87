// Stand-in of the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): the plain lifecycle the game's scripts rely on. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (ReferenceEquals(obj, null)) return;
            if (t > 0f) { Player.DelayedDestroy(obj, Time.time + t); return; }
            // With no delay the object is destroyed at once here, with OnDisable and OnDestroy
            // sent during this call; Unity defers Destroy to the end of the current frame.
            DestroyImmediate(obj);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go) go.DestroySelf();
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);
        /// <summary>
        /// worldPositionStays is ignored here; Unity uses it to choose between keeping the clone's
        /// world position or its local position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)Cloner.Clone(original, null);
            var t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return c;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = (T)Cloner.Clone(original, parent);
            var t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return c;
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (typeof(GameObject) == typeof(T)) return go as T;
                foreach (var c in go.components) if (c is T t && !c.destroyed) return t;
            }
            return null;
        }
        /// <summary>
        /// Only components are gathered, so asking for GameObject gives an empty array, whereas
        /// Unity returns every active GameObject.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in GameObject.All.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent, asset;
        bool activeSelfValue = true;
        public Transform transform { get; private set; }
        public SceneManagement.Scene scene => persistent ? new SceneManagement.Scene { name = "DontDestroyOnLoad" } : SceneManagement.SceneManager.GetActiveScene();

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            components.Add(transform);
            All.Add(this);
        }
        internal void SwapToRectTransform()
        {
            if (transform is RectTransform) return;
            var rt = new RectTransform();
            rt.Attach(this);
            rt.TakeOver(transform);
            components[components.IndexOf(transform)] = rt;
            transform = rt;
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Player.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) { SwapToRectTransform(); return transform; }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            if (typeof(UI.Graphic).IsAssignableFrom(type) || typeof(UI.Selectable).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type))
                SwapToRectTransform();
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Player.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public static GameObject Find(string name)
        {
            // The name must match as a whole; Unity also accepts a path with '/' between parent
            // and child names.
            foreach (var go in All) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal void DestroySelf()
        {
            if (destroyed) return;
            foreach (var child in transform.Children.ToArray()) child.gameObject.DestroySelf();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray())
            {
                if (c is Behaviour b && wasActive && b.enabled) Player.Send(c, "OnDisable");
                if (c is MonoBehaviour mb && mb.awoken) Player.Send(c, "OnDestroy");
                c.destroyed = true;
                if (c is MonoBehaviour m) m.StopAllCoroutines();
            }
            destroyed = true;
            transform.SetParent(null);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) { owner = go; }
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        internal virtual void DestroyComponent()
        {
            if (destroyed) return;
            if (this is Behaviour b && b.enabled && owner.activeInHierarchy) Player.Send(this, "OnDisable");
            if (this is MonoBehaviour mb) { if (mb.awoken) Player.Send(this, "OnDestroy"); mb.StopAllCoroutines(); }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy && !destroyed) Player.EnabledChanged(this, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.ToArray()) if (c.Root == routine) StopCoroutine(c);
        }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) StopCoroutine(c); }
        public void Invoke(string methodName, float time) => Player.DelayedCall(this, methodName, Time.time + time);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentValue;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal void TakeOver(Transform old)
        {
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.Children[parentValue.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (var c in Children) c.parentValue = this;
            localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
        }

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is ignored and the local position, rotation and scale are kept,
            // so the world pose moves with the new parent; Unity's SetParent(p) and SetParent(p,
            // true) keep the world pose instead.
            if (p == parentValue) return;
            bool was = gameObject != null && gameObject.activeInHierarchy;
            parentValue?.Children.Remove(this);
            parentValue = p;
            p?.Children.Add(this);
            if (p != null && p.gameObject.persistent) gameObject.persistent = true;
            bool now = gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy;
            if (was != now && gameObject != null && !gameObject.destroyed) Player.HierarchyActiveChanged(gameObject, now);
        }
        public Transform Find(string n)
        {
            // Only direct children are searched, by exact name; Unity's Transform.Find also
            // follows a '/'-separated path.
            foreach (var c in Children) if (c.name == n) return c;
            return null;
        }

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.TransformPoint(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        internal T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return default;
            var c = gameObject.GetComponent<T>();
            if (c != null) return c;
            foreach (var child in Children)
            {
                var r = child.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default;
        }
        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            list.AddRange(gameObject.GetComponents<T>());
            foreach (var child in Children) child.Collect(list, includeInactive);
        }
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// offsetMin, offsetMax and anchoredPosition are plain fields here: setting them changes
        /// neither sizeDelta nor rect, whereas in Unity they are derived from the same anchors and
        /// size.
        /// </summary>
        public Vector2 offsetMin, offsetMax;
        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parent is RectTransform p)
                {
                    var pr = p.rect;
                    size += new Vector2((anchorMax.x - anchorMin.x) * pr.width, (anchorMax.y - anchorMin.y) * pr.height);
                }
                else if (parent == null && GetComponent<Canvas>() != null)
                    size = new Vector2(Screen.width, Screen.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
