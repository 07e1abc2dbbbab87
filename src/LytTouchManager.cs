/*
 * Tracks each finger by fingerId and turns the touches into per-frame tap, hold, flick-in and
 * flick-out angle lists that the judge queries read. LytTouch converts a screen position into an
 * angle around the tuner's screen centre, adjusted for camera rotation, and a radius. It also sums
 * the movement made in the current direction, starting over when the direction turns by more than
 * 70°. LytTouchManager.Update first updates the touches, then rebuilds the lists. The flick
 * queries remove the entry they match.
 */
using UnityEngine;

using MEC;
using System.Collections.Generic;
using Schwarzer;
using Mathf = UnityEngine.Mathf;
public class LytTouch
{
    public Touch origin;
    public Touch previous;
    public Touch current;
    public TouchPhase phase => current.phase;
    public Vector2 currentTunerPosition;
    public float currentTunerAngle, currentTunerRadius;
    public float currentVelocity;
    public float currentMovingAngle;
    public float duration;
    public float durationDir;
    public Vector2 distanceDir;
    public float velocityDir;
    public bool judged;
    bool resetDir = true;
    /// <summary>
    /// origin and current start as the first touch; previous stays default until Update runs, which
    /// UpdateTouches does at once for a new finger.
    /// </summary>
    public LytTouch(Touch touch)
    {
        current = touch;
        origin = touch;
    }
    public void Update(Touch touch)
    {
        previous = current;
        current = touch;
        // Screen distance per second this frame; a zero deltaTime gives 0 and not a division by
        // zero.
        currentVelocity = touch.deltaTime == 0 ? 0 : touch.deltaPosition.magnitude / touch.deltaTime;
        currentTunerPosition = touch.position - LimTunerManager.Instance.CameraManager.CurrentTunerScreenCenter;
        // Atan2 in radians becomes degrees, then 90 is added and the camera rotation subtracted. A
        // touch straight right of the centre with rotation 0 gives 0 + 90 = 90°, before
        // DegreeClamp.
        currentTunerAngle = 360 * Mathf.Atan2(currentTunerPosition.y, currentTunerPosition.x) / (2 * Mathf.PI) + 90 - LimTunerManager.Instance.CameraManager.CurrentRotation;
        currentTunerAngle = currentTunerAngle.DegreeClamp();
        // Scaled so that a touch one CurrentTunerScreenLength from the centre reads 10.
        currentTunerRadius = currentTunerPosition.magnitude / LimTunerManager.Instance.CameraManager.CurrentTunerScreenLength * 10;
        // Direction of this frame's movement in the same angle frame as currentTunerAngle; 0 when
        // deltaTime is 0.
        var angle2 = touch.deltaTime == 0 ? 0 : 360 * Mathf.Atan2(touch.deltaPosition.y, touch.deltaPosition.x) / (2 * Mathf.PI) + 90 - LimTunerManager.Instance.CameraManager.CurrentRotation;
        angle2 = angle2.DegreeClamp();
        // A turn of more than 70° from the last movement direction starts a new direction segment.
        // That clears the sums and judged, so the same finger can flick again. resetDir starts
        // true, so the first Update also starts clean.
        if (Mathf.Abs(Mathf.DeltaAngle(angle2, currentMovingAngle)) > 70)
        {
            resetDir = true;
        }
        currentMovingAngle = angle2;
        duration += touch.deltaTime;
        if (resetDir)
        {
            durationDir = 0;
            distanceDir = default;
            judged = false;
            resetDir = false;
        }
        durationDir += touch.deltaTime;
        distanceDir += touch.deltaPosition;
        // Average speed over the current direction segment: total displacement divided by total
        // time.
        velocityDir = durationDir == 0 ? 0 : distanceDir.magnitude / durationDir;
    }
    public override string ToString() => $"currentTunerPosition = {currentTunerPosition}\ncurrentTunerAngle = {currentTunerAngle}\ncurrentTunerRadius = {currentTunerRadius}\ncurrentVelocity = {currentVelocity}{(currentVelocity > LytConstants.JudgeFlickVelocityThreshold ? "  Flick!" : "")}\ncurrentMovingAngle = {currentMovingAngle}\nduration = {duration}\nphase = {phase}";
}
public class LytTouchManager : MonoBehaviour
{
    static LytTouchManager instance;
    public static LytTouchManager Instance => instance;
    public LimTunerManager TunerManager;
    /// <summary>
    /// Ended and cancelled fingers are removed from this dictionary before UpdateJudges runs, so
    /// they never add to the lists.
    /// </summary>
    Dictionary<int, LytTouch> touches = new(10);
    List<float> taps = new(10);
    List<float> holds = new(10);
    List<float> flickIns = new(10);
    List<float> flickOuts = new(10);

