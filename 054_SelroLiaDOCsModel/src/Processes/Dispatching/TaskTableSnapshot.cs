/*
 * Pairs a TaskTable reference with the local time at which the snapshot object was created.
 */
using System;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	internal sealed class TaskTableSnapshot
	{
		public readonly TaskTable TaskTable;

		public readonly DateTime CreationTime = DateTime.Now;

		public TaskTableSnapshot(TaskTable taskTable)
		{
			TaskTable = taskTable;
		}
	}
}
