/*
 * WCF message contracts for downloading an update package. The request carries the connection
 * parameters, a skip count and a location-only flag as headers. The result streams the package as
 * its body and sends the length, user name, password and location as headers.
 */
using System.IO;
using System.ServiceModel;

namespace SelroLia.DOCs.Data
{
    [MessageContract]
    public class UpdateDownloadRequestMessage
    {
        [MessageHeader]
        public ConnectionParameters Parameters { get; set; }

        [MessageHeader]
        public int Skip { get; set; }

        [MessageHeader]
        public bool LocationOnly { get; set; }
    }

    [MessageContract]
    public class UpdateDownloadResultMessage
    {
        [MessageHeader]
        public int Length { get; set; }

        [MessageHeader]
        public string UserName { get; set; }

        [MessageHeader]
        public string Password { get; set; }

        /// <summary>
        /// A streamed Stream body has to be the only body member of a WCF message contract, which
        /// is why every other value here travels as a header.
        /// </summary>
        [MessageBodyMember]
        public Stream Package { get; set; }

        [MessageHeader]
        public string Location { get; set; }
    }
}
