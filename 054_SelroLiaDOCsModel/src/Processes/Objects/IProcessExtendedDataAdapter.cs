/*
 * Declares an extended data adapter that also reports how a process sends its tasks: as mail tasks
 * or as assignments.
 */
using SelroLia.DOCs.Model.Processes.Enums;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal interface IProcessExtendedDataAdapter : IExtendedDataAdapter
	{
		TaskSendMode TaskSendMode { get; }
	}

	public enum TaskSendMode
	{
		MailTasks,
		Assignments,
	}
}
