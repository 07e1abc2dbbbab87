/*
 * Insets its RectTransform every frame by the Notch margins so it fills only the safe area.
 * Notch.Instance must exist by Start.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class NotchComponent : MonoBehaviour
{
    private RectTransform rect;
    private Notch notch;
    void Awake()
    {
        rect = GetComponent<RectTransform>();
    }
    void Start()
    {
        notch = Notch.Instance;
    }
    void Update()
    {
        rect.offsetMax = new Vector2(-notch.Right, -notch.Top);
        rect.offsetMin = new Vector2(notch.Left, notch.Bottom);
    }
}
