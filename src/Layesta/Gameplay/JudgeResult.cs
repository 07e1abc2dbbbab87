/*
 * Judgement of a note. NotJudged is the default, and the rest run from Fail to Perfect.
 */
namespace Layesta.Gameplay
{
    public enum JudgeResult
    {
        NotJudged,
        Fail,
        Good,
        Perfect
    }
}
