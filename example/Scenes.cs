// Builds each scene's objects as the scene files would hold them: the components, the objects they
// reference (blank placeholders for art), and the UI events wired to their handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Layesta.Localization;
using Layesta.Localization.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LayestaExample
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SceneAttribute : Attribute
    {
        public readonly string Name;
        public SceneAttribute(string name) { Name = name; }
    }

    public static partial class Scenes
    {
        /// <summary>The game's shipped data (string tables, built-in songs), copied beside the program.</summary>
        public static string DataFolder => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Registers each method marked [Scene] as the builder of its scene.</summary>
        public static void RegisterAll()
        {
            foreach (var m in typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.GetCustomAttribute<SceneAttribute>() is SceneAttribute a)
                    SceneManager.Register(a.Name, (Action)Delegate.CreateDelegate(typeof(Action), m));
        }

        public static GameObject Obj(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

        /// <summary>A text that a LytLocalizableText fills in the current language.</summary>
        public static Text Label(string name, Transform parent, string zh, string en)
        {
            var text = Add<Text>(name, parent);
            var l = text.gameObject.AddComponent<LytLocalizableText>();
            l.localizations = new[]
            {
                new LocalizableTextProperties { Language = LanguageCode.简体中文, Text = zh },
                new LocalizableTextProperties { Language = LanguageCode.English, Text = en },
            };
            return text;
        }

        public static Sprite BlankSprite(string name = "blank", int width = 4, int height = 4)
        {
            var s = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }

        static bool IsEngine(Type t) => t.Assembly == typeof(GameObject).Assembly;

        /// <summary>
        /// Gives each reference field of the component that the scene would set (public or [SerializeField],
        /// not [HideInInspector], still null) an object: another game component of the scene when there is
        /// one, else a new child object holding the component; art gets blank placeholders.
        /// </summary>
        public static T Wire<T>(T component) where T : Component
        {
            var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(HideInInspector)) && !f.IsInitOnly);
            foreach (var f in fields)
            {
                if (f.GetValue(component) is object v && !(v is UnityEngine.Object o && !o)) continue;
                var value = Make(f.FieldType, f.Name, component);
                if (value != null) f.SetValue(component, value);
            }
            return component;
        }

        static object Make(Type type, string name, Component owner)
        {
            if (type == typeof(GameObject)) return Obj(name, owner.transform);
            if (type == typeof(RectTransform) || type == typeof(Transform))
                return name == "rectTransform" ? owner.transform : Obj(name, owner.transform).transform;
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (!IsEngine(type))
                {
                    var existing = FindInScene(type);
                    if (existing != null) return existing;
                    return Wire(Obj(name, owner.transform).AddComponent(type));
                }
                var c = Obj(name, owner.transform).AddComponent(type);
                if (c is DoozyUI.UIElement ui) ui.gameObject.SetActive(false);
                return c;
            }
            if (type == typeof(Sprite)) return BlankSprite(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(RenderTexture)) return new RenderTexture(Screen.width, Screen.height, 0) { name = name };
            if (type == typeof(Material)) return new Material(Shader.Find(name)) { name = name };
            if (type == typeof(Shader)) return Shader.Find(name);
            if (type == typeof(Font)) return new Font(name);
            if (type == typeof(ShaderVariantCollection)) return new ShaderVariantCollection();
            if (type == typeof(Font[])) return new[] { new Font("zh"), new Font("en") };
            if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType())) return Array.CreateInstance(type.GetElementType(), 0);
            return null;
        }

        static Component FindInScene(Type type)
        {
            foreach (var go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).ToArray())
            {
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>An object that is not in the scene, only cloned (a prefab).</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            var go = Obj(name);
            build(go);
            return Player.Asset(go);
        }
    }
}
