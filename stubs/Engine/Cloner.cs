// Stand-in of Unity's Instantiate: clones a GameObject with its children and components, and points the
// clone's references that led inside the original at the matching objects inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly HashSet<string> skipped = new HashSet<string> { "owner", "awoken", "started", "coroutines", "parentValue", "Children", "destroyed" };

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject go) return CloneTree(go, parent);
            if (original is Component c) return CloneTree(c.gameObject, parent).GetComponent(c.GetType());
            if (original is Material m) return new Material(m);
            if (original is ScriptableObject || original is Sprite || original is Texture)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), true);
                return copy;
            }
            // Any other Object comes back as the same instance in this stub, whereas Unity's
            // Instantiate gives a new copy of it.
            return original;
        }

        static GameObject CloneTree(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject result = null;
            Player.Build(() =>
            {
                result = CreateCopies(original, map);
                result.name = original.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, pair.Key.GetType().Assembly == engine);
                if (parent != null) result.transform.SetParent(parent, false);
            });
            return result;
        }

        static GameObject CreateCopies(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform);
            if (!original.activeSelf) copy.SetActive(false);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                map[c] = copy.AddComponent(c.GetType());
            }
            foreach (var child in original.transform.Children)
            {
                var cc = CreateCopies(child.gameObject, map);
                cc.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool allFields)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engine;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (skipped.Contains(f.Name) && (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform))) continue;
                    if (!engineType && !allFields)
                    {
                        bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), true);
                        if (!serialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    }
                    if (engineType && f.IsInitOnly && !typeof(Transform).IsAssignableFrom(t)) continue;
                    if (engineType && f.IsInitOnly) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.Copy();
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                // A field that holds an instance of a plain serializable class stays the same
                // shared object in the clone in this stub, while Unity's serializer gives the
                // clone its own copy.
                default: return value;
            }
        }
    }
}
