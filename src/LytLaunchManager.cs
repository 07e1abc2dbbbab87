/*
 * Shows the version at once, waits for the system to finish initializing, then after half a second
 * fades in the blurred image and shows the title and the touch prompt. Update then waits for a
 * touch or left click and loads the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using DoozyUI;
using Schwarzer;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LytLaunchManager : MonoBehaviour
{
    public Text Version;
    public Image Normal;
    public Image Blur;

    public UIElement Layesta;
    public UIElement TouchToStart;

    private bool touchToStartShown = false;
    IEnumerator Start()
    {
        Version.text = LayestaSystem.Instance.Version.ToString();
        while (!LayestaSystem.Instance.IsInitialized)
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(0.5f);
        yield return LytUIUtility.FadeInGraphic(0.5f, Blur);
        {
            Layesta.Show();
            TouchToStart.Show();
            touchToStartShown = true;
        }
    }

    private void Update()
    {
        if (touchToStartShown)
        {
            if (Input.touches.Length != 0 || Input.GetMouseButtonDown(0))
            {
                LytSceneUtility.Instance.LoadScene("LytMain");
                // Cleared so the main scene is requested only once.
                touchToStartShown = false;
            }
        }
    }
}
