/*
 * Handles one grid cell for a server level: Initialize fills its labels from the level,
 * AssignCover takes ownership of a cover sprite and its texture, and Detail opens the manager's
 * detail panel for it. Download fetches a link to the level file and then streams the file into
 * the imported songs folder, writing the percentage to Progress each frame for the manager to
 * mirror. At most one download runs per cell.
 */
using System.Collections;
using System.IO;
using DoozyUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LytServerLevelCell : MonoBehaviour
{
    public Image iCover;
    public Sprite loading;
    public Text tTitle;
    public Text tDownloadCount;
    public Text tRating;
    public RectTransform rtDownloadCount;
    public RectTransform rtRating;
    public GameObject updateHint;
    public Text Progress;

    /// <summary>
    /// Public so the manager can replace it with the fuller level returned by rating requests.
    /// </summary>
    public LayestaLevelDto level;
    private Texture2D coverTex;
    private Sprite coverSprite;
    private Coroutine downloadCoroutine;

    public void Initialize(LayestaLevelDto level)
    {
        this.level = level;
        // Badge widths fit the text width plus 35 units of padding, at a fixed height of 50.
        rtDownloadCount.sizeDelta = new Vector2(tDownloadCount.CalculateWidth(level.DownloadCount.ToString()) + 35, 50f);
        rtRating.sizeDelta = new Vector2(tRating.CalculateWidth(level.Rating.ToString("f2")) + 35f, 50f);
        tDownloadCount.text = level.DownloadCount.ToString();
        tRating.text = level.Rating.ToString("f2");
        tTitle.text = level.Title;
        iCover.sprite = loading;
        // The previous cover belongs to this cell and is destroyed before the loading sprite takes
        // its place.
        if (coverTex != null)
        {
            Destroy(coverTex);
        }

        if (coverSprite != null)
        {
            Destroy(coverSprite);
        }

        string path = LayestaSystem.Instance.ImportedSongsFolderPath + $"/{level.Guid}.layesta";
        if (File.Exists(path))
        {
            // The update hint shows when the server's UpdateTime is later than the local file's
            // last-write ticks.
            var before = level.UpdateTime > new FileInfo(path).LastWriteTime.Ticks;
            updateHint.SetActive(before);
        }
        else
        {
            updateHint.SetActive(false);
        }
    }

    public void AssignCover(Sprite cover)
    {
        if (coverTex != null)
        {
            Destroy(coverTex);
        }
        if (coverSprite != null)
        {
            Destroy(coverSprite);
        }
        // The cell now owns the sprite and its texture; both are destroyed on the next assignment
        // or in OnDestroy.
        coverSprite = cover;
        coverTex = cover.texture;
        iCover.sprite = cover;
    }

    public void Detail()
    {
        LytGetLevelManager.Instance.ShowDetail(this);
    }

    void OnDestroy()
    {
        if (coverTex != null)
        {
            Destroy(coverTex);
        }
        if (coverSprite != null)
        {
            Destroy(coverSprite);
        }
    }

    public void Download()
    {
        // While a download is active, further presses return at once.
        if (downloadCoroutine != null)
        {
            // 我们让download协程能够连续执行
            return;
        }

        string path = LayestaSystem.Instance.ImportedSongsFolderPath + $"/{level.Guid}.layesta";
        if (File.Exists(path))
        {
            // An existing file is downloaded again only when the server copy is newer; otherwise a
            // toast says it is already there.
            var before = level.UpdateTime > new FileInfo(path).LastWriteTime.Ticks;
            if (!before)
            {
                LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["AlreadyDownload"]);
                return;
            }
        }
        downloadCoroutine = StartCoroutine(DownloadCoroutine());
    }


    IEnumerator DownloadCoroutine()
    {
        var web = new UnityWebRequest
        {
            downloadHandler = new DownloadHandlerBuffer(),
            url = $"https://layesta.example/auth/oss/download/layesta/{level.Guid}",
            method = UnityWebRequest.kHttpVerbGET,
        };
        web.SetRequestHeader("Authorization", $"Bearer {LayestaSystem.Instance.UserInfo.AccessToken}");
        yield return web.SendWebRequest();
        if (web.responseCode == 401)
        {
            LytGetLevelManager.Instance.TokenInvalid();
            downloadCoroutine = null;
            yield break;
        }
        if (!string.IsNullOrWhiteSpace(web.error))
        {
            Debug.Log(web.error);
            downloadCoroutine = null;
            yield break;
        }

        JObject r = JObject.Parse(web.downloadHandler.text);
        if (!r["Succeed"].Value<bool>())
        {
            string errorString = $"{(ErrorCode)r["ErrorCode"].Value<int>()}\n{r["Message"]}";
            Debug.Log(errorString);
            LytSceneUtility.Instance.Toast(errorString);
            downloadCoroutine = null;
            yield break;
        }

        // The first answer only gives a link; the file itself comes from that link in a second
        // request.
        string link = r["Uri"].Value<string>();
        var filePath = LayestaSystem.Instance.ImportedSongsFolderPath + $"/{level.Guid}.layesta";
        web = new UnityWebRequest
        {
            downloadHandler = new DownloadHandlerFile(filePath)
            {
                removeFileOnAbort = true
            },
            url = link,
            method = UnityWebRequest.kHttpVerbGET,
        };
        web.SetRequestHeader("User-Agent", LayestaSystem.Instance.UserInfo.Id);


        // Started without waiting so the loop can poll downloadProgress each frame; a progress of
        // 0.5 shows as 50.00%.
        web.SendWebRequest();
        while(!web.isDone)
        {
            Progress.text = (web.downloadProgress * 100).ToString("f2") + "%";
            yield return null;
        }
        Progress.text = "";

        if (!string.IsNullOrWhiteSpace(web.error))
        {
            Debug.Log(web.error);
            // A failed transfer removes whatever part was written.
            File.Delete(filePath);
            downloadCoroutine = null;
            yield break;
        }

        if (LytGetLevelManager.Instance.detailCell != null)
        {
            // When this cell's level is the one open in the detail panel, the panel is reopened so
            // the button label and ratings are refreshed.
            if (level == LytGetLevelManager.Instance.detailCell.level)
            {
                Detail();
            }
        }

        downloadCoroutine = null;
    }
}
