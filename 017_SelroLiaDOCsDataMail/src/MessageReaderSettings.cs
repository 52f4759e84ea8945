/*
 * Mail item reader settings that add a folder id and a flag requesting that message counts also be
 * loaded.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageReaderSettings : MailItemReaderSettings
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual Int32 FolderId
        {
            get;
            set;
        }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual Boolean LoadMessageCount
        {
            get;
            set;
        }
    }
}
