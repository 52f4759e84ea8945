/*
 * Immutable data for replanning a task: the task object and its id, the next objects, the
 * executors, the end date and an optional detailed description with its format. Only the task
 * object is checked for null; the other values are stored as given and may be null.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	internal sealed class ReplanTaskData
	{
		/// <summary>
		/// DetailedFormat defaults to the enum's zero value and DetailedDescription to null when
		/// the caller omits them.
		/// </summary>
		public ReplanTaskData(object taskObject, int taskId, List<ObjectInfo> nextObjects, User[] executors, DateTime? endDate, DescriptionFormatType detailedFormat = default, string detailedDescription = null)
		{
			TaskObject = taskObject ?? throw new ArgumentNullException(nameof(taskObject));
			TaskId = taskId;
			NextObjects = nextObjects;
			Executors = executors;
			EndDate = endDate;
			DetailedFormat = detailedFormat;
			DetailedDescription = detailedDescription;
		}

		public object TaskObject { get; }

		public int TaskId { get; }

		public object PreviousTask { get; }

		public List<ObjectInfo> NextObjects { get; }

		public User[] Executors { get; }

		public DateTime? EndDate { get; }

		public DescriptionFormatType DetailedFormat { get; }

		public string DetailedDescription { get; }

		/// <summary>
		/// Relies on TaskObject being non-null, which the constructor enforces.
		/// </summary>
		public override string ToString() => TaskObject.ToString();
	}
}
