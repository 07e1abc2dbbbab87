/*
 * Cloud service state: running, or the reason it cannot proceed.
 */
namespace Layesta.Service.Cloud
{
    public enum Status
    {
        Running,
        NetworkNotReachable,
        UnsupportUserId,
        NoProjectLoaded,
    }
}
