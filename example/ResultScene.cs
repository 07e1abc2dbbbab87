// LytResult: the results screen (LytResultDisplayer with the score, accuracy, max combo, perfects, goods,
// fails, average delay and difficulty texts, the clean-run colours) and its support panel (inactive).
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        [Scene("LytResult")]
        static void Result()
        {
            var canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            var r = Obj("Result", canvas.transform).AddComponent<LytResultDisplayer>();
            r.AllPerfect = new Color(1f, 0.85f, 0.3f);
            r.AllCombo = new Color(0.4f, 0.8f, 1f);
            foreach (var (name, zh, en) in new[] { ("Score", "分数", "Score"), ("Accuracy", "准确率", "Accuracy"), ("MaxCombo", "最大连击", "Max combo"),
                ("Perfects", "完美", "Perfect"), ("Goods", "良好", "Good"), ("Fails", "失误", "Fail"), ("AverageDelay", "平均延迟", "Average delay") })
                Label(name + "Label", canvas.transform, zh, en);
            Wire(r);
            Label("RetryLabel", canvas.transform, "重试", "Retry");
            Label("BackLabel", canvas.transform, "返回", "Back");
            Label("SupportText", r.Support.transform, "支持作者", "Support the author");
        }
    }
}
