/*
 * Lists the outcomes a Response can report. Each member is an EnumMember, so it serializes by
 * name. Success comes first, so it is the default value.
 */
using System.Runtime.Serialization;

namespace SelroLia.CAD.Server.Contract.Rest
{
    [DataContract]
    public enum ResponseStatus
    {
        [EnumMember]
        Success,

        [EnumMember]
        NoHandler,

        [EnumMember]
        NotSupportedRequest,

        [EnumMember]
        NotSupportedFormat,

        [EnumMember]
        InvalidOperation,

        [EnumMember]
        InvalidArgument,

        [EnumMember]
        GeneralFailure
    }
}
