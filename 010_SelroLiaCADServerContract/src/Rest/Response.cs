/*
 * Holds the result of a plugin call as a format label, a data string and a status. The
 * parameterless constructor leaves Status at its default value, Success.
 */
using System.Runtime.Serialization;

namespace SelroLia.CAD.Server.Contract.Rest
{
    [DataContract]
    public sealed class Response
    {
        public Response()
        {
        }

        public Response(ResponseStatus status)
        {
            Status = status;
        }

        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public string Data { get; set; }
        [DataMember]
        public ResponseStatus Status { get; set; }
    }
}
