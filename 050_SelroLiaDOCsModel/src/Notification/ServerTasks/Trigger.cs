using System;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	/// <summary>
	/// Условие (например: повтор каждые определённые N минут, начиная с последнего запуска задачи).
	/// </summary>
	public abstract class Trigger
	{
		protected Trigger()
		{
		}

		public abstract string Name { get; }

		/// <summary>
		/// Works out the next run time from the last one; each derived condition sets its own
		/// schedule rule.
		/// </summary>
		public abstract DateTime GetExecuteTime(DateTime lastExecuteTime);

		public override string ToString()
		{
			return Name;
		}
	}
}
