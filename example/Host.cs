// The host's commands: time, input, UI actions and what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LayestaExample
{
    public static class Host
    {
        const string Help = @"commands:
  wait SECONDS                 run frames for that much game time
  frames N                     run N frames
  wait-scene NAME [SECONDS]    run frames until the scene NAME is loaded and idle (default 30 s)
  wait-text TEXT [SECONDS]     run frames until a text on screen contains TEXT (default 30 s)
  sleep MS                     let real time pass (threads, sockets) while frames run
  touch X Y                    tap: a finger down and up
  touch-down ID X Y | touch-move ID X Y | touch-up ID
  click X Y                    left mouse button down and up
  key NAME                     press and release a key (UpArrow, DownArrow, Escape...)
  axis NAME VALUE              hold an input axis (Horizontal...) at VALUE
  call Type.Method [ARGS...]   call a public method of the scene's component, as a button would
  slider Type.Field VALUE      set a slider (its handler fires)
  toggle Type.Field on|off     set a toggle (its handler fires)
  input Type.Field TEXT        type into an input field and end the edit
  focus on|off                 the application gains or loses focus
  print                        print the texts and images on screen
  audio                        print the playing sounds (clip, time, length, volume)
  get Type.Member[.Member...]  print a value of the scene's component (fields and properties)
  scene                        print the active scene
  # ...                        a comment";

        public static void Start()
        {
            Scenes.RegisterAll();
            SceneManager.LoadNow("LytLaunch");
        }

        public static void Quit()
        {
            Player.Broadcast("OnApplicationQuit");
            Player.DestroyAll();
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public static string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = line.Substring(parts[0].Length).Trim();
            try
            {
                switch (parts[0])
                {
                    case "help": return Help + "\n";
                    case "wait": Player.Run(F(parts[1])); return "";
                    case "frames": for (int i = int.Parse(parts[1]); i > 0; i--) Player.Frame(); return "";
                    case "wait-scene":
                        {
                            var name = parts[1];
                            bool ok = Player.RunUntil(() => SceneManager.GetActiveScene().name == name && !Loading(), parts.Length > 2 ? F(parts[2]) : 30f);
                            return ok ? "" : "timeout: scene " + SceneManager.GetActiveScene().name + "\n";
                        }
                    case "wait-text":
                        {
                            var text = parts.Length > 2 && float.TryParse(parts[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? rest.Substring(0, rest.LastIndexOf(' ')) : rest;
                            float max = text == rest ? 30f : F(parts[^1]);
                            return Player.RunUntil(() => Texts().Any(t => t.Contains(text)), max) ? "" : "timeout: no text " + text + "\n";
                        }
                    case "sleep":
                        {
                            var end = DateTime.UtcNow.AddMilliseconds(int.Parse(parts[1]));
                            while (DateTime.UtcNow < end) { Player.Frame(); System.Threading.Thread.Sleep(5); }
                            return "";
                        }
                    case "touch":
                        Input.TouchDown(0, new Vector2(F(parts[1]), F(parts[2])));
                        Player.Frame();
                        Input.TouchUp(0);
                        Player.Frame();
                        Player.Frame();
                        return "";
                    case "touch-down": Input.TouchDown(int.Parse(parts[1]), new Vector2(F(parts[2]), F(parts[3]))); return "";
                    case "touch-move": Input.TouchMove(int.Parse(parts[1]), new Vector2(F(parts[2]), F(parts[3]))); return "";
                    case "touch-up": Input.TouchUp(int.Parse(parts[1])); return "";
                    case "click":
                        Input.MouseDown(0, new Vector2(F(parts[1]), F(parts[2])));
                        Player.Frame();
                        Input.MouseUp(0);
                        Player.Frame();
                        return "";
                    case "key":
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1]);
                        Input.KeyDown(key);
                        Player.Frame();
                        Input.KeyUp(key);
                        Player.Frame();
                        return "";
                    case "axis": Input.SetAxis(parts[1], F(parts[2])); return "";
                    case "call": return Call(parts[1], parts.Skip(2).ToArray());
                    case "slider": ((Slider)Field(parts[1])).value = F(parts[2]); return "";
                    case "toggle": ((Toggle)Field(parts[1])).isOn = parts[2] == "on" || parts[2] == "true" || parts[2] == "1"; return "";
                    case "input":
                        {
                            var field = (InputField)Field(parts[1]);
                            field.text = rest.Substring(parts[1].Length).Trim();
                            field.EndEdit();
                            return "";
                        }
                    case "focus": Player.Broadcast("OnApplicationFocus", parts[1] == "on"); Player.Broadcast("OnApplicationPause", parts[1] != "on"); return "";
                    case "print": return Screen();
                    case "get": return parts[1] + " = " + Get(parts[1]) + "\n";
                    case "scene": return "scene: " + SceneManager.GetActiveScene().name + "\n";
                    case "audio": return Audio();
                    default: return "unknown command: " + parts[0] + " (try help)\n";
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                return "error: " + (e is TargetInvocationException t ? t.InnerException : e).Message + "\n";
            }
        }

        static bool Loading()
        {
            var util = LytSceneUtility.Instance;
            var f = typeof(LytSceneUtility).GetField("isLoadingScene", BindingFlags.Instance | BindingFlags.NonPublic);
            return util != null && (bool)f.GetValue(util);
        }

        /// <summary>The live component of a type, by its class name.</summary>
        public static Component Find(string typeName)
        {
            foreach (var go in AllObjects())
                foreach (var c in go.GetComponents<Component>())
                    if (c.GetType().Name == typeName) return c;
            throw new ArgumentException("no " + typeName + " on screen");
        }

        /// <summary>A value reached from a live component by member names (public or not); lists are joined.</summary>
        static string Get(string path)
        {
            var names = path.Split('.');
            object v = Find(names[0]);
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var n in names.Skip(1))
            {
                var t = v.GetType();
                var p = t.GetProperty(n, all);
                v = p != null ? p.GetValue(v) : (t.GetField(n, all) ?? throw new ArgumentException("no member " + n + " in " + t.Name)).GetValue(v);
                if (v == null || v is UnityEngine.Object o && !o) return "null";
            }
            return v is System.Collections.IEnumerable e && !(v is string) ? string.Join(", ", e.Cast<object>().Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)))
                : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static object Field(string path)
        {
            var dot = path.LastIndexOf('.');
            var c = Find(path.Substring(0, dot));
            var f = c.GetType().GetField(path.Substring(dot + 1)) ?? throw new ArgumentException("no field " + path);
            return f.GetValue(c);
        }

        static string Call(string path, string[] args)
        {
            var dot = path.LastIndexOf('.');
            var c = Find(path.Substring(0, dot));
            var name = path.Substring(dot + 1);
            var method = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException("no method " + path + " with " + args.Length + " arguments");
            var values = method.GetParameters().Select((p, i) =>
                p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            var result = method.Invoke(c, values);
            if (result is System.Collections.IEnumerator e) ((MonoBehaviour)c).StartCoroutine(e);
            Player.Frame();
            return "";
        }

        static IEnumerable<GameObject> AllObjects()
        {
            var roots = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject).ToList();
            foreach (var root in roots)
                foreach (var t in root.GetComponentsInChildren<Transform>())
                    yield return t.gameObject;
        }

        /// <summary>The texts on screen: every active Text and TMP text that is not empty.</summary>
        public static IEnumerable<string> Texts()
        {
            foreach (var go in AllObjects())
            {
                foreach (var t in go.GetComponents<Graphic>())
                {
                    var text = t is Text u ? u.text : t is TMPro.TMP_Text m ? m.text : "";
                    if (t.enabled && text.Length > 0 && Visible(t)) yield return Path(go) + ": " + text.Replace("\n", " / ");
                    if (t is Image i && i.sprite != null && t.enabled && Visible(t)) yield return Path(go) + ": [image " + i.sprite.rect.width + "x" + i.sprite.rect.height + "]";
                }
            }
        }

        /// <summary>Shown: not faded out, nor under a faded-out canvas group.</summary>
        static bool Visible(Graphic g)
        {
            if (g.color.a < 0.01f) return false;
            for (var t = g.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha < 0.01f) return false;
            }
            return true;
        }

        static string Path(GameObject go)
        {
            var names = new List<string>();
            for (var t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        static string Audio()
        {
            var sb = new StringBuilder();
            foreach (var a in UnityEngine.Object.FindObjectsOfType<AudioSource>())
                if (a.isPlaying)
                    sb.Append(Path(a.gameObject)).Append(": ").Append(a.clip.name).Append(' ')
                      .Append(a.time.ToString("F2", CultureInfo.InvariantCulture)).Append('/').Append(a.clip.length.ToString("F2", CultureInfo.InvariantCulture))
                      .Append(" volume ").Append(a.volume.ToString("F2", CultureInfo.InvariantCulture)).Append('\n');
            return sb.ToString();
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.Append("== ").Append(SceneManager.GetActiveScene().name).Append(" ==\n");
            foreach (var t in Texts()) sb.Append(t).Append('\n');
            return sb.ToString();
        }
    }
}
