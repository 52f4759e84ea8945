/*
 * Client for the mail file transfer contract; it implements IMailFileServer by forwarding both the
 * download and the upload call unchanged to the channel built from the given binding and address.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal class MailFileServerClient : ClientBase<IMailFileServer>, IMailFileServer
    {
        public MailFileServerClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public DownloadFileResultMessage DownloadFile(DownloadFileMessage message)
        {
            return Channel.DownloadFile(message);
        }

        public UploadFileResultMessage UploadFile(FileUploadMessage message)
        {
            return Channel.UploadFile(message);
        }
    }
}
