/*
 * Describes access to messages: the constructor fixes AccessType to Messages, and GetAccessValue
 * returns Access as its integer value.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
	[DataContract]
    public class MailMessagesAccessInfo : MailAccessInfo
    {
        public MailMessagesAccessInfo()
        {
			AccessType = MailAccessType.Messages;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual MailMessagesAccess Access
        {
            get;
            set;
        }

        public override Int32 GetAccessValue()
        {
            return (Int32)Access;
        }
    }
}
