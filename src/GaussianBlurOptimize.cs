/*
 * Switches two shared UI materials between their blur shaders and a plain sprite shader, following
 * a saved preference, at startup or whenever Set is called.
 */
using UnityEngine;

public class GaussianBlurOptimize : MonoBehaviour
{
    public Material Blur;
    public Material BlurHQ;

    public Shader Sprite;

    public Shader BlurS;
    public Shader BlurHQS;

    public static GaussianBlurOptimize Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        this.Set();
    }

    public void Set()
    {
        // Any stored value other than 1 counts as off, including the default 0 when the key is
        // missing, so both materials then use Sprite.
        var useBlur = PlayerPrefs.GetInt("UseUIBlur", 0) == 1;
        Blur.shader = useBlur ? BlurS : Sprite;
        BlurHQ.shader = useBlur ? BlurHQS : Sprite;
    }
}
