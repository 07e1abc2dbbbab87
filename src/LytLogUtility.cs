/*
 * Forwards messages to Unity's debug log. The static Instance exists only after Start has run.
 */
using Layesta;
using UnityEngine;

public class LytLogUtility : MonoBehaviour
{
    private static LytLogUtility instance;
    public static LytLogUtility Instance => instance;
    void Start()
    {
        instance = this;
    }

    public void Log(string message)
    {
        Debug.Log(message);
    }
}
