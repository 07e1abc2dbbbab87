/*
 * Fills the result screen from LayestaSystem's stored result and gameplay info, then saves the
 * best score and best accuracy for each song and difficulty in LytDatabase and colours the score
 * for a clean run. The buttons either load the tuner scene again or return to the main scene.
 * ReturnToSelecting clears ResultInfo, so a later Start with no result goes straight back to the
 * main scene. Back uses the static shown flag to show the Support element once before it leaves.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LytResultDisplayer : MonoBehaviour
{
    public Image Background;
    public Text Songname;
    public Text Score;
    public Text Accuracy;
    public Text MaxCombo;
    public Text Perfects;
    public Text Goods;
    public Text Fails;
    public Text AverageDelay;
    public Text Difficulty;
    public Color AllPerfect;
    public Color AllCombo;
    public DoozyUI.UIElement Support;

    /// <summary>
    /// Static, so it outlives this screen: after the first Back shows Support, every later Back in
    /// the same run leaves at once.
    /// </summary>
    public static bool shown;

    // Start is called before the first frame update
    void Start()
    {
        // With no result to show, leave before any field below reads ResultInfo.
        if (LayestaSystem.Instance.ResultInfo == null) 
        {
            ReturnToSelecting();
            return;
        }
        Songname.text = LayestaSystem.Instance.GameplayInfo.Song.Name;
        Score.text = LayestaSystem.Instance.ResultInfo.Score.ToString();
        Accuracy.text = LayestaSystem.Instance.ResultInfo.Accuracy.ToString("f2") + "%";
        MaxCombo.text = LayestaSystem.Instance.ResultInfo.MaxCombo.ToString();
        // Width stays fixed and height follows the song's ratio, e.g. a ratio of 0.5 gives 2200 by
        // 1100.
        Background.rectTransform.sizeDelta = new Vector2(2200, 2200 * LayestaSystem.Instance.GameplayInfo.BackgroundRatio);
        Background.sprite = LayestaSystem.Instance.GameplayInfo.Song.PreviewImage;
        Perfects.text = LayestaSystem.Instance.ResultInfo.Perfects.ToString();
        Goods.text = LayestaSystem.Instance.ResultInfo.Goods.ToString();
        Fails.text = LayestaSystem.Instance.ResultInfo.Fails.ToString();
        // Only positive values need the plus sign, because negatives already carry a minus from
        // ToString and zero shows none, e.g. 0.012 becomes +0.012.
        AverageDelay.text = (LayestaSystem.Instance.ResultInfo.AverageDelay > 0 ? "+" : "") + LayestaSystem.Instance.ResultInfo.AverageDelay.ToString("f3");
        Difficulty.text = LayestaSystem.Instance.GameplayInfo.Difficulty;
        // Keys join the prefix, the song hash and the difficulty, and a missing key reads as 0, so
        // the first positive score is stored and later ones only when higher.
        if (LytDatabase.Instance.GetLong("HIGHSCORE" + LayestaSystem.Instance.GameplayInfo.Song.SongHash + LayestaSystem.Instance.GameplayInfo.Difficulty, 0) < LayestaSystem.Instance.ResultInfo.Score)
        {
            LytDatabase.Instance.SetLong("HIGHSCORE" + LayestaSystem.Instance.GameplayInfo.Song.SongHash + LayestaSystem.Instance.GameplayInfo.Difficulty, LayestaSystem.Instance.ResultInfo.Score);
        }
        // Accuracy is kept under its own key and compared on its own, so the best accuracy may
        // come from a different play than the best score.
        if (LytDatabase.Instance.GetFloat("HIGHACCURACY" + LayestaSystem.Instance.GameplayInfo.Song.SongHash + LayestaSystem.Instance.GameplayInfo.Difficulty, 0) < LayestaSystem.Instance.ResultInfo.Accuracy)
        {
            LytDatabase.Instance.SetFloat("HIGHACCURACY" + LayestaSystem.Instance.GameplayInfo.Song.SongHash + LayestaSystem.Instance.GameplayInfo.Difficulty, LayestaSystem.Instance.ResultInfo.Accuracy);
        }

        JudgeSpecialEndings();
    }

    public void JudgeSpecialEndings()
    {
        // No fails and no goods gives the all-perfect colour, no fails with some goods gives the
        // full-combo colour, and any fail leaves the score white.
        if (LayestaSystem.Instance.ResultInfo.Fails == 0)
        {
            if (LayestaSystem.Instance.ResultInfo.Goods == 0)
            {
                Score.color = AllPerfect;
            }
            else
            {
                Score.color = AllCombo;
            }
        }
        else
        {
            Score.color = Color.white;
        }
    }

    public void Retry()
    {
        LytSceneUtility.Instance.LoadScene("LytTuner", delegate
        {
            return 
            LimTunerManager.Instance != null 
            && LimTunerManager.Instance.IsInitialized;
        }, null);
    }

    public void Back()
    {
        if (!shown)
        {
            shown = true;
            Support.Show(false);
            return;
        }
        ReturnToSelecting();
    }

    public void ReturnToSelecting()
    {
        LayestaSystem.Instance.ResultInfo = null;
        LytSceneUtility.Instance.LoadScene("LytMain", null, null);
    }

    public void RaiseSupportRequest()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            LytSceneUtility.Instance.Toast(LytLocalizationManager.Instance["PurchaseNotAvaliable"]);
            return;
        }
    }

    public void SupportMe()
    {
        switch (LytLocalizationManager.Instance.CurrentLanguage)
        {
            case Layesta.Localization.LanguageCode.简体中文:
                Application.OpenURL("https://afdian.net/@sampleauthor");
                break;
            case Layesta.Localization.LanguageCode.English:
                Application.OpenURL("https://patreon.com/sampleauthor");
                break;
        }
    }
}
