/*
 * Macro context that carries the server task being run and the time it runs.
 */
using System;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	public class TaskActionContext : Macros.MacroContext
	{
		public TaskActionContext(ServerTask task, DateTime executeTime) : base(task?.Connection)
		{
			Task = task ?? throw new ArgumentNullException(nameof(task));
			ExecuteTime = executeTime;
		}

		public ServerTask Task { get; }

		public DateTime ExecuteTime { get; }

		/// <summary>
		/// Null when the task's action is not a MacroTaskAction or has no Data.
		/// </summary>
		public string MacroTaskActionData { get => (Task.Action as Handlers.MacroTaskAction)?.Data; }
	}
}
