/*
 * Holds only a Fields enum, with no table name and no PK member, numbered 0 (FileId) to 7
 * (FileName).
 */
namespace SelroLia.DOCs.Data.Logging.DownloadsLog
{
    public static class DownloadsLogNames
    {
        public enum Fields
        {
            FileId,
            EventType,
            Timestamp,
            UserId,
            HostId,
            ClientAddress,
            LocalPath,
            FileName
        }
    }
}
