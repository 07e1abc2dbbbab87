// Stand-in of Unity's UI (UnityEngine.UI, UnityEngine.Events, Canvas, CanvasGroup) and TextMesh Pro (TMPro):
// the components keep their values and fire their events when the host sets them. It draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        internal override UnityEventBase Copy() { var e = (UnityEvent)MemberwiseClone(); e.listeners = new List<UnityAction>(listeners); return e; }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
        internal override UnityEventBase Copy() { var e = (UnityEvent<T0>)MemberwiseClone(); e.listeners = new List<UnityAction<T0>>(listeners); return e; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public Material material;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font;
        public int fontSize = 14;
        public float lineSpacing = 1f;
        /// <summary>
        /// Always 1 in this stub, whereas Unity's Text takes it from the parent canvas's scale
        /// factor.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
            new TextGenerationSettings { generationExtents = extents, fontSize = fontSize, lineSpacing = lineSpacing, font = font };
    }

    /// <summary>The stand-in's font: glyphs are fontSize/2 wide (ideographs fontSize) and lines fontSize*1.15 high;
    /// a line wider than the extents' width wraps.</summary>
    public class TextGenerator
    {
        public float GetPreferredWidth(string s, TextGenerationSettings settings)
        {
            float widest = 0;
            foreach (var line in (s ?? "").Split('\n')) widest = Math.Max(widest, LineWidth(line, settings.fontSize));
            return widest;
        }
        public float GetPreferredHeight(string s, TextGenerationSettings settings)
        {
            float width = settings.generationExtents.x;
            int lines = 0;
            foreach (var line in (s ?? "").Split('\n'))
            {
                float w = LineWidth(line, settings.fontSize);
                // A line wider than the extents counts as ceil(width / extent) lines, no matter
                // where its spaces fall, whereas Unity's generator measures real glyphs and breaks
                // lines at spaces. For example, at fontSize 20 a ten-glyph Latin line is 100 wide,
                // so in 40-wide extents it counts as 3 lines, and the height is 3 * 20 * 1.15 =
                // 69.
                lines += width > 0 && w > width ? (int)Math.Ceiling(w / width) : 1;
            }
            return lines * settings.fontSize * 1.15f * settings.lineSpacing;
        }
        static float LineWidth(string line, int fontSize)
        {
            float w = 0;
            foreach (var ch in line) w += ch > 0x2E80 ? fontSize : fontSize * 0.5f;
            return w;
        }
    }
    public struct TextGenerationSettings
    {
        public Vector2 generationExtents;
        public int fontSize;
        public float lineSpacing;
        public Font font;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public Type type;
        public enum Type { Simple, Sliced, Tiled, Filled }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : Selectable
    {
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
        }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        public void SetValueWithoutNotify(float input) { var v = Mathf.Clamp(input, minValue, maxValue); current = wholeNumbers ? Mathf.Round(v) : v; }
    }

    public class InputField : Selectable
    {
        string value = "";
        public Graphic placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public string text
        {
            get => value;
            set
            {
                var v = value ?? "";
                if (v == this.value) return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>The user finished typing: the end-edit event fires.</summary>
        public void EndEdit() => onEndEdit.Invoke(value);
    }

}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public float fontSize = 36f;
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }
        public void SetText(string text) => this.text = text;
        public void SetText(System.Text.StringBuilder text) => this.text = text.ToString();
        /// <summary>
        /// Only a bare {0} is filled in, using the float's default ToString. TextMesh Pro also
        /// reads a decimal count such as {0:2}, which this stub leaves in the text as written.
        /// </summary>
        public void SetText(string format, float arg0) => text = format.Replace("{0}", arg0.ToString());
    }
    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
