using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Tasks
{
	/// <summary>
	/// Справочник "Задачи": темы и задачи с их исполнителями и обязанностями.
	/// </summary>
	public class TasksReference : SpecialReference<TasksReferenceObject>
	{
		new public class Factory : SpecialReferenceFactory<TasksReference, TasksTypes>
		{
			internal Factory() { }

			public override TasksReference CreateReference(ParameterGroup masterGroup) => new TasksReference(masterGroup);

			public override TasksTypes CreateClassTree(ParameterGroup masterGroup) => new TasksTypes(masterGroup);
		}

		public static readonly Guid ReferenceId = SystemParameterGroups.Tasks;

		public TasksReference(ServerConnection connection) : base(connection, ReferenceId) { }

		private TasksReference(ParameterGroup masterGroup) : base(masterGroup) { }

		public new TasksTypes Classes => (TasksTypes)base.Classes;

		protected override TasksReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is TasksType type))
				return null;

			if (type.IsTheme)
				return new ThemeObject(this);

			if (type.IsTask)
				return new TaskObject(this);

			return new TasksReferenceObject(this);
		}

		/// <summary>
		/// Выполняет задачу: процент выполнения становится полным, статус - "Выполнена" (при сохранении
		/// обязанности задачи закрываются или отменяются). Задачу с дочерними задачами в работе выполнить нельзя.
		/// </summary>
		internal void Complete(TasksReferenceObject task)
		{
			if (task.IsCompleted)
				return;

			if (GetSubtasksInProgress(task).Length > 0)
				throw new InvalidOperationException(Strings.Messages.CannotCompleteTaskWithUncompletedSubtasksError);

			task.Modify(t =>
			{
				t.Progress.Value = 1;
				t.StatusType = TaskStatus.Completed;
			});
		}

		/// <summary>
		/// Снимает задачу с выполнения: статус возвращается в "В работе".
		/// </summary>
		internal void Uncomplete(TasksReferenceObject task)
		{
			if (!task.IsCompleted)
				return;

			task.UncompleteProcess = true;
			try
			{
				task.Modify(t => t.StatusType = TaskStatus.InProgress);
			}
			finally
			{
				task.UncompleteProcess = false;
			}
		}

		/// <summary>
		/// Отменяет задачу; действующие обязанности задачи отменяются с указанным комментарием.
		/// </summary>
		internal void Cancel(TasksReferenceObject task, String comment)
		{
			if (task.IsCancelled)
				return;

			task.Assignments.Reload();
			var cancelable = task.Assignments.AsList.Where(a => a.CanCancel()).ToArray();
			if (cancelable.Length > 0)
				Assignments.AssignmentReferenceObject.Cancel(cancelable, Assignments.CancellationActionOnDependentAssignments.CancelAll, comment);

			task.Modify(t => t.StatusType = TaskStatus.Cancelled);
		}

		/// <summary>
		/// Дочерние задачи, находящиеся в работе.
		/// </summary>
		internal TasksReferenceObject[] GetSubtasksInProgress(TasksReferenceObject task)
		{
			var children = task.Children;
			if (children == null)
				return Array.Empty<TasksReferenceObject>();

			children.Reload();

			return children.OfType<TasksReferenceObject>().Where(t => t.InProgress).ToArray();
		}
	}

	/// <summary>
	/// Задача справочника "Задачи".
	/// </summary>
	public class TaskObject : TasksReferenceObject
	{
		internal TaskObject(TasksReference reference) : base(reference)
		{
		}
	}
}
