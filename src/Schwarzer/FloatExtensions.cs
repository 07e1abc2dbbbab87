/*
 * Angle helpers for floats.
 */
namespace Schwarzer
{
    public static class FloatExtensions
    {
        /// <summary>
        /// Brings an angle in degrees into [0, 360): -90 gives 270, 450 gives 90.
        /// </summary>
        public static float DegreeClamp(this float degree)
        {
            degree %= 360f;
            if (degree < 0f)
            {
                degree += 360f;
            }
            return degree >= 360f ? 0f : degree;
        }
    }
}
