/*
 * Describes mail access of the Tasks kind: the constructor fixes AccessType to Tasks, and
 * GetAccessValue reports the Access flags as their underlying integer.
 */
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	[DataContract]
    public class MailTasksAccessInfo : MailAccessInfo
    {
        public MailTasksAccessInfo()
        {
            AccessType = MailAccessType.Tasks;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual MailTasksAccess Access { get; set; }

        public override int GetAccessValue()
        {
            return (int)Access;
        }
    }
}