    void Start()
    {
        instance = this;
    }
    void Update()
    {
        if (!TunerManager.IsInitialized) return;
        UpdateTouches();
        UpdateJudges();
    }
    LytTouch FindOrAddTouch(Touch touch)
    {
        if (!touches.ContainsKey(touch.fingerId))
            touches.Add(touch.fingerId, new LytTouch(touch));
        return touches[touch.fingerId];
    }
    void UpdateTouches()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                touches.Remove(touch.fingerId);
                continue;
            }
            var updated = FindOrAddTouch(touch);
            updated.Update(touch);
        }
    }
    void UpdateJudges()
    {
        taps.Clear();
        holds.Clear();
        flickIns.Clear();
        flickOuts.Clear();
        foreach (var touch in touches.Values)
        {
            // Only fingers whose touch began this frame count as taps.
            if (touch.current.phase == TouchPhase.Began)
            {
                taps.Add(touch.currentTunerAngle);
            }
            // A flick needs both a segment speed above the threshold and more than 17.5 screen
            // units of displacement in the segment.
            if (touch.velocityDir > LytConstants.JudgeFlickVelocityThreshold && touch.distanceDir.magnitude > 17.5f)
            {
                // judged allows one flick per direction segment; it is set even when the angle
                // falls in neither band.
                if (!touch.judged)
                {
                    touch.judged = true;
                    // This compares the movement direction with the finger's radial angle. At
                    // radial 90°, moving at 100° gives 10 and counts as a flick out; moving at
                    // 270° gives 180 and counts as a flick in. Between 70 and 110 (sideways)
                    // nothing is added.
                    var movingAngle = Mathf.Abs(Mathf.DeltaAngle(touch.currentMovingAngle, touch.currentTunerAngle));
                    if (movingAngle < 70f)
                    {
                        flickOuts.Add(touch.currentTunerAngle);
                    }
                    else if (movingAngle > 110f)
                    {
                        flickIns.Add(touch.currentTunerAngle);
                    }
                }
            }
            // Every tracked finger counts as a hold, including on the frame it begins.
            holds.Add(touch.currentTunerAngle);
        }
    }

    public bool HasTap(float Angle, float Sizef)
    {
        foreach (var tap in taps)
        {
            // Hits when the tap lies within half the note size plus a tolerance. With Sizef 20,
            // that is 10° plus JudgeTapAngleAddition on either side, measured with wrap-around by
            // DeltaAngle.
            if (Mathf.Abs(Mathf.DeltaAngle(tap, Angle)) < Sizef / 2 + LytConstants.JudgeTapAngleAddition)
            {
                return true;
            }
        }
        return false;
    }
    public bool HasHold(float Angle, float Sizef)
    {
        foreach (var hold in holds)
        {
            if (Mathf.Abs(Mathf.DeltaAngle(hold, Angle)) < Sizef / 2 + LytConstants.JudgeHoldAngleAddition)
            {
                return true;
            }
        }
        return false;
    }
    public bool HasFlickIn(float Angle, float Sizef)
    {
        // NaN marks "no match". A matched value is removed from the list so the same flick cannot
        // satisfy a second note.
        float flick = float.NaN;
        foreach (var _flick in flickIns)
        {
            if (Mathf.Abs(Mathf.DeltaAngle(_flick, Angle)) < Sizef / 2 + LytConstants.JudgeFlickAngleAddition)
            {
                flick = _flick; break;
            }
        }
        if (float.IsNaN(flick)) return false;
        flickIns.Remove(flick);
        return true;
    }
    public bool HasFlickOut(float Angle, float Sizef)
    {
        // Mirror of HasFlickIn for outward flicks.
        float flick = float.NaN;
        foreach (var _flick in flickOuts)
        {
            if (Mathf.Abs(Mathf.DeltaAngle(_flick, Angle)) < Sizef / 2 + LytConstants.JudgeFlickAngleAddition)
            {
                flick = _flick; break;
            }
        }
        if (float.IsNaN(flick)) return false;
        flickOuts.Remove(flick);
        return true;
    }
}
