/*
 * Data contract pairing a file key with a download path; both start as empty strings, not null.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class FileKeyDownloadInfo
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual string FileKey { get; set; } = string.Empty;

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string DownloadPath { get; set; } = string.Empty;
    }
}
