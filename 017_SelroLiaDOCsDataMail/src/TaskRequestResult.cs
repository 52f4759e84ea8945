/*
 * Request result carrying a single MailTask, with no members of its own.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskRequestResult : RequestResult<MailTask>
{
}
