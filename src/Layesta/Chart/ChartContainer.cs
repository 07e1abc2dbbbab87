/*
 * What LytLayestaReader loads for one difficulty of a level: background sprites, music, chart
 * and the flags of what was found.
 */
namespace Layesta.Chart
{
    public class ChartContainer
    {
        public ChartBackground ChartBackground = new ChartBackground();
        public ChartLoadResult ChartLoadResult = new ChartLoadResult();
        public ChartMusic ChartMusic;
        public ChartData ChartData;
    }
}
