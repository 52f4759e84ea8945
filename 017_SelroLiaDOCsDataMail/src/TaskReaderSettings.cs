/*
 * Reader settings for tasks, inheriting every option from MailItemReaderSettings unchanged.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskReaderSettings : MailItemReaderSettings
{
}
