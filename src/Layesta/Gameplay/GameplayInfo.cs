/*
 * Plain records for one play session: the chosen mode, song, difficulty and background ratio going
 * in, and the score, accuracy, combo, judgement counts and average delay coming out.
 */
using Layesta.Model;

namespace Layesta.Gameplay
{

    public class GameplayInfo
    {
        public GameplayMode Mode;
        public LytSongBase Song;
        public string Difficulty;
        public float BackgroundRatio;
    }

    public class ResultInfo
    {
        public long Score;
        public float Accuracy;
        public int MaxCombo;
        public int Perfects;
        public int Goods;
        public int Fails;
        public float AverageDelay;
    }
}
