/*
 * Describes a mail account as a data contract: its key, display name, address, user name,
 * settings, parent and user ids, and the message and task access it grants. Every member sets
 * EmitDefaultValue = false, so a zero ParentID or UserID and null strings are left out of the
 * serialized form and come back as defaults.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class Account
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public GuidKey Key { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        virtual public string Name { get; set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        virtual public string Email { get; set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        virtual public string UserName { get; set; }
        [DataMember(Order = 5, EmitDefaultValue = false)]
        virtual public IMapAccountSettings Settings { get; set; }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        virtual public int ParentID { get; set; }
        [DataMember(Order = 7, EmitDefaultValue = false)]
        virtual public int UserID { get; set; }
        [DataMember(Order = 8, EmitDefaultValue = false)]
        virtual public MailMessagesAccess Access { get; set; }
        [DataMember(Order = 9, EmitDefaultValue = false)]
        virtual public MailTasksAccess TaskAccess { get; set; }
    }
}
