/*
 * Kinds of content handled by cloud transfer: chart, music or backup.
 */
namespace Layesta.Service.Cloud
{
    public enum TransferType
    {
        Chart,
        Music,
        Backup,
    }
}
