/*
 * Request and result contracts for file transfer. A download request names a file id plus
 * connection parameters, an upload request names a Guid plus connection parameters, and the result
 * carries only an error.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class DownloadFile
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual ConnectionParameters Parameters { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual int FileId { get; set; }
    }

    [DataContract]
    public class DownloadFileResult : SelroLia.DOCs.Common.IRequestResult
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual RequestResultError Error { get; set; }

        /// <summary>
        /// The explicit interface member hands back the same concrete Error, so callers holding
        /// IRequestResult see that value.
        /// </summary>
        SelroLia.DOCs.Common.IRequestResultError SelroLia.DOCs.Common.IRequestResult.Error { get { return this.Error; } }
    }

    [DataContract]
    public class FileUpload
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual ConnectionParameters Parameters { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Guid Guid { get; set; }
    }
}
