/*
 * Shows an on-screen debug log in a UI Text. The static Instance is only set once Start has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class LytDebugManager : MonoBehaviour
{
    private static LytDebugManager instance;
    public static LytDebugManager Instance => instance;
    public Text DebugText;
    public string Message { get => DebugText.text; set => DebugText.text = value; }

    void Start()
    {
        instance = this;
    }

    public void LogLine(string Message)
    {
        // Prepends, so the newest line is on top. Beyond 200 characters only the first 200 are
        // kept, which drops the oldest text.
        this.Message = Message + '\n' + this.Message;
        if (this.Message.Length > 200)
        {
            this.Message = this.Message.Substring(0, 200);
        }
    }
}
