/*
 * Fetches a remote billboard asset bundle once per app session and shows it inside a UI viewport.
 * Start launches the FetchBillboard coroutine. It asks the server whether the stored version is
 * current, then either downloads and caches a new bundle or reuses the cached file. It then
 * instantiates the bundle's prefab under Viewport and activates Billboard. The static shown flag
 * and the HideBillboard and BillboardVersion PlayerPrefs keys carry state across instances and
 * launches, and Close or CloseAndStopShowing end the display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class BillboardResponse : OSSAuthResponse
{
    /// <summary>
    /// Version is stored as BillboardVersion after a successful show and sent back on the next
    /// request; Crc32 is passed to the bundle loader to check the bytes.
    /// </summary>
    public long Version;
    public uint Crc32;
}

public class LayestaBillboard : MonoBehaviour
{
    public string BillboardPath => Path.Combine(Application.persistentDataPath, "billboard.assetbundle");
    public GameObject Billboard;
    public RectTransform Viewport;
    public Font TextFont;
    
    void Start()
    {
        // shown is static, so once any instance has finished, failed or been closed, later
        // instances in the same session fetch nothing.
        if (shown)
            return;

        if (fetch != null)
            return;

        fetch = StartCoroutine(FetchBillboard());
    }

    static bool shown;

    Coroutine fetch;
    AssetBundle ab;
    GameObject content;

    IEnumerator FetchBillboard()
    {
        // The platform name picks the server path and is sent as User-Agent on the bundle
        // download; anything other than iOS or Android counts as windows.
        var platform = "windows";
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                platform = "ios";
                break;
            case RuntimePlatform.Android:
                platform = "android";
                break;
        }

        var buffer = new DownloadHandlerBuffer();
        var web = new UnityWebRequest("https://billboard.example/billboard/" + platform + "/" + PlayerPrefs.GetString("BillboardVersion", "0"), "GET")
        {
            disposeDownloadHandlerOnDispose = true,
            downloadHandler = buffer
        };
        yield return web.SendWebRequest();
        if (!string.IsNullOrWhiteSpace(web.error))
        {
            shown = true;
            Debug.Log(web.error);
            web.Dispose();
            yield break;
        }

        var response = JsonConvert.DeserializeObject<BillboardResponse>(web.downloadHandler.text);
        web.Dispose();

        if (!response.Succeed)
        {
            shown = true;
            Debug.Log(response.ErrorCode);
            yield break;
        }

        byte[] buff = null;
        if (response.ErrorCode == ErrorCode.NotSet && !string.IsNullOrWhiteSpace(response.Uri)) //是新版本
        {
            buffer = new DownloadHandlerBuffer();
            web = new UnityWebRequest(response.Uri, "GET")
            {
                disposeDownloadHandlerOnDispose = true,
                downloadHandler = buffer
            };
            web.SetRequestHeader("User-Agent", platform);
            yield return web.SendWebRequest();
            if (!string.IsNullOrWhiteSpace(web.error))
            {
                shown = true;
                Debug.Log(web.error);
                web.Dispose();
                yield break;
            }

            buff = buffer.data;
            File.WriteAllBytes(BillboardPath, buffer.data);
            web.Dispose();
            // A fresh download clears an earlier stop-showing choice, so a new billboard appears
            // even if the user hid the previous one.
            PlayerPrefs.SetInt("HideBillboard", 0);
        }
        else if (response.ErrorCode == ErrorCode.BillboardUpToDate && File.Exists(BillboardPath))
        {
            // The cached file is used only when the server reports the stored version as current;
            // any other reply leaves buff null and ends below.
            buff = File.ReadAllBytes(BillboardPath);
        }

        if (buff == null)
        {
            shown = true;
            Debug.Log("billboard not exist");
            yield break;
        }

        // A hide choice stays in force for the cached bundle until the server sends a new version
        // and the branch above resets it.
        if (PlayerPrefs.GetInt("HideBillboard", 0) == 1)
        {
            shown = true;
            Debug.Log("billboard up-to-date, hidden");
            yield break;
        }

        var abreq = AssetBundle.LoadFromMemoryAsync(buff, response.Crc32);
        yield return abreq;
        ab = abreq.assetBundle;

        if (ab != null)
        {
            var content = ab.LoadAsset<GameObject>("billboard");
            //Destroy other content
            while (Viewport.childCount != 0)
            {
                Destroy(Viewport.GetChild(0).gameObject);
                yield return null;
            }
            this.content = Instantiate(content, Viewport);

            foreach (var text in this.content.GetComponentsInChildren<Text>())
            {
                text.font = TextFont;
            }

            // The version is saved only after the prefab is shown, so a failed bundle load asks
            // for the old version again next launch.
            PlayerPrefs.SetString("BillboardVersion", response.Version.ToString());
            Billboard.SetActive(true);
        }

        fetch = null;
    }

    public void Close()
    {
        ab?.Unload(true);
        if (content != null)
            Destroy(content);

        Billboard.SetActive(false);
        shown = true;
    }

    public void CloseAndStopShowing()
    {
        ab?.Unload(true);
        if (content != null)
            Destroy(content);

        Billboard.SetActive(false);
        shown = true;
        // Persisted choice read at the next launch; it suppresses the cached billboard until a new
        // download resets it to 0.
        PlayerPrefs.SetInt("HideBillboard", 1);
    }
}
