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
            // Looks at the tuner's XZ plane with X to the screen's left and Z up: a note at degree d shows where a touch
            // at that angle is judged (degree 0 at the bottom, 90 at the right), the rim of radius 10 450 px from the centre.
            cam.orthographic = true; cam.orthographicSize = 12;
            cam.transform.position = new Vector3(0, -20, 0); cam.transform.rotation = Quaternion.Euler(-90, 180, 0);
            TunerCustomization(tuner.transform);
            var factory = Add<LytMaterialFactory>("LytMaterialFactory"); Wire(factory);
            var lim = Add<LimTunerManager>("LimTunerManager");
            lim.MediaPlayerManager = lim.gameObject.AddComponent<MediaPlayerManager>();
            lim.MediaPlayerManager.MusicPlayer = lim.gameObject.AddComponent<AudioSource>();
            lim.TapNoteManager = lim.gameObject.AddComponent<TapNoteManager>();
            // Tap notes share the tuner root as parent with holds, so both move when CameraManager
            // shifts the root.
            lim.TapNoteManager.NoteParent = tuner.transform;
            lim.TapNoteManager.TapNotePrefab = Prefab("TapNote", go => go.AddComponent<LineRenderer>());
            lim.HoldNoteManager = lim.gameObject.AddComponent<HoldNoteManager>();
            lim.HoldNoteManager.NoteParent = tuner.transform;
            // Names must match HoldNoteManager.Initialize: the root LineRenderer draws the body,
            // the child found by the exact name "Head" draws the head's arc (renaming it makes
            // Find return null), and GetComponentInChildren picks up the Particle child's
            // ParticleSystem.
            lim.HoldNoteManager.HoldNotePrefab = Prefab("HoldNote", go => { go.AddComponent<LineRenderer>(); Obj("Head", go.transform).AddComponent<LineRenderer>(); Obj("Particle", go.transform).AddComponent<ParticleSystem>(); });
            lim.CameraManager = lim.gameObject.AddComponent<CameraManager>();
            // UpdateCamera projects Tuner.position through this camera and steps 10 units along
            // the camera's right axis to measure the rim's screen length, so both references must
            // point at the objects above.
            lim.CameraManager.TunerCamera = cam; lim.CameraManager.Tuner = tuner.transform;
            var project = Add<LimProjectManager>("LimProjectManager"); Wire(project);
            var d = Add<LytDestroyingManager>("LytDestroyingManager");
            // Each effect prefab carries a LytDestroyingComponent whose particle field points at a
            // ParticleSystem on that same object.
            GameObject fx(string n) => Prefab(n, go => { var c = go.AddComponent<LytDestroyingComponent>(); c.particle = go.AddComponent<ParticleSystem>(); });
            d.Perfect = fx("Perfect"); d.Good = fx("Good"); d.FlickIn = fx("FlickIn"); d.FlickOut = fx("FlickOut");
            var touch = Add<LytTouchManager>("LytTouchManager"); touch.TunerManager = lim;
            var judge = Add<LytJudgeManager>("LytJudgeManager"); judge.TouchManager = touch; judge.TunerManager = lim;
            judge.ComboText = Add<TextMeshProUGUI>("Combo", canvas.transform);
            judge.ComboPrefab = Prefab("ComboPop", go =>
            {
                var c = go.AddComponent<LytComboManager>(); Wire(c);
                c.Perfect = new Color(1f, 0.85f, 0.3f); c.Good = new Color(0.4f, 0.8f, 1f); c.Fail = Color.gray; c.Late = Color.red; c.Early = Color.blue;
            });
            var result = Add<LytResultManager>("LytResultManager", canvas.transform);
            result.Score = Add<TextMeshProUGUI>("Score", canvas.transform);
            result.Accuracy = Add<TextMeshProUGUI>("Accuracy", canvas.transform);
            result.AllPerfect = new Color(1f, 0.85f, 0.3f); result.AllCombo = new Color(0.4f, 0.8f, 1f);
            var gm = Add<LytGameplayManager>("LytGameplayManager", canvas.transform);
            Wire(gm);
            // The listener ignores the slider value v and only calls OnChartSpeedChanged, once per
            // change within the 10 to 100 range.
            gm.ChartSpeedSlider.minValue = 10; gm.ChartSpeedSlider.maxValue = 100;
            gm.ChartSpeedSlider.onValueChanged.AddListener(v => gm.OnChartSpeedChanged());
            gm.OnColor = new Color(1f, 0.85f, 0.3f);
            Label("PausedText", gm.PausingCanvas.transform, "已暂停", "Paused");
            // The pause canvas, with its label already added, is hidden at the start.
            gm.PausingCanvas.SetActive(false);
            var coop = Add<LayestaCoopClient>("LayestaCoopClient", canvas.transform);
            Wire(coop);
            // The receiving panel also starts hidden.
            coop.ReceivingPanel.SetActive(false);
        }
    }
}
