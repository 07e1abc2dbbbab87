/*
 * Measures the size a string would take in a Text, with that Text's font, size and width.
 * Declared in UnityEngine.UI so that the callers, which import that namespace, find it.
 */
namespace UnityEngine.UI
{
    public static class TextExtensions
    {
        public static float CalculateHeight(this Text text, string content)
        {
            TextGenerationSettings settings = text.GetGenerationSettings(new Vector2(text.rectTransform.rect.width, 0f));
            return text.cachedTextGeneratorForLayout.GetPreferredHeight(content, settings) / text.pixelsPerUnit;
        }

        public static float CalculateWidth(this Text text, string content)
        {
            TextGenerationSettings settings = text.GetGenerationSettings(Vector2.zero);
            return text.cachedTextGeneratorForLayout.GetPreferredWidth(content, settings) / text.pixelsPerUnit;
        }
    }
}
