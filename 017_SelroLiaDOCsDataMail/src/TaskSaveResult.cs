/*
 * Save result for a MailTask, handing the task to the SaveItemResult constructor.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskSaveResult : SaveItemResult
{
	public TaskSaveResult(MailTask task) : base(task)
	{
	}
}
