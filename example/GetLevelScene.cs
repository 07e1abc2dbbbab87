// LytGetLevel: the level browser (LytGetLevelManager with its LytServerLevelCell prefab), the detail panel
// (inactive) with its ten LytDetailRating views, and the comment view (inactive) with its rating slider.
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        /// <summary>
        /// The Scene attribute lets Scenes.RegisterAll find this method and register it with
        /// SceneManager as the builder of "LytGetLevel".
        /// </summary>
        [Scene("LytGetLevel")]
        static void GetLevel()
        {
            var canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            var m = Obj("GetLevel", canvas.transform).AddComponent<LytGetLevelManager>();
            // Prefab runs this lambda on a new root object and passes the result through
            // Player.Asset, so the cell is not part of the scene and is only cloned.
            m.goCellPrefab = Prefab("Cell", go =>
            {
                var cell = go.AddComponent<LytServerLevelCell>();
                // Obj always adds a RectTransform, so GetComponent returns it rather than null.
                cell.rtDownloadCount = Obj("DownloadCount", go.transform).GetComponent<RectTransform>();
                cell.tDownloadCount = Add<Text>("Count", cell.rtDownloadCount);
                cell.rtRating = Obj("Rating", go.transform).GetComponent<RectTransform>();
                cell.tRating = Add<Text>("Value", cell.rtRating);
                cell.updateHint = Obj("UpdateHint", go.transform);
                Label("Text", cell.updateHint.transform, "有更新", "Update");
                // Wire runs after the fields set above, so it skips them because they are no
                // longer null; it only creates children for the cell's other fields.
                Wire(cell);
            });

            m.rtDetail = Obj("Detail", m.transform).GetComponent<RectTransform>();
            m.rtDetailContent = Obj("Content", m.rtDetail).GetComponent<RectTransform>();
            var content = m.rtDetailContent;
            m.iDetailImg = Add<Image>("Cover", content);
            m.tDetailTitle = Add<Text>("Title", content);
            m.tDetailDesigner = Add<Text>("Designer", content);
            m.tDetailArtist = Add<Text>("Artist", content);
            m.tDetailDifficulty = Add<Text>("Difficulty", content);
            m.tDetailDownloadProgress = Add<Text>("DownloadProgress", content);
            m.tDetailDownload = Label("Download", content, "下载", "Download").GetComponent<LytLocalizableText>();
            m.DetailRatingText = Add<Text>("Rating", content);
            m.CommentGroup = Obj("Ratings", content).AddComponent<CanvasGroup>();
            // The loop count comes from the manager's own DetailRatingViews array, which has to
            // exist already, because Wire(m) runs only further down.
            for (var i = 0; i < m.DetailRatingViews.Length; i++)
            {
                var view = Obj("Rating" + i, m.CommentGroup.transform).AddComponent<LytDetailRating>();
                view.UserTagRect = Obj("UserTag", view.transform).GetComponent<RectTransform>();
                view.UserTag = Add<Text>("Text", view.UserTagRect);
                view.UserTagBackground = Add<Image>("Background", view.UserTagRect);
                view.OnColor = Color.white;
                view.OffColor = Color.gray;
                // Wire returns the component it was given, so each view is stored in the array
                // only after its remaining fields are filled.
                m.DetailRatingViews[i] = Wire(view);
            }

            m.CommentView = Obj("CommentView", m.rtDetail);
            m.CommentRatingValue = Add<Text>("RatingValue", m.CommentView.transform);
            m.CommentRatingSlider = Add<Slider>("RatingSlider", m.CommentView.transform);
            // The range is 0 to 500 in whole steps; the listener ignores the value and passes the
            // slider, so the handler reads the value from the slider itself.
            m.CommentRatingSlider.minValue = 0;
            m.CommentRatingSlider.maxValue = 500;
            m.CommentRatingSlider.wholeNumbers = true;
            m.CommentRatingSlider.onValueChanged.AddListener(v => m.OnRatingSliderChanged(m.CommentRatingSlider));
            m.CommentContent = Add<InputField>("Comment", m.CommentView.transform);
            m.SubmitCommentButton = Add<Button>("Submit", m.CommentView.transform);
            m.SubmitCommentButton.onClick.AddListener(m.SubmitComment);

            // Wire runs late, so every field set above is kept; fields still null, such as
            // PageItemCount and Contest, are created here, and the next two lines depend on that.
            Wire(m);
            m.PageItemCount.text = "10";
            m.Contest.onValueChanged.AddListener(on => m.SwitchSource());
            // Both panels are hidden only after everything has been built and wired; CommentView
            // is a child of rtDetail, so it stays hidden with the detail panel.
            m.CommentView.SetActive(false);
            m.rtDetail.gameObject.SetActive(false);
        }
    }
}
