using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Задание: исполнитель, срок, важность и состояние выполнения (<see cref="AssignmentStatus"/>), файлы, материалы и
	/// комментарии. Коды полей и связей, не названные другими частями, свои для этой сборки (UUID версии 5 от имени поля).
	/// </summary>
	public class AssignmentReferenceObject : SpecialReferenceObject<AssignmentReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("62b6f4dd-f882-5947-abdc-377173b8d602");
			public static readonly Guid Description = new Guid("f175ac15-9c6f-576a-b2a6-535e11be1b7f");
			public static readonly Guid Importance = new Guid("c4586e09-5211-552b-9c43-2a25ee3920bc");
			public static readonly Guid Status = new Guid("25cfd7e0-996d-5739-a870-b0900fe35c41");
			public static readonly Guid StartDate = new Guid("ed5912eb-8569-51f5-a5cd-cf20d236fcb4");
			public static readonly Guid EndDate = new Guid("cd7e7229-c8c8-5de5-a50c-80c605fd65d4");
			public static readonly Guid PercentComplete = new Guid("15360497-5767-597e-8083-7cb34d8046b3");
			public static readonly Guid Basic = new Guid("e0d3025d-3aec-5eae-9792-221e6484df97");
		}

		public class RelationKeys
		{
			public static readonly Guid Executor = new Guid("93993c35-54fc-5311-9cd1-f39340cdb340");
			public static readonly Guid Controller = new Guid("309f2971-ff28-5c05-87cd-f0a50d70700b");
			public static readonly Guid Files = new Guid("b4cc1b04-ec3c-51a0-9777-de2aed87454c");
			public static readonly Guid LinkedMaterials = new Guid("735fce28-791b-55b0-a46c-6d13b0fdac60");
			public static readonly Guid DependentAssignments = new Guid("8aa7fe46-8ad2-58e7-9be5-09ccb4fd7a95");

			/// <summary>
			/// The task's Assignments link seen from the assignment's end.
			/// </summary>
			public static readonly Guid Task = new Guid("369f9798-ffd4-40de-9619-4fef2045856b");

			/// <summary>
			/// The comments list (<see cref="CommentLinkReference"/>).
			/// </summary>
			public static readonly Guid Comments = CommentLinkReference.ReferenceId;
		}

		/// <summary>
		/// Разрешенные переходы состояния: из черновика задание выдается, новое принимается в работу, выполненное
		/// закрывается или возвращается на доработку; незавершенное можно приостановить или отменить.
		/// </summary>
		private static readonly Dictionary<AssignmentStatus, AssignmentStatus[]> _statusTransitions = new Dictionary<AssignmentStatus, AssignmentStatus[]>
		{
			{ AssignmentStatus.Draft, new[] { AssignmentStatus.New, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.New, new[] { AssignmentStatus.InProgress, AssignmentStatus.Rejected, AssignmentStatus.Suspended, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.InProgress, new[] { AssignmentStatus.Completed, AssignmentStatus.Suspended, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.Suspended, new[] { AssignmentStatus.InProgress, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.NeedElaboration, new[] { AssignmentStatus.InProgress, AssignmentStatus.Completed, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.Completed, new[] { AssignmentStatus.Closed, AssignmentStatus.NeedElaboration } },
			{ AssignmentStatus.Rejected, new[] { AssignmentStatus.New, AssignmentStatus.Cancelled } },
			{ AssignmentStatus.Closed, new AssignmentStatus[0] },
			{ AssignmentStatus.Cancelled, new AssignmentStatus[0] },
		};

		internal AssignmentReferenceObject(AssignmentReference reference)
			: base(reference)
		{
		}

		public new AssignmentType Class => (AssignmentType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public StringParameter Description => (StringParameter)this[FieldKeys.Description];

		/// <summary>
		/// Важность (значение <see cref="AssignmentImportance"/>).
		/// </summary>
		public Int32Parameter Importance => (Int32Parameter)this[FieldKeys.Importance];

		/// <summary>
		/// Состояние (значение <see cref="AssignmentStatus"/>).
		/// </summary>
		public Int32Parameter Status => (Int32Parameter)this[FieldKeys.Status];

		public AssignmentStatus StatusType
		{
			get => (AssignmentStatus)Status.Value;
			set => Status.Value = (int)value;
		}

		public DateTimeParameter StartDate => (DateTimeParameter)this[FieldKeys.StartDate];

		public DateTimeParameter EndDate => (DateTimeParameter)this[FieldKeys.EndDate];

		/// <summary>
		/// Процент выполнения (1 — выполнено полностью).
		/// </summary>
		public PercentParameter PercentComplete => (PercentParameter)this[FieldKeys.PercentComplete];

		/// <summary>
		/// Базовая обязанность задачи.
		/// </summary>
		public BooleanParameter Basic => (BooleanParameter)this[FieldKeys.Basic];

		public bool IsDraft => StatusType == AssignmentStatus.Draft;

		public bool IsCancelled => StatusType == AssignmentStatus.Cancelled;

		/// <summary>
		/// Как задание принимается исполнителями.
		/// </summary>
		public virtual AssignmentAcceptType AcceptType => AssignmentAcceptType.AllExecutors;

		public User Executor
		{
			get => GetObject(RelationKeys.Executor) as User;
			set => SetLinkedObject(RelationKeys.Executor, value);
		}

		/// <summary>
		/// Контролёр задания.
		/// </summary>
		public User Controller
		{
			get => GetObject(RelationKeys.Controller) as User;
			set => SetLinkedObject(RelationKeys.Controller, value);
		}

		/// <summary>
		/// Задача, обязанностью которой является задание.
		/// </summary>
		public ReferenceObject Task
		{
			get => GetObject(RelationKeys.Task);
			set => SetLinkedObject(RelationKeys.Task, value);
		}

		public ReferenceObjectCollection<FileReferenceObject> Files
			=> Links.ToMany[RelationKeys.Files].Objects as ReferenceObjectCollection<FileReferenceObject>;

		public List<ReferenceObject> LinkedMaterials => GetObjects(RelationKeys.LinkedMaterials);

		public List<AssignmentReferenceObject> DependentAssignments => GetObjects(RelationKeys.DependentAssignments).OfType<AssignmentReferenceObject>().ToList();

		/// <summary>
		/// Проверяет, разрешен ли переход из одного состояния в другое (переход в то же состояние разрешен).
		/// </summary>
		public static bool CanChangeStatus(AssignmentStatus oldStatus, AssignmentStatus newStatus)
		{
			return oldStatus == newStatus || _statusTransitions.TryGetValue(oldStatus, out var allowed) && allowed.Contains(newStatus);
		}

		/// <summary>
		/// Процент выполнения меняется только у задания в работе; выполненное задание выполнено полностью.
		/// </summary>
		public static bool CanChangePercentComplete(AssignmentStatus status, double newValue)
		{
			switch (status)
			{
				case AssignmentStatus.InProgress:
				case AssignmentStatus.NeedElaboration:
					return newValue >= 0d && newValue <= 1d;
				case AssignmentStatus.Completed:
					return newValue == 1d;
				default:
					return false;
			}
		}

		/// <summary>
		/// Задание можно отменить, пока оно не закрыто, не выполнено и не отменено.
		/// </summary>
		public bool CanCancel()
		{
			return CanChangeStatus(StatusType, AssignmentStatus.Cancelled) && !IsCancelled;
		}

		public override bool CanChangeParameter(Parameter p, object newValue)
		{
			if (p.ParameterInfo.Guid == FieldKeys.Status && !Reference.Connection.IsSystem)
				return CanChangeStatus((AssignmentStatus)(int)p.Value, (AssignmentStatus)(int)newValue);

			return base.CanChangeParameter(p, newValue);
		}

		/// <summary>
		/// Вызывается при изменении параметра исполнителя: задание принимается в работу, когда исполнитель приступил к нему
		/// (при приеме первым исполнителем — первым же), и выполняется, когда выполнили все исполнители.
		/// </summary>
		internal virtual void OnExecutorParameterChanged(AssignmentExecutorReferenceObject executor, Parameter p, object oldValue)
		{
			if (p.ParameterInfo.Guid != AssignmentExecutorReferenceObject.FieldKeys.Status || !Changing)
				return;

			var executors = GetObjects(executor.Reference.ParameterGroup.Guid).OfType<AssignmentExecutorReferenceObject>().ToList();
			if (!executors.Contains(executor))
				executors.Add(executor);

			if (executor.StatusType == AssignmentStatus.InProgress && StatusType == AssignmentStatus.New &&
				(AcceptType != AssignmentAcceptType.AllExecutors || executors.All(e => e.StatusType != AssignmentStatus.New)))
			{
				StatusType = AssignmentStatus.InProgress;
			}
			else if (executors.All(e => e.StatusType == AssignmentStatus.Completed) && CanChangeStatus(StatusType, AssignmentStatus.Completed))
			{
				StatusType = AssignmentStatus.Completed;
			}
		}

		/// <summary>
		/// Добавляет комментарий к заданию (сохраняется вместе с заданием).
		/// </summary>
		/// <param name="text">Текст комментария.</param>
		/// <param name="caption">Заголовок комментария.</param>
		public CommentLinkReferenceObject CreateComment(string text, string caption)
		{
			var comment = (CommentLinkReferenceObject)CreateListObject(RelationKeys.Comments);
			comment.Caption.Value = caption;
			comment.Text.Value = text;
			return comment;
		}

		/// <summary>
		/// Закрывает выполненное задание с комментарием (пустой комментарий не добавляется).
		/// </summary>
		public void Close(string comment)
		{
			this.Modify(assignment =>
			{
				assignment.StatusType = AssignmentStatus.Closed;
				if (!String.IsNullOrEmpty(comment))
					assignment.CreateComment(comment, String.Empty);
			});
		}

		/// <summary>
		/// Закрывает задания.
		/// </summary>
		public static void Close(AssignmentReferenceObject[] assignments)
		{
			if (assignments == null)
				throw new ArgumentNullException(nameof(assignments));

			foreach (var assignment in assignments)
				assignment.Close(String.Empty);
		}

		/// <summary>
		/// Отменяет задание; зависимые задания отменяются вместе с ним или лишь отвязываются.
		/// </summary>
		public void Cancel(CancellationActionOnDependentAssignments action, string comment)
		{
			Cancel(new[] { this }, action, comment);
		}

		/// <summary>
		/// Отменяет задания; зависимые задания отменяются вместе с ними или лишь отвязываются.
		/// </summary>
		/// <param name="comment">Комментарий отмены; <c>null</c> — без комментария.</param>
		public static void Cancel(AssignmentReferenceObject[] assignments, CancellationActionOnDependentAssignments action, string comment)
		{
			if (assignments == null)
				throw new ArgumentNullException(nameof(assignments));

			foreach (var assignment in assignments)
			{
				var dependents = assignment.DependentAssignments;

				assignment.Modify(a =>
				{
					a.StatusType = AssignmentStatus.Cancelled;
					if (!String.IsNullOrEmpty(comment))
						a.CreateComment(comment, String.Empty);
					if (action == CancellationActionOnDependentAssignments.RemoveLinkDependentAssignments)
						a.ClearLinks(RelationKeys.DependentAssignments);
				});

				if (action == CancellationActionOnDependentAssignments.CancelAll)
					Cancel(dependents.Where(d => d.CanCancel()).ToArray(), action, comment);
			}
		}
	}

	/// <summary>
	/// Служебная записка.
	/// </summary>
	public class MemoReferenceObject : AssignmentReferenceObject
	{
		internal MemoReferenceObject(AssignmentReference reference) : base(reference) { }
	}

	/// <summary>
	/// Задание со списком исполнителей.
	/// </summary>
	public class AssignmentWithExecutorsListObject : AssignmentReferenceObject
	{
		internal AssignmentWithExecutorsListObject(AssignmentReference reference) : base(reference) { }
	}

	/// <summary>
	/// Групповое задание: по заданию на каждого исполнителя.
	/// </summary>
	public class GroupAssignmentReferenceObject : AssignmentReferenceObject
	{
		public new class RelationKeys : AssignmentReferenceObject.RelationKeys
		{
			public static readonly Guid ExecutorsAssignments = new Guid("0ababe2e-a8ee-58a8-a92f-b029179f7711");
		}

		private ExecutorCandidatesManager _executorCandidates;

		internal GroupAssignmentReferenceObject(AssignmentReference reference) : base(reference) { }

		/// <summary>
		/// Задания исполнителей.
		/// </summary>
		public ReferenceObjectCollection<AssignmentReferenceObject> ExecutorsAssignments
			=> Links.ToMany[RelationKeys.ExecutorsAssignments].Objects as ReferenceObjectCollection<AssignmentReferenceObject>;

		/// <summary>
		/// Кандидаты в исполнители (изменения состава исполнителей до их применения).
		/// </summary>
		public ExecutorCandidatesManager ExecutorCandidates => _executorCandidates ?? (_executorCandidates = new ExecutorCandidatesManager(this));
	}
}
