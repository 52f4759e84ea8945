/*
 * Defines the WCF contract of a file server: plain operations to connect, check a version, list
 * storages, read file or container properties and clear a file's history, plus streamed download
 * and upload. The transfer requests and replies are message contracts. Where a reply or request
 * carries a Stream, it is the only body member, so id, version, storage, size, properties and
 * error all travel as SOAP headers. Both transfer replies implement IRequestResult, so callers can
 * read Error through one interface.
 */
using System;
using System.IO;
using System.ServiceModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FileServer.Contract
{
    /// <summary>
    /// SessionMode.Allowed lets a sessionful binding use sessions without requiring one, so the
    /// contract itself enforces no call order between operations.
    /// </summary>
    [ServiceContract( Namespace = "http://SelroLiaDOCsFileServer", SessionMode = SessionMode.Allowed )]
    public interface IFileServer
    {
        [OperationContract]
        void Connect();
        [OperationContract]
        RequestResult CheckVersion( int version );

        [OperationContract]
        StoragesRequestResult GetStorages();

        [OperationContract]
        FilePropertiesRequestResult GetFileProperties( int id, int version, string storage );
        [OperationContract]
        FilePropertiesRequestResult GetFileContainerProperties( int id, int version, string storage );

        [OperationContract]
        DownloadFileResultMessage DownloadFile( DownloadFileMessage message );

        [OperationContract]
        UploadFileResultMessage UploadFile( UploadFileMessage message );

        [OperationContract]
        BooleanRequestResult ClearFileHistory(int id, string storage);
    }

    [MessageContract]
    public class DownloadFileMessage
    {
        #region Поля

        [MessageHeader]
        public int Id;
        [MessageHeader]
        public int Version;
        [MessageHeader]
        public string Storage;

        #endregion
    }

    [MessageContract]
    public class DownloadFileResultMessage : IRequestResult
    {
        #region Поля

        [MessageHeader]
        public long Size;
        [MessageHeader]
        public RequestResultError Error;
        /// <summary>
        /// A streamed message may have only this one body member, which is why every other value in
        /// these messages is a header.
        /// </summary>
        [MessageBodyMember( Order = 1 )]
        public Stream Stream;

        #endregion

        #region Реализация интерфейса IRequestResult

        /// <summary>
        /// This explicit implementation returns the concrete RequestResultError field as the
        /// interface-typed Error property.
        /// </summary>
        IRequestResultError IRequestResult.Error
        {
            get { return Error; }
        }

        #endregion
    }

    [MessageContract]
    public class UploadFileMessage
    {
        #region Поля

        /// <summary>
        /// With MustUnderstand set, the receiver faults the message if it does not process this
        /// header.
        /// </summary>
        [MessageHeader( MustUnderstand = true )]
        public int Id;
        [MessageHeader( MustUnderstand = true )]
        public int Version;

        [MessageHeader( MustUnderstand = true )]
        public string Storage;

        [MessageHeader( MustUnderstand = true )]
        public FileProperties Properties;

        [MessageBodyMember( Order = 1 )]
        public Stream Stream;

        #endregion
    }

    [MessageContract]
    public class UploadFileResultMessage : IRequestResult
    {
        #region Поля

        [MessageHeader]
        public RequestResultError Error;

        #endregion

        #region Реализация интерфейса IRequestResult

        IRequestResultError IRequestResult.Error
        {
            get { return Error; }
        }

        #endregion
    }
}
