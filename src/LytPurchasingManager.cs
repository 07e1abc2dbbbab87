/*
 * On Start, stores this component as the static instance, then immediately destroys the component.
 */
using UnityEngine;

public class LytPurchasingManager : MonoBehaviour
{
    private static LytPurchasingManager instance;

    public static LytPurchasingManager Instance => instance;

    private void Start()
    {
        instance = this;
        Destroy(this);
    }
}
