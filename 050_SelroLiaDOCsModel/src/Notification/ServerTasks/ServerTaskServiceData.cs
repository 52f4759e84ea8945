/*
 * Bundles the callbacks and events that a task service shares with its users. The delegates list
 * the loaded tasks, find a task by id or GUID, read a stopped flag and update one task from
 * another, and a flag says whether task processing is logged. Every delegate is required. The
 * Raise methods tell subscribers about a changed task, deleted tasks or stopping, and do nothing
 * when no handler is attached.
 */
using System;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	public sealed class ServerTaskServiceData
	{
		public ServerTaskServiceData(Func<ServerTask[]> loadedTasksFunc, Func<int, ServerTask> findTaskByIdFunc, Func<Guid, ServerTask> findTaskByGuidFunc,
			Func<bool> getIsSoppedFunc, Action<ServerTask, ServerTask> updateTaskFunc, bool loggingProcessTasks)
		{
			LoadedTasksFunc = loadedTasksFunc ?? throw new ArgumentNullException(nameof(loadedTasksFunc));
			FindTaskByIdFunc = findTaskByIdFunc ?? throw new ArgumentNullException(nameof(findTaskByIdFunc));
			FindTaskByGuidFunc = findTaskByGuidFunc ?? throw new ArgumentNullException(nameof(findTaskByGuidFunc));
			GetIsSoppedFunc = getIsSoppedFunc ?? throw new ArgumentNullException(nameof(getIsSoppedFunc));
			UpdateTaskFunc = updateTaskFunc ?? throw new ArgumentNullException(nameof(updateTaskFunc));
			LoggingProcessTasks = loggingProcessTasks;
		}

		public Func<ServerTask[]> LoadedTasksFunc { get; }

		public Func<int, ServerTask> FindTaskByIdFunc { get; }

		public Func<Guid, ServerTask> FindTaskByGuidFunc { get; }

		public Func<bool> GetIsSoppedFunc { get; }

		public Action<ServerTask, ServerTask> UpdateTaskFunc { get; }

		public bool LoggingProcessTasks { get; }

		public event EventHandler<TaskChangedEventArgs> TaskChanged;

		public void RaiseTaskChanged(ServerTask task)
		{
			// The event args are built only when a handler is subscribed, so a null task throws
			// ArgumentNullException only then.
			TaskChanged?.Invoke(this, new(task));
		}

		public sealed class TaskChangedEventArgs : EventArgs
		{
			public TaskChangedEventArgs(ServerTask task)
			{
				Task = task ?? throw new ArgumentNullException(nameof(task));
			}

			public ServerTask Task { get; }
		}

		public event EventHandler<TaskDeletedEventArgs> TaskDeleted;

		public void RaiseTaskDeleted(int[] idCollection, Guid[] guidCollection)
		{
			// Both arrays must be non-null. As with TaskChanged, that check runs only when someone
			// is subscribed.
			TaskDeleted?.Invoke(this, new(idCollection, guidCollection));
		}

		public sealed class TaskDeletedEventArgs : EventArgs
		{
			public TaskDeletedEventArgs(int[] idCollection, Guid[] guidCollection)
			{
				IdCollection = idCollection ?? throw new ArgumentNullException(nameof(idCollection));
				GuidCollection = guidCollection ?? throw new ArgumentNullException(nameof(guidCollection));
			}

			public int[] IdCollection { get; }

			public Guid[] GuidCollection { get; }
		}

		public event EventHandler Stopping;

		public void RaiseStopping()
		{
			Stopping?.Invoke(this, EventArgs.Empty);
		}
	}
}
