/*
 * Declares WCF message contracts for mail file transfer. Upload and download requests carry
 * ConnectionParameters in headers. The upload request and the download result carry the file
 * content as a Stream body member. Both result messages expose their RequestResultError through an
 * explicit IRequestResult implementation.
 */
using System;
using System.IO;
using System.ServiceModel;

#region
using SelroLia.DOCs.Common;
#endregion

namespace SelroLia.DOCs.Data.Mail
{
    [MessageContract]
    public class FileUploadMessage
    {
        [MessageHeader]
        public ConnectionParameters Parameters;
        /// <summary>
        /// MustUnderstand = true makes the receiving endpoint reject the message if it cannot
        /// process this Guid header.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public Guid Guid;
        [MessageBodyMember(Order = 1)]
        public Stream Stream;
    }
    
    [MessageContract]
    public class DownloadFileMessage
    {
        [MessageHeader]
        public ConnectionParameters Parameters;
        [MessageHeader]
        public int FileId;
    }
    
    [MessageContract]
    public class DownloadFileResultMessage : IRequestResult
    {
        [MessageHeader]
        public RequestResultError Error;
        [MessageBodyMember(Order = 1)] 
        public Stream Stream;
        #region
        /// <summary>
        /// The explicit implementation returns the public Error field typed as the interface, so
        /// callers can treat both result messages as IRequestResult.
        /// </summary>
        IRequestResultError IRequestResult.Error { get { return Error; } }
        #endregion
    }
    
    [MessageContract]
    public class UploadFileResultMessage : IRequestResult
    {
        [MessageHeader]
        public RequestResultError Error;
        #region
        IRequestResultError IRequestResult.Error { get { return Error; } }
        #endregion
    }
}
