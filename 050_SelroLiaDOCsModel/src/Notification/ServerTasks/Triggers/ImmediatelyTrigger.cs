/*
 * Fires once, right away: before any run it returns the current time, and after a run
 * DateTime.MaxValue, so it is not scheduled again.
 */
using System;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Triggers
{
	public class ImmediatelyTrigger : Trigger
	{
		public ImmediatelyTrigger()
		{
		}

		public override string Name
		{
			get { return Texts.ImmediatelyTriggerName; }
		}

		public override DateTime GetExecuteTime(DateTime lastExecuteTime)
		{
			if (lastExecuteTime == DateTime.MinValue)
				return DateTime.Now;
			return DateTime.MaxValue; //не выполняем
		}
	}
}
