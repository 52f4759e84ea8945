/*
 * Holds an identifier, a format label and a data string as the serializable payload of a plugin
 * call.
 */
using System.Runtime.Serialization;

namespace SelroLia.CAD.Server.Contract.Rest
{
    [DataContract]
    public sealed class Request
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Format { get; set; }
        [DataMember]
        public string Data { get; set; }
    }
}
