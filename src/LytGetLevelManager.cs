/*
 * Browses the server's level list, pages and sorts it into a grid of cells, loads cached or
 * fetched covers, and shows a detail panel with paged ratings and a comment form. Refresh stops
 * any running RefreshCoroutine and starts a new one. That coroutine fetches the list only on
 * reload or when none is held, sorts it by currentSortMode, fills one cell per entry of the
 * current page, and then loads covers one per frame. The paging, sort and source buttons change
 * pageIndex, pageItemCount, currentSortMode or levelSource and then go through Refresh. Opening a
 * cell sets detailCell, which the download, ratings and comment methods read; CloseDetail clears
 * it and stops the ratings request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LytGetLevelManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake only after the access check passes, so cells reach the manager through it once
    /// this scene is allowed to run.
    /// </summary>
    public static LytGetLevelManager Instance { get; private set; }

    /// <summary>
    /// Last path segment of the list request; SwitchSource toggles it between "all" and "contest".
    /// </summary>
    private string levelSource = "all";

    public RectTransform rtSongs;
    public GameObject goCellPrefab;
    public RectTransform rtDetail;
    public RectTransform rtDetailContent;
    public Image iDetailImg;
    public Text tDetailTitle;
    public Text tDetailDesigner;
    public Text tDetailArtist;
    public Text tDetailDifficulty;
    public Text tDetailDownloadProgress;
    public Text tSortMode;
    public Text PageDisplay;
    public LytLocalizableText tDetailDownload;
    public Toggle Contest;
    /// <summary>
    /// Full level list for the current source, null until the first successful fetch; the paging,
    /// page-display and sort methods return early while it is null.
    /// </summary>
    private List<LayestaLevelDto> levellist;
    /// <summary>
    /// Cells for the current page, in the same order as that page's slice of levellist; PrepareCell
    /// grows or shrinks it to the slice length.
    /// </summary>
    private List<LytServerLevelCell> cells = new List<LytServerLevelCell>();
    private Coroutine cRefresh;
    private SortMode currentSortMode;
    public Text PageItemCount;
    private int pageIndex;
    /// <summary>
    /// Entries per page; PageCount cycles it through 10, 20, 40 and 80, then back to 10.
    /// </summary>
    private int pageItemCount = 10;
    [HideInInspector] public LytServerLevelCell detailCell;
    public Text DetailRatingText;
    public CanvasGroup CommentGroup;
    /// <summary>
    /// Ten rating views, one per entry of a ratings page; ShowRatings writes up to ten of them.
    /// </summary>
    public LytDetailRating[] DetailRatingViews = new LytDetailRating[10];
    private Coroutine getRatingsCoroutine;
    private int commentPageIndex;
    public Text CommentRatingValue;
    public Slider CommentRatingSlider;
    public InputField CommentContent;
    public GameObject CommentView;
    public Button SubmitCommentButton;

    private void Awake()
    {
        // Without access the scene is left at once, and Instance and the cover folder are not set
        // up.
        if (!LayestaSystem.Instance.AccessGranted)
        {
            GoBack();
            return;
        }
        Instance = this;
        // The cover cache folder must exist before a file download handler writes covers into it.
        if (!Directory.Exists(CoverTempPath))
        {
            Directory.CreateDirectory(CoverTempPath);
        }
    }

    public string CoverTempPath => LayestaSystem.Instance.TempFolderPath + "/Cover";

    public void PageDown()
    {
        if (levellist == null)
        {
            return;
        }
        // Stepping below the first page clamps back to zero and returns without redrawing.
        pageIndex--;
        if (pageIndex < 0)
        {
            pageIndex = 0;
            return;
        }
        Refresh(false);
    }

    public void PageUp()
    {
        if (levellist == null)
        {
            return;
        }
        pageIndex++;
        // The last page index is (Count - 1) / pageItemCount. With 25 levels at 10 per page that
        // is 24 / 10 = 2, so pages run 0 to 2 and a step past 2 is undone without a refresh.
        if (pageIndex > (levellist.Count - 1) / pageItemCount)
        {
            pageIndex = (levellist.Count - 1) / pageItemCount;
            return;
        }
        Refresh(false);
    }

    public void PageCount()
    {
        pageIndex = 0;
        // Doubling from 80 gives 160, which is over 100, so the size wraps to 10; pageIndex is
        // reset first because the old page may not exist at the new size.
        pageItemCount *= 2;
        if (pageItemCount > 100)
        {
            pageItemCount = 10;
        }
        PageItemCount.text = pageItemCount.ToString();
        Refresh(false);
    }

    public void UpdatePageDisplay()
    {
        if (levellist == null)
        {
            return;
        }
        // Shows a one-based page over the page count: 25 levels at 10 per page give "1 / 3", and
        // an empty list gives "1 / 1" because (0 - 1) / 10 truncates to 0.
        PageDisplay.text = $"{(pageIndex+1)} / {(levellist.Count-1)/pageItemCount+1}";
    }

    public void SwitchSource()
    {
        pageIndex = 0;
        if (levelSource == "all")
        {
            levelSource = "contest";
            // Switching to the contest list forces rating order; switching back to all keeps
            // whichever sort mode is current.
            currentSortMode = SortMode.Rating;
            tSortMode.text = LytLocalizationManager.Instance[$"SortMode_{(int)currentSortMode}"];
        }
        else
        {
            levelSource = "all";
        }
        // A reload is forced because the other source needs a new list request.
        Refresh(true);
    }

    void Start()
    {
        tSortMode.text = LytLocalizationManager.Instance[$"SortMode_{(int)currentSortMode}"];
        Refresh();
    }

    public void PrepareCell(int until = 0)
    {
        // Cleared because the cell it points at may be destroyed below.
        detailCell = null;
        // Removes cells from the end until only until remain, then instantiates new ones under
        // rtSongs to reach that count; until 0 empties the grid.
        while (cells.Count > until)
        {
            var last = cells.Last();
            Destroy(last.gameObject);
            cells.Remove(last);
        }

        while (cells.Count < until)
        {
            var go = Instantiate(goCellPrefab, rtSongs);
            var cell = go.GetComponent<LytServerLevelCell>();
            cells.Add(cell);
        }
    }

    public void TokenInvalid()
    {
        // Replaces the user info with a fresh empty object so the rejected token is dropped before
        // returning to the main scene.
        LayestaSystem.Instance.UserInfo = new FanmadeServerUserInfo();
        LytSceneUtility.Instance.LoadScene("LytMain");
        LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["ReLogin"]);
    }

    public void Refresh(bool reload = true)
    {
        // The detail panel points at a cell that the redraw may reuse or destroy, so it is closed
        // first.
        CloseDetail();
        // Only one refresh runs at a time; stopping the old run keeps it from filling cells or
        // covers after the new one starts.
        if (cRefresh != null)
        {
            StopCoroutine(cRefresh);
        }

        cRefresh = StartCoroutine(RefreshCoroutine(reload));
        // On a first load levellist is still null here, so nothing is shown until the coroutine
        // calls UpdatePageDisplay itself.
        UpdatePageDisplay();
    }

    IEnumerator RefreshCoroutine(bool reload)
    {
        string accessToken = LayestaSystem.Instance.UserInfo.AccessToken;

        // Paging and sorting reuse the held list; only a reload or the first call asks the server.
        if (reload || levellist == null)
        {
            // 列表
            {
                var web = new UnityWebRequest
                {
                    downloadHandler = new DownloadHandlerBuffer(),
                    url = $"https://layesta.example/layestalevel/list/{levelSource}",
                    method = UnityWebRequest.kHttpVerbGET,
                };
                web.SetRequestHeader("Authorization", $"Bearer {accessToken}");
                yield return web.SendWebRequest();
                // A 401 means the stored token was rejected, so the user is sent to log in again.
                if (web.responseCode == 401)
                {
                    cRefresh = null;
                    TokenInvalid();
                    yield break;
                }
                if (!string.IsNullOrWhiteSpace(web.error))
                {
                    cRefresh = null;
                    Debug.Log(web.error);
                    yield break;
                }
                string r = web.downloadHandler.text;
                var j = JObject.Parse(r);
                // The body carries its own Succeed flag; on failure ErrorCode is cast to the
                // ErrorCode enum so its name is shown together with Message.
                if (!j["Succeed"].Value<bool>())
                {
                    cRefresh = null;
                    string errorString = $"{(ErrorCode)j["ErrorCode"].Value<int>()}\n{j["Message"]}";
                    Debug.Log(errorString);
                    LytSceneUtility.Instance.Toast(errorString);
                    yield break;
                }

                levellist = j["Levels"].ToObject<List<LayestaLevelDto>>();
            }
        }

        // Sorting happens in place on the held list before each page slice is taken. Download,
        // TimeR and Rating put the highest value first, Time puts the oldest first, and Alphabet
        // orders by Title.
        switch (currentSortMode)
        {
            case SortMode.Download:
                levellist.Sort((a, b) => b.DownloadCount.CompareTo(a.DownloadCount));
                break;
            case SortMode.Alphabet:
                levellist.Sort((a, b) => a.Title.CompareTo(b.Title));
                break;
            case SortMode.Time:
                levellist.Sort((a, b) => a.CreateTime.CompareTo(b.CreateTime));
                break;
            case SortMode.TimeR:
                levellist.Sort((a, b) => b.CreateTime.CompareTo(a.CreateTime));
                break;
            case SortMode.Rating:
                levellist.Sort((a, b) => b.Rating.CompareTo(a.Rating));
                break;
        }

        // cells
        List<LayestaLevelDto> Batch = levellist.Skip(pageItemCount * pageIndex).Take(pageItemCount).ToList();
        // The page slice skips pageItemCount * pageIndex entries and takes up to pageItemCount;
        // page 2 at 10 per page of a 25-level list gives 5 cells.
        PrepareCell(Batch.Count);
        UpdatePageDisplay();
        for (var i = 0; i < Batch.Count; i++)
        {
            var dto = Batch[i];
            cells[i].Initialize(dto);
        }

        // Grid height assumes four cells per row at 370 units each plus 10; 9 cells give ceil(9 /
        // 4) = 3 rows, so 10 + 1110 = 1120.
        rtSongs.sizeDelta = new Vector2(0, 10 + 370 * Mathf.CeilToInt(cells.Count / 4f));

        // cover
        foreach (var cell in cells)
        {
            // 先请求cover的url
            string coverGuid = cell.level.Guid;
            // Covers are cached per level Guid in the temp cover folder.
            string coverPath = $"{CoverTempPath}/{coverGuid}.jpg";
            UnityWebRequest web;
            // A cover is fetched only when no cached file exists or the file is 2048 bytes or
            // smaller; otherwise the cached file is loaded straight away.
            if (!File.Exists(coverPath) || new FileInfo(coverPath).Length <= 2048)
            {
                {
                    web = new UnityWebRequest
                    {
                        downloadHandler = new DownloadHandlerBuffer(),
                        url = $"https://layesta.example/auth/oss/download/cover/{coverGuid}",
                        method = UnityWebRequest.kHttpVerbGET,
                    };
                    web.SetRequestHeader("Authorization", $"Bearer {accessToken}");
                    yield return web.SendWebRequest();
                    if (web.responseCode == 401)
                    {
                        TokenInvalid();
                        yield break;
                    }
                    if (!string.IsNullOrWhiteSpace(web.error))
                    {
                        Debug.Log(web.error);
                    }
                    string r = web.downloadHandler.text;
                    JObject j;
                    try
                    {
                        j = JObject.Parse(r);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        // An answer that does not parse skips this cell's cover and moves on to
                        // the next cell.
                        continue;
                    }
                    if (!j["Succeed"].Value<bool>())
                    {
                        LytSceneUtility.Instance.Toast($"{(ErrorCode)j["ErrorCode"].Value<int>()}");
                        continue;
                    }

                    // The first request only returns where the image lives; the second writes that
                    // image directly into the cache file.
                    string link = j["Uri"].Value<string>();
                    // 再请求真正的cover的内容
                    web = new UnityWebRequest
                    {
                        downloadHandler = new DownloadHandlerFile(coverPath)
                        {
                            removeFileOnAbort = true
                        },
                        url = link,
                        method = UnityWebRequest.kHttpVerbGET,
                    };
                    web.SetRequestHeader("User-Agent", LayestaSystem.Instance.UserInfo.Id);
                    yield return web.SendWebRequest();
                    if (!string.IsNullOrWhiteSpace(web.error))
                    {
                        Debug.Log(web.error);
                    }
                }
            }


            // Loading runs for both fresh and cached files; LoadImage resizes the 1x1 texture to
            // the image's real size.
            try
            {
                Texture2D tex = new Texture2D(1, 1);
                if (!tex.LoadImage(File.ReadAllBytes(coverPath)))
                {
                    throw new InvalidDataException("Corrupted Cover");
                }

                Sprite sprite =
                    Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                cell.AssignCover(sprite);   
            }
            catch (Exception e)
            {
                // A file that fails to load is deleted so the next refresh fetches it again
                // instead of reusing it.
                File.Delete(coverPath);
                Debug.Log(e);   
            }
            
            // Waits one frame after each cover so image decoding is spread over frames.
            yield return null;
        }

        cRefresh = null;
    }

    public void SortCells()
    {
        if (levellist == null)
        {
            return;
        }
        // The sort button only acts once a list is held; it advances the mode and redraws from the
        // held list without a new request.
        SwapSortMode();
        Refresh(false);
    }

    public void SwapSortMode()
    {
        // Cycles through five modes by their integer value, wrapping from 4 back to 0.
        currentSortMode = (SortMode) (((int) currentSortMode + 1) % 5);
        tSortMode.text = LytLocalizationManager.Instance[$"SortMode_{(int)currentSortMode}"];
    }

    public void GoBack()
    {
        LayestaSystem.Instance.RebuildSongDatabase();
        // The scene load waits until the system reports it is initialized again after the rebuild.
        LytSceneUtility.Instance.LoadScene(LytSceneUtility.Instance.LastScene, preWait: () => LayestaSystem.Instance.IsInitialized);
    }

    private void Update()
    {
        // Copies the open cell's progress text every frame so the detail view mirrors a download
        // running in that cell.
        if (rtDetail.gameObject.activeInHierarchy)
        {
            if (detailCell != null)
            {
                tDetailDownloadProgress.text = detailCell.Progress.text;
            }
        }
    }

    public void Download()
    {
        // Does nothing when no cell is open.
        detailCell?.Download();
    }

    public void ShowDetail(LytServerLevelCell cell, bool getRatings = true)
    {
        rtDetail.gameObject.SetActive(true);
        detailCell = cell;
        tDetailDownloadProgress.text = "";
        iDetailImg.sprite = cell.iCover.sprite;
        tDetailTitle.text = cell.level.Title;
        tDetailDesigner.text = cell.level.Designer;
        tDetailArtist.text = cell.level.SongArtist;
        tDetailDifficulty.text = cell.level.Difficulties;
        string path = LayestaSystem.Instance.ImportedSongsFolderPath + $"/{detailCell.level.Guid}.layesta";
        if (File.Exists(path))
        {
            // The server's UpdateTime is compared with the local file's last-write ticks; a later
            // server time labels the button as an update.
            var before = cell.level.UpdateTime > new FileInfo(path).LastWriteTime.Ticks;
            tDetailDownload.localizations[0].Text = before ? "更新" : "下载";
            tDetailDownload.localizations[1].Text = before ? "Update": "Download";
            tDetailDownload.Refresh();
        }
        else
        {
            tDetailDownload.localizations[0].Text = "下载";
            tDetailDownload.localizations[1].Text = "Download";
            tDetailDownload.Refresh();
        }

        // A rating of exactly 0 shows a placeholder instead of 0.00.
        DetailRatingText.text = (cell.level.Rating == 0f) ? "-.-- / 5" : (cell.level.Rating.ToString("f2") + " / 5");
        commentPageIndex = 0;
        // When getRatings is false, the level already held by the cell is drawn as is, without a
        // request.
        if (getRatings)
        {
            getRatingsCoroutine = StartCoroutine(GetRatingsCoroutine());
        }
        else
        {
            ShowRatings();
        }
    }

    public IEnumerator GetRatingsCoroutine()
    {
        // The comment area stays hidden and inert until the ratings arrive, then fades in over 0.4
        // seconds.
        CommentGroup.interactable = false;
        CommentGroup.alpha = 0;
        string accessToken = LayestaSystem.Instance.UserInfo.AccessToken;

            var web = new UnityWebRequest
            {
                downloadHandler = new DownloadHandlerBuffer(),
                url = $"https://layesta.example/layestalevel/comment/{detailCell.level.Guid}",
                method = UnityWebRequest.kHttpVerbGET,
            };
            web.SetRequestHeader("Authorization", $"Bearer {accessToken}");
            yield return web.SendWebRequest();
            if (!string.IsNullOrWhiteSpace(web.error) || web.responseCode != 200)
            {
                Debug.Log(web.error);
                yield break;
            }

            var r = JsonConvert.DeserializeObject<LayestaLevelResponse>(web.downloadHandler.text);
            if (!r.Succeed)
            {
                yield break;
            }
            // The returned level replaces the cell's copy, so later detail, paging and comment
            // calls see its Ratings list.
            detailCell.level = r.Level;
            // Entries are ordered by Top first, then by thumb-ups counted only from 5 up, then
            // newest RateTime first. For example, 7 against 3 compares 7 with 0, so 7 leads; 3
            // against 4 compares 0 with 0 and falls through to time.
            detailCell.level.Ratings.Sort((a, b) =>
            {
                int comparision = b.Top.CompareTo(a.Top);
                if (comparision != 0)
                {
                    return comparision;
                }

                comparision = (b.ThumbUps >= 5 ? b.ThumbUps : 0).CompareTo(a.ThumbUps >= 5 ? a.ThumbUps : 0);
                if (comparision != 0)
                {
                    return comparision;
                }
                return b.RateTime.CompareTo(a.RateTime);
            });
            commentPageIndex = 0;
            ShowRatings();
            CommentGroup.interactable = true;
            CommentGroup.DOFade(1f, 0.4f);
            getRatingsCoroutine = null;

    }

    public void ShowRatings()
    {
        // Ratings stays null until a ratings or comment response fills it; the paging methods
        // below stop early in the same case.
        if (detailCell.level.Ratings == null)
        {
            return;
        }
        DetailRatingText.text = $"{detailCell.level.Rating:f2} / 5";
        // Every view is cleaned before the slice is written, so a short last page leaves the
        // remaining views empty.
        var Batch = detailCell.level.Ratings.Skip(10 * commentPageIndex).Take(10).ToList();
        foreach (var  dr in DetailRatingViews)
        {
            dr.Clean();
        }

        for (var i = 0; i < Batch.Count; i++)
        {
            DetailRatingViews[i].Initialize(Batch[i]);
        }
    }

    public void RatingsNextPage()
    {
        if (detailCell.level.Ratings == null)
        {
            return;
        }
        // The scroll position resets to the top on any page turn.
        rtDetailContent.localPosition = new Vector3(0,0,0);
        commentPageIndex++;
        // With 23 ratings the last page index is 22 / 10 = 2; stepping past it clamps back and
        // skips the redraw.
        if (commentPageIndex > (detailCell.level.Ratings.Count-1)/10)
        {
            commentPageIndex =(detailCell.level.Ratings.Count-1)/10;
            return;
        }
        ShowRatings();
    }

    public void RatingsPrevPage()
    {
        if (detailCell.level.Ratings == null)
        {
            return;
        }
        rtDetailContent.localPosition = new Vector3(0,0,0);
        commentPageIndex--;
        if (commentPageIndex < 0)
        {
            commentPageIndex = 0;
            return;
        }
        ShowRatings();
    }

    public void RatingsRefresh()
    {
        commentPageIndex = 0;
        // Stops a request already running so only one answer writes the list.
        if (getRatingsCoroutine != null)
        {
            StopCoroutine(getRatingsCoroutine);
        }
        getRatingsCoroutine = StartCoroutine(GetRatingsCoroutine());
    }

    public void CloseDetail()
    {
        // Clearing detailCell stops Download and the progress mirror in Update from acting on a
        // cell.
        detailCell = null;
        rtDetail.gameObject.SetActive(false);
        if (getRatingsCoroutine != null)
        {
            StopCoroutine(getRatingsCoroutine);
            getRatingsCoroutine = null;
        }

        CloseComment();
    }

    public void OnRatingSliderChanged(Slider s)
    {
        // Slider values are hundredths of a rating, so 400 displays as 4.00.
        CommentRatingValue.text = (s.value / 100).ToString("f2");
    }

    public void LeaveComment()
    {
        CommentView.SetActive(true);
        // Expects Ratings to be filled already. The user's own earlier entry, found by Username,
        // preloads the slider and text; otherwise the slider starts at 400 (4.00) with an empty
        // comment.
        var my = detailCell.level.Ratings.Find(b => b.Username == LayestaSystem.Instance.UserInfo.Username);
        CommentRatingSlider.value = my == null ? 400 : my.Rating * 100;
        CommentRatingValue.text = (CommentRatingSlider.value / 100).ToString("f2");
        CommentContent.text = my == null ? "" : my.Comment;
        SubmitCommentButton.interactable = true;
    }

    public void CloseComment()
    {
        CommentView.SetActive(false);
    }

    public void SubmitComment()
    {
        StartCoroutine(SubmitCommentCoroutine());
    }

    public IEnumerator SubmitCommentCoroutine()
    {
        // The button is disabled for the request and turned back on after both failure and
        // success.
        SubmitCommentButton.interactable = false;
        string accessToken = LayestaSystem.Instance.UserInfo.AccessToken;

        // The body is the LevelRatingRequest as UTF-8 JSON, with the slider value divided back by
        // 100.
        var web = new UnityWebRequest
        {
            downloadHandler = new DownloadHandlerBuffer(),
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new LevelRatingRequest
            {
                Comment = CommentContent.text,
                LevelGuid = detailCell.level.Guid,
                Rating = CommentRatingSlider.value / 100
            }))),
            url = "https://layesta.example/layestalevel/comment",
            method = UnityWebRequest.kHttpVerbPOST
        };
        web.SetRequestHeader("Content-Type", "application/json; charset=utf-8");
        web.SetRequestHeader("Accept", "application/json; charset=utf-8");
        web.SetRequestHeader("Authorization", $"Bearer {accessToken}");
        yield return web.SendWebRequest();
        if (!string.IsNullOrWhiteSpace(web.error) || web.responseCode != 200)
        {
            Debug.Log(web.error);
            SubmitCommentButton.interactable = true;
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["CommentFailed"]);
            yield break;
        }

        var r = JsonConvert.DeserializeObject<LayestaLevelResponse>(web.downloadHandler.text);
        if (!r.Succeed)
        {
            Debug.Log(r.ErrorCode);
            Debug.Log(r.Message);
            SubmitCommentButton.interactable = true;
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["CommentFailed"]);
            yield break;
        }
        SubmitCommentButton.interactable = true;
        // The response level replaces the cell's copy, and its ratings are sorted newest first
        // only, not by the pinned and thumb-up order. The panel is then redrawn without another
        // request.
        detailCell.level = r.Level;
        detailCell.level.Ratings.Sort((a, b) => b.RateTime.CompareTo(a.RateTime));
        commentPageIndex = 0;
        ShowDetail(detailCell, false);
        CommentView.SetActive(false);
    }
}
