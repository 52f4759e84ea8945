/*
 * Data-contract enum naming the role an address holds on a message, such as author or recipient.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum MessageAddressType
    {
        [EnumMember]
        From = 0,

        [EnumMember]
        To = 1,

        [EnumMember]
        Copy = 2,

        [EnumMember]
        Redirect = 3,

        [EnumMember]
        Sender = 4
    }
}
