/*
 * Judge rules the tuner's note managers share: the width a note size covers and when a note that
 * nobody touched has failed.
 */
namespace Layesta.Gameplay
{
    public static class JudgeUtils
    {
        /// <summary>
        /// Degrees a note of a chart size covers: 15 per step, so size 1 is 30 degrees wide.
        /// </summary>
        public static float SizeToDegree(int size)
        {
            return 15f * (size + 1);
        }

        /// <summary>
        /// True once the judge window of a note at noteTime has closed, JudgeFail after it.
        /// </summary>
        public static bool IsJudgeMissed(float noteTime, float chartTime)
        {
            return chartTime > noteTime + LytConstants.JudgeFail;
        }

        /// <summary>
        /// True from JudgeFail before a note's time on, when a touch can first judge it.
        /// </summary>
        public static bool IsJudgeOpen(float noteTime, float chartTime)
        {
            return chartTime >= noteTime - LytConstants.JudgeFail;
        }
    }
}
