// LytTuner: the tuner (camera, note parent, customization), the project and tuner managers with their
// note prefabs, the judge, touch, combo, result and gameplay managers, and the live-preview client.
using Layesta.Audio;
using Layesta.Tuner;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LayestaExample
{
    public static partial class Scenes
    {
        [Scene("LytTuner")]
        static void Tuner()
        {
            var canvas = Obj("Canvas");
            canvas.AddComponent<Canvas>();
            var tuner = Obj("Tuner");
            var cam = Obj("TunerCamera").AddComponent<Camera>();
            cam.orthographic = true; cam.orthographicSize = 12; cam.transform.position = new Vector3(0, 0, -20);
            Wire(Add<LytCustomizeManager>("LytCustomizeManager", tuner.transform));
            var factory = Add<LytMaterialFactory>("LytMaterialFactory"); Wire(factory);
            var lim = Add<LimTunerManager>("LimTunerManager");
            lim.MediaPlayerManager = lim.gameObject.AddComponent<MediaPlayerManager>();
            lim.MediaPlayerManager.MusicPlayer = lim.gameObject.AddComponent<AudioSource>();
            lim.TapNoteManager = lim.gameObject.AddComponent<TapNoteManager>();
            lim.TapNoteManager.NoteParent = tuner.transform;
            lim.TapNoteManager.TapNotePrefab = Prefab("TapNote", go => go.AddComponent<LineRenderer>());
            lim.HoldNoteManager = lim.gameObject.AddComponent<HoldNoteManager>();
            lim.HoldNoteManager.NoteParent = tuner.transform;
            lim.HoldNoteManager.HoldNotePrefab = Prefab("HoldNote", go => { go.AddComponent<LineRenderer>(); Obj("Head", go.transform).AddComponent<LineRenderer>(); Obj("Particle", go.transform).AddComponent<ParticleSystem>(); });
            lim.CameraManager = lim.gameObject.AddComponent<CameraManager>();
            lim.CameraManager.TunerCamera = cam; lim.CameraManager.Tuner = tuner.transform;
            var project = Add<LimProjectManager>("LimProjectManager"); Wire(project);
            var d = Add<LytDestroyingManager>("LytDestroyingManager");
            GameObject fx(string n) => Prefab(n, go => { var c = go.AddComponent<LytDestroyingComponent>(); c.particle = go.AddComponent<ParticleSystem>(); });
            d.Perfect = fx("Perfect"); d.Good = fx("Good"); d.FlickIn = fx("FlickIn"); d.FlickOut = fx("FlickOut");
            var touch = Add<LytTouchManager>("LytTouchManager"); touch.TunerManager = lim;
            var judge = Add<LytJudgeManager>("LytJudgeManager"); judge.TouchManager = touch; judge.TunerManager = lim;
            judge.ComboText = Add<TextMeshProUGUI>("Combo", canvas.transform);
            judge.ComboPrefab = Prefab("ComboPop", go => { var c = go.AddComponent<LytComboManager>(); Wire(c); });
            var result = Add<LytResultManager>("LytResultManager", canvas.transform);
            result.Score = Add<TextMeshProUGUI>("Score", canvas.transform);
            result.Accuracy = Add<TextMeshProUGUI>("Accuracy", canvas.transform);
            var gm = Add<LytGameplayManager>("LytGameplayManager", canvas.transform);
            Wire(gm);
            gm.ChartSpeedSlider.minValue = 10; gm.ChartSpeedSlider.maxValue = 100;
            gm.ChartSpeedSlider.onValueChanged.AddListener(v => gm.OnChartSpeedChanged());
            gm.PausingCanvas.SetActive(false);
            var coop = Add<LayestaCoopClient>("LayestaCoopClient", canvas.transform);
            Wire(coop);
            coop.ReceivingPanel.SetActive(false);
        }
    }
}
