/*
 * Measures the screen's unsafe margins each frame from Screen.safeArea into Left, Right, Top and
 * Bottom, in pixels.
 */
using UnityEngine;

/// <summary>
/// Notch measurements for adapting to different screen sizes and shapes.
/// </summary>
public class Notch : MonoBehaviour
{
    public static Notch Instance
    {
        get;
        private set;
    }
    public float Left;
    public float Right;
    public float Top;
    public float Bottom;
    void Awake()
    {
        Instance = this;
    }
    void Update()
    {
        RecalculateSafeArea();
    }
    public void RecalculateSafeArea()
    {
        Rect safeArea = Screen.safeArea;
        Left = safeArea.x;
        Right = Screen.width - safeArea.x - safeArea.width;
        // Safe-area y counts up from the bottom; e.g. height 1080, y 0 and safe height 1000 give
        // Top 80.
        Top = Screen.height - safeArea.height - safeArea.y;
        Bottom = safeArea.y;
    }
}
