/*
 * Shows one level rating in a reusable cell: user, score, comment, date, an optional user tag and
 * thumb counts, and lets the player thumb it up or down. Initialize fills the widgets from a
 * LevelRatingDto and keeps it in item, while Clean blanks the cell and hides the thumbs. Thumb
 * sends a request through ThumbCoroutine; once the server answers 200, the coroutine updates
 * item's counts locally and calls Initialize again to redraw.
 */
using Layesta.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LytDetailRating : MonoBehaviour
{
    public Text Username;
    public Text Rating;
    public Text Comment;
    public Text Date;
    public CanvasGroup ThumbsCanvas;
    public Image ThumbUpImage;
    public Image ThumbDownImage;
    public Text ThumbUpText;
    public Text ThumbDownText;

    public Color OnColor;
    public Color OffColor;

    public RectTransform CommentViewRect;

    public Text UserTag;
    public Image UserTagBackground;
    public RectTransform UserTagRect;

    /// <summary>
    /// The rating currently shown; null after Clean, and dereferenced by Thumb and ThumbCoroutine.
    /// </summary>
    [HideInInspector] public LevelRatingDto item;

    public void Initialize(LevelRatingDto rating)
    {
        item = rating;

        Username.text = rating.Username;
        // Score shown with two decimals, so 4.5 becomes 4.50.
        Rating.text = rating.Rating.ToString("f2");
        // RateTime is read as DateTime ticks.
        Date.text = new DateTime(rating.RateTime).ToString("yyyy.MM.dd HH:mm:ss");
        Comment.text = String.IsNullOrWhiteSpace(rating.Comment) ? LytLocalizationManager.Instance["EmptyRating"] : rating.Comment;
        // The comment view's height is sized to the displayed text, so the EmptyRating placeholder
        // is measured too.
        CommentViewRect.sizeDelta = new Vector2(0, Comment.CalculateHeight(Comment.text));

        ThumbsCanvas.interactable = true;
        ThumbsCanvas.alpha = 1f;

        // Only the thumb matching the user's own ThumbType is lit; None leaves both in OffColor.
        ThumbUpImage.color = item.ThumbType == ThumbType.Up ? OnColor : OffColor;
        ThumbDownImage.color = item.ThumbType == ThumbType.Down ? OnColor : OffColor;

        ThumbUpText.text = item.ThumbUps.ToString();
        ThumbDownText.text = item.ThumbDowns.ToString();

        if (!string.IsNullOrWhiteSpace(rating.UserTag))
        {
            UserTagRect.gameObject.SetActive(true);
            UserTagBackground.color = rating.UserTagColor;
            // The tag background is the measured text width plus 35 of padding, at a fixed height
            // of 50.
            UserTagRect.sizeDelta = new Vector2(UserTag.CalculateWidth(rating.UserTag) + 35, 50);
            UserTag.text = rating.UserTag;
        }
        else
        {
            UserTagRect.gameObject.SetActive(false);
        }
    }

    public void Clean()
    {
        item = null;

        Username.text = "";
        Rating.text = "";
        Date.text = "";
        Comment.text = "";

        // Thumbs are hidden and made non-interactive, so an emptied cell offers no thumb for a
        // null item.
        ThumbsCanvas.interactable = false;
        ThumbsCanvas.alpha = 0f;

        ThumbUpImage.color = OffColor;
        ThumbDownImage.color = OffColor;

        ThumbUpText.text = string.Empty;
        ThumbDownText.text = string.Empty;

        UserTagRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Casts the int to ThumbType for callers that supply a plain int.
    /// </summary>
    public void Thumb(int type)
    {
        Thumb((ThumbType)type);
    }

    public void Thumb(ThumbType type)
    {
        StartCoroutine(ThumbCoroutine(item.RatingGuid, type));
    }

    public IEnumerator ThumbCoroutine(string ratingGuid, ThumbType type)
    {
        // Buttons stay disabled while the request is in flight so repeated taps cannot queue
        // several requests; both exit paths below turn them back on.
        ThumbsCanvas.interactable = false;

        var token = LayestaSystem.Instance.UserInfo.AccessToken;

        // A GET to the thumb endpoint carrying the detail view's level Guid, this rating's Guid
        // and the ThumbType name, authorized with the user's bearer token.
        var web = new UnityWebRequest
        {
            downloadHandler = new DownloadHandlerBuffer(),
            url = $"https://levels.rhythm-service.example/layestalevel/thumb/{LytGetLevelManager.Instance.detailCell.level.Guid}/{ratingGuid}/{type}",
            method = UnityWebRequest.kHttpVerbGET
        };
        web.SetRequestHeader("Content-Type", "application/json; charset=utf-8");
        web.SetRequestHeader("Accept", "application/json; charset=utf-8");
        web.SetRequestHeader("Authorization", $"Bearer {token}");

        yield return web.SendWebRequest();

        // A transport error or any status other than 200 leaves item and the displayed counts
        // unchanged.
        if (!string.IsNullOrWhiteSpace(web.error) || web.responseCode != 200)
        {
            Debug.Log(web.error);
            ThumbsCanvas.interactable = true;
            yield break;
        }

        Debug.Log(web.downloadHandler.text);

        ThumbsCanvas.interactable = true;

        // The local counts act as a toggle: choosing the current thumb again clears it, and
        // choosing the opposite one moves the vote. Example: Ups 5, Downs 3, current Down;
        // pressing Up gives Ups 6, Downs 2, current Up, and pressing Up again gives Ups 5 and
        // None.
        switch (type)
        {
            case ThumbType.Up:
                if (item.ThumbType == ThumbType.Up)
                {
                    item.ThumbType = ThumbType.None;
                    item.ThumbUps--;
                }
                else
                {
                    if (item.ThumbType == ThumbType.Down)
                    {
                        item.ThumbDowns--;
                    }
                    item.ThumbType = ThumbType.Up;
                    item.ThumbUps++;
                }
                break;
            case ThumbType.Down:
                if (item.ThumbType == ThumbType.Down)
                {
                    item.ThumbType = ThumbType.None;
                    item.ThumbDowns--;
                }
                else
                {
                    if (item.ThumbType == ThumbType.Up)
                    {
                        item.ThumbUps--;
                    }
                    item.ThumbType = ThumbType.Down;
                    item.ThumbDowns++;
                }
                break;
        }

        // Redraws the whole cell from the updated item.
        Initialize(item);
    }
}

/// <summary>
/// One rating row; ThumbType is the current user's own thumb on it, and UserTagColor tints the tag
/// background.
/// </summary>
public class LevelRatingDto
{
    public string Username { get; set; }
    public float Rating { get; set; }
    public string Comment { get; set; }
    public long RateTime { get; set; }

    public string RatingGuid { get; set; }
    public int ThumbUps { get; set; }
    public int ThumbDowns { get; set; }
    public ThumbType ThumbType { get; set; }

    public bool Top { get; set; }

    public string UserTag { get; set; }
    public Color UserTagColor { get; set; }
}
