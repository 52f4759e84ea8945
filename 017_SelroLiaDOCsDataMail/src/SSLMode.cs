/*
 * Data-contract enum choosing how a mail connection uses SSL: not at all, implicitly or
 * explicitly.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum SSLMode
    {
        [EnumMember]
        None = 0,

        [EnumMember]
        Implicit = 1,

        [EnumMember]
        Explicit = 2
    }
}
