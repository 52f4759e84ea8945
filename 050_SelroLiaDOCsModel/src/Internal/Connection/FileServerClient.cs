/*
 * Plain WCF client for the file server contract. It implements IFileServer itself by forwarding
 * every call unchanged to the channel that ClientBase builds from the binding and address passed
 * in. It adds no error handling, so faults and communication exceptions reach the caller as WCF
 * raised them, and opening and closing are left to ClientBase.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.FileServer.Contract;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal class FileServerClient : ClientBase<IFileServer>, IFileServer
    {
        public FileServerClient(Binding binding, EndpointAddress endpointAddress)
            : base(binding, endpointAddress)
        {
        }

        /// <summary>
        /// Returns nothing, so a failure can only surface as an exception from the channel.
        /// </summary>
        public void Connect()
        {
            Channel.Connect();
        }

        public RequestResult CheckVersion(int version)
        {
            return Channel.CheckVersion(version);
        }

        public StoragesRequestResult GetStorages()
        {
            return Channel.GetStorages();
        }

        public FilePropertiesRequestResult GetFileProperties(int id, int version, string storage)
        {
            return Channel.GetFileProperties(id, version, storage);
        }

        public FilePropertiesRequestResult GetFileContainerProperties(int id, int version, string storage)
        {
            return Channel.GetFileContainerProperties(id, version, storage);
        }

        public DownloadFileResultMessage DownloadFile(DownloadFileMessage message)
        {
            return Channel.DownloadFile(message);
        }

        public UploadFileResultMessage UploadFile(UploadFileMessage message)
        {
            return Channel.UploadFile(message);
        }

        public BooleanRequestResult ClearFileHistory(int id, string storage)
        {
            return Channel.ClearFileHistory(id, storage);
        }
    }
}
