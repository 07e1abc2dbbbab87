/*
 * Background kinds. The explicit values 0 to 4 fix each member's number regardless of order.
 */
namespace Layesta.Background
{
    public enum BackgroundMode
    {
        None = 0,
        Video = 1,
        Single = 2,
        Duo = 3,
        Triple = 4
    }
}
