using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Tasks.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Tasks
{
	/// <summary>
	///	Объект справочника "Задачи". Базовый объект-обертка для задачи.
	/// </summary>
	public class TasksReferenceObject : SpecialReferenceObject<TasksReference>, IProgressive
	{
		/// <summary>
		/// Возвращает или задает значение, определяющее, разрешено ли выполнить процесс снятия задачи с исполнения.
		/// </summary>
		internal Boolean UncompleteProcess { get; set; }
		private Boolean _recalculatingProgress;
		private Boolean _initCompleted;
		private DateTime _currentTargetDate;

		/// <summary>
		///	Инициализирует новый экземпляр класса SelroLia.DOCs.Model.References.Tasks.TasksReferenceObject.
		/// </summary>
		/// <param name="reference">Ссылка на справочник, которому будет принадлежать данный объект. Не может быть равен null.</param>
		internal TasksReferenceObject(TasksReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Класс задачи.
		/// </summary>
		public new TasksType Class => (TasksType)base.Class;

		/// <summary>
		/// Возвращает значение, показывающее, является ли данный объект задачей.
		/// </summary>
		public Boolean IsTask => this is TaskObject;

		/// <summary>
		/// Возвращает значение, показывающее, является ли данный объект темой.
		/// </summary>
		public Boolean IsTheme => this is ThemeObject;

		/// <summary>
		/// Выполнена ли задача.
		/// </summary>
		public Boolean IsCompleted => StatusType == TaskStatus.Completed;

		/// <summary>
		/// В работе ли задача.
		/// </summary>
		public Boolean InProgress => StatusType == TaskStatus.InProgress;

		/// <summary>
		/// Отменена ли задача.
		/// </summary>
		public Boolean IsCancelled => StatusType == TaskStatus.Cancelled;

		/// <summary>
		/// Просрочена ли задача.
		/// </summary>
		public Boolean IsOverdue
		{
			get
			{
				// Only the date parts are compared, so a task due today is not overdue until the
				// next day; no target date means never overdue.
				if (!TargetDate.IsEmpty)
					return TargetDate.Value.Date < DateTime.Now.Date;

				return false;
			}
		}

		/// <summary>
		/// Поддерживается ли автоматическое создание обязанностей
		/// </summary>
		public Boolean IsSupportedAutoCreationAssignments => !AssignmentsAutoCreationIsDisabled;

		/// <summary>
		/// Значение перечисления статуса задачи
		/// </summary>
		public TaskStatus StatusType
		{
			get => (TaskStatus)Status.Value;
			set => Status.Value = (Int32)value;
		}

		/// <summary>
		/// Вызывается перед началом редактирования объекта.
		/// </summary>
		/// <returns>True — редактирование разрешено, False — нельзя редактировать, отменить редактирование.</returns>
		protected override Boolean OnBeginingChanges()
		{
			if (IsCancelled)
				throw new InvalidOperationException(Strings.Messages.CannotEditCanceledTaskError);

			return base.OnBeginingChanges();
		}

		/// <summary>
		/// Вызывается после начала редактирования объекта.
		/// </summary>
		/// <param name="isAdded">True — редактируется создаваемый объект, False — редактируемый объект существовал ранее.</param>
		protected override void OnBeginChanges(Boolean isAdded)
		{
			base.OnBeginChanges(isAdded);

			// Defaults are copied from the parent only for a new object that is not made from a
			// prototype, so a prototype's values are not overwritten.
			if (isAdded && Parent != null && Prototype == null)
				InitializeParameters();

			// Remembers whether an existing task was already completed when editing began;
			// CheckCompletion uses it to detect a return to in-progress.
			_initCompleted = IsCompleted && !isAdded;
			// Snapshot of the target date at edit start, compared on save to decide whether the
			// basic duty's dates must follow.
			_currentTargetDate = TargetDate.Value;
		}

		/// <summary>
		/// Инициализирует параметры задачи относительно параметров родительской задачи
		/// </summary>
		private void InitializeParameters()
		{
			if (!(Parent is TasksReferenceObject parentTask))
				return;

			LocalElement.Value = parentTask.LocalElement;
			AssignmentsAutoCreationIsDisabled.Value = parentTask.AssignmentsAutoCreationIsDisabled;
			Importance.Value = parentTask.Importance;
			AutomaticCalculation.Value = parentTask.AutomaticCalculation;

			// Despite the variable name, this reads this task's own target date, not the parent's.
			var parentTargetDate = TargetDate.GetDateTime();
			// The default target is today at 17:00; a target date earlier than that is raised to
			// it.
			var defaultTargetDate = DateTime.Today + new TimeSpan(17, 0, 0);

			if (parentTargetDate < defaultTargetDate)
				TargetDate.Value = defaultTargetDate;
		}

		/// <summary>
		/// Вызывается перед сохранением объекта.
		/// </summary>
		/// <param name="isAdded">True — объект новый, False — объект был изменен.</param>
		protected override void OnSave(Boolean isAdded)
		{
			// The _recalculatingProgress guard stops a progress-only save from
			// RecalculateProgressByAssignments from creating or reassigning the basic duty again.
			if (!_recalculatingProgress && Executor != null && IsSupportedAutoCreationAssignments
				&& InProgress)
				CreateAssignment(Executor, true);

			// _currentTargetDate is captured in OnBeginChanges, so the basic duty's end date is
			// moved only when the target date changed during this edit and is not empty.
			if (!TargetDate.IsEmpty && _currentTargetDate != TargetDate.Value)
				ChangeBasicAssignmentDate();

			base.OnSave(isAdded);
		}

		/// <summary>
		/// Изменяет дату исполнения обязанности согласно дате выполнения задачи
		/// </summary>
		private void ChangeBasicAssignmentDate()
		{
			var basicAssignment = GetCurrentBasicAssignment();
			if (basicAssignment == null)
				return;

			// даты обязанности и типового объекта совпадают
			if (basicAssignment.EndDate.Value.Date == TargetDate.Value.Date)
				return;

			var (startDate, endDate) = GetAssignmentPeriod(basicAssignment);
			var currentTaskWithoutTargetDate = _currentTargetDate ==
				TargetDate.EmptyValue;

			basicAssignment.Modify(ba =>
			{
				// The start date is moved only when the task had no target date before this edit;
				// otherwise the duty keeps its original start and only its end follows the new
				// target.
				if (currentTaskWithoutTargetDate)
					ba.StartDate.Value = startDate;

				ba.EndDate.Value = endDate;
			});
		}

		/// <summary>
		/// Рассчитывает период для обязанности согласно исполнителю, дате выполнения задачи и календарю исполнителя
		/// </summary>
		/// <param name="assignment">Обязанность</param>
		/// <returns>Период исполнения обязанности</returns>
		private (DateTime startDate, DateTime endDate) GetAssignmentPeriod(AssignmentReferenceObject assignment)
		{
			var currentDate = DateTime.Now;
			var targetDate = (!TargetDate.IsEmpty ? TargetDate.Value : assignment.EndDate.Value).Date;
			// True only when the task is not overdue and a target date exists; despite the name,
			// it selects the task's target date as the base, otherwise the current date is used.
			var isOverdueTargetDate = !IsOverdue && targetDate != TargetDate.EmptyValue;
			var executor = assignment.Executor;
			// With no executor the global calendar is used; either calendar may be null, and then
			// the period is computed without work time.
			var calendar = executor == null ? Reference.Connection.References.GlobalParameters?.GlobalCalendar : executor.Calendar;
			var workTimeManager = calendar?.WorkTimeManager;
			var workTimeManagerIsEnable = workTimeManager != null && !workTimeManager.IsEmpty;
			// With an empty or missing work-time manager the start is simply now; otherwise it is
			// the next working moment after now.
			var newStartDate = workTimeManagerIsEnable ? workTimeManager.GetNextWorkTime(currentDate) : currentDate;
			var baseDate = isOverdueTargetDate ? targetDate : currentDate;
			// The base date is pushed to 23:59 of its day, and the next line adds 59 seconds, so a
			// target of 14 March gives an end of 14 March 23:59:59 when no work calendar applies.
			baseDate = baseDate.Date.AddHours(23).AddMinutes(59);
			var currentEventDate = baseDate.AddSeconds(59);
			var newEndDate = workTimeManagerIsEnable ?
				workTimeManager.GetWorkDayEnd(isOverdueTargetDate ? targetDate : newStartDate) :
				currentEventDate;

			// When the work calendar reports a day end already passed while today still lasts
			// (before 23:59:59), start and end both collapse to the current moment, so the duty
			// never ends in the past.
			if (newEndDate <= currentDate && currentDate < currentEventDate)
				newEndDate = newStartDate = currentDate;

			return (newStartDate, newEndDate);
		}

		/// <summary>
		/// Вызывается перед этапом сохранения объекта в журнале событий и соответствующие данные будут заменены данными с текущего сервера БД и переданы данному объекту
		/// Сохранить измененный объект в базе данных связанного БД сервера
		/// </summary>
		/// <returns>true - объект был сохранен в базе данных, false - объект уже был сохранен в базе данных и изменений не вносилось</returns>
		protected override Boolean OnSaving()
		{
			// A finished or cancelled task winds up its duties on save; any other task only has
			// its progress recalculated.
			if (IsCompleted || IsCancelled)
				CompleteAssignments();
			else
				RecalculateProgressByAssignments();

			return base.OnSaving();
		}

		/// <summary>
		/// Вызывается после изменения значения параметра.
		/// </summary>
		/// <param name="p">Параметр, значение которого было изменено.</param>
		/// <param name="oldValue">Старое значение параметра.</param>
		protected override void OnParameterChanged(Parameter p, Object oldValue)
		{
			base.OnParameterChanged(p, oldValue);
			CheckCompletion();
		}

		/// <summary>
		/// Вызывается при добавлении или удалении объекта, на который ссылается данный объект.
		/// </summary>
		/// <param name="link">Информация о связи, в которой был выполнен перенос.</param>
		/// <param name="addedObject">Объект, на который будет ссылаться данный объект.</param>
		/// <param name="removedObject">Объект, который перестанет быть ссылаться данный объект.</param>
		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			if (link == null)
				return;

			// A disconnected user can never be linked as executor, even on a new task;
			// CanChangeLink gives the same answer without throwing.
			if (link.LinkGroup.Guid == RelationKeys.Executor && addedObject is User user
				&& user.Class.IsDisconnectedUser)
				throw new InvalidOperationException(Strings.Messages.ExecutorIsDisconnectedError);

			// Only additions are refused, and only on existing completed tasks; removals and new
			// tasks pass through.
			if (addedObject != null && IsCompleted && !IsAdded)
			{
				if (link.LinkGroup.Guid == RelationKeys.Assignments)
					throw new InvalidOperationException(Strings.Messages.CannotChangeAssignmentsForCompletedObject);

				if (link.LinkGroup.Guid == RelationKeys.Executor)
					throw new InvalidOperationException(Strings.Messages.CannotChangeExecutorForCompletedObject);
			}

			base.OnLinkChanged(link, addedObject, removedObject);
		}

		/// <summary>
		///	Определяет возможность установки нового значения параметра в объект.
		/// </summary>
		/// <param name="p">Параметр, значение которого необходимо установить.</param>
		/// <param name="newValue">Новое значение параметра.</param>
		/// <returns>Возвращает true, если значение параметра можно применять; false - в противном случае.</returns>
		public override Boolean CanChangeParameter(Parameter p, Object newValue)
		{
			var guid = p.ParameterInfo.Guid;

			if (IsCancelled)
				return false;

			// A completed task allows only its status to change, which lets it be reopened.
			if (IsCompleted && guid != FieldKeys.Status)
				return false;

			if (guid == FieldKeys.AutomaticCalculation)
				return CanChangeAutoCalculation();

			// Only the author may change the target date.
			if (guid == FieldKeys.TargetDate && !IsAuthorCurrentUser())
				return false;

			return base.CanChangeParameter(p, newValue);
		}

		/// <summary>
		/// Проверяет, можно ли переходить в заданный статус
		/// </summary>
		/// <param name="status">Статус</param>
		public Boolean CanChangeStatus(TaskStatus status)
		{
			/*
             * В работе <-> Выполнена
             * В работе <-> Отменена
             */
			if (StatusType == status)
				return false;

			switch (StatusType)
			{
				// Cancelled is final: no transition out of it is allowed.
				case TaskStatus.Cancelled:
					return false;
				case TaskStatus.InProgress:
					return status == TaskStatus.Completed || status == TaskStatus.Cancelled;
				case TaskStatus.Completed:
					return status == TaskStatus.InProgress;
			}

			return false;
		}

		/// <summary>
		/// Определяет, разрешено ли закреплять связь.
		/// </summary>
		/// <param name="link">Связь, в котором может быть выполнено добавление или удаление объекта.</param>
		/// <param name="addObject">Объект, который будет добавлен в связь.</param>
		/// <param name="removeObject">Объект, который будет удален из связи.</param>
		/// <returns>true - разрешено, false - не разрешено.</returns>
		public override Boolean CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			var guid = link.LinkGroup.Guid;

			// On a completed task only linked materials may still change.
			if (IsCompleted && guid != RelationKeys.LinkedMaterials)
				return false;

			if (guid == RelationKeys.Executor && addObject is User user && user.Class.IsDisconnectedUser)
				return false;

			return base.CanChangeLink(link, addObject, removeObject);
		}

		/// <summary>
		/// Проверка, является ли владелец объекта, текущим пользователем
		/// </summary>
		protected Boolean IsAuthorCurrentUser()
		{
			return SystemFields.AuthorId == Reference.Connection.ClientView.UserId;
		}

		/// <summary>
		/// Вызывается перед моментом применения изменений в базе данных и соответствующие данные будут заменены данными с текущего сервера БД и переданы данному объекту
		/// </summary>
		/// <param name="endChanges">true - пользователь вызвал метод End(), false - в противном случае</param>
		/// <returns>В данной реализации всегда возвращается true</returns>
		protected override Boolean OnApplyingChanges(Boolean endChanges)
		{
			// A task cannot be created already cancelled.
			if (IsAdded && IsCancelled)
				throw new InvalidOperationException(Strings.Messages.CreateCanceledTaskError);

			return base.OnApplyingChanges(endChanges);
		}

		/// <summary>
		/// Вызывается перед удалением объекта.
		/// </summary>
		/// <returns>True — удаление разрешено, False — отменить процесс удаления.</returns>
		protected override Boolean OnDeleting()
		{
			// Only an administrator or the task's author may delete it.
			if (!Reference.Connection.IsAdministrator && !IsAuthorCurrentUser())
				throw new InvalidOperationException(Strings.Messages.AdministratorOrAuthorOnlyCanDeleteTasks);

			return base.OnDeleting();
		}

		/// <summary>
		/// Вызывается после удаление объекта.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			Assignments.Reload();

			// After reload, a task with no duties has nothing to cancel.
			if (Assignments.CountLoaded == 0)
				return;

			var exceptions = new List<Exception>();

			// Удаление обязанностей
			foreach (var assignment in Assignments.AsList.Where(a => a.CanCancel()))
			{
				try
				{
					assignment.Cancel(
						CancellationActionOnDependentAssignments.CancelAll,
						string.Format(Strings.Texts.CanceledByReasonTaskRemovalText, Name));
				}
				catch (Exception e)
				{
					exceptions.Add(e);
				}
			}

			if (exceptions.Count > 0)
				throw new AggregateException(exceptions);
		}

		/// <summary>
		/// Определяет, надо-ли автоматически расчитывать процент выполнения по результатам обязанностей
		/// </summary>
		/// <returns>Признак состояния</returns>
		public Boolean IsAutoCalculateProgress()
		{
			var existsChildren = HasChildren;

			// Идентификация типовой задачи
			if (MasterObject is AssignmentReferenceObject)
			{
				Children.Reload();
				existsChildren = Children.CountLoaded > 0;
			}

			// Состояние выполнена или параметр установлен (и есть подзадачи)
			return IsCompleted || AutomaticCalculation && existsChildren;
		}

		/// <summary>
		/// Создает обязанность.
		/// </summary>
		/// <param name="executor">Исполнитель обязанности.</param>
		/// <param name="isBasic">Является ли создаваемая обязанность базовой.</param>
		/// <param name="shouldSaved">Требуется ли сохранять обязанность</param>
		/// <returns>Созданный объект обязанности.</returns>
		public AssignmentReferenceObject CreateAssignment(User executor, Boolean isBasic, Boolean shouldSaved = true)
		{
			return CreateAssignment(executor, null, isBasic, shouldSaved);
		}

		/// <summary>
		/// Создает обязанность.
		/// </summary>
		/// <param name="executor">Исполнитель обязанности.</param>
		/// <param name="type">Тип обязанности</param>
		/// <param name="isBasic">Является ли создаваемая обязанность базовой.</param>
		/// <param name="shouldSaved">Требуется ли сохранять обязанность</param>
		/// <returns>Созданный объект обязанности.</returns>
		public AssignmentReferenceObject CreateAssignment(User executor, AssignmentType type, Boolean isBasic,
			Boolean shouldSaved = true)
		{
			if (executor?.Class.IsDisconnectedUser ?? false)
				throw new InvalidOperationException(Strings.Messages.ExecutorIsDisconnectedError);

			// Изменение исполнителя в существующей базовой обязанности
			if (isBasic)
			{
				// A request for a basic duty first reuses the current active basic duty, changing
				// only its executor. A new one is created only when none exists.
				var basicAssignment = ChangeExecutorOfBasicAssignment(executor);
				if (basicAssignment != null)
					return basicAssignment;
			}

			// Создание новой обязанности
			var assignment = (AssignmentReferenceObject)(type == null ?
				Assignments.Reference.CreateReferenceObject() :
				Assignments.Reference.CreateReferenceObject(type));
			assignment.Modify(assignmentObj =>
			{
				// A new, unsaved task is not set as the duty's task here; instead the duty is
				// added to the task's link list after saving below.
				if (!IsNew)
					assignmentObj.Task = this;

				assignmentObj.Name.Value = Name;
				assignmentObj.Importance.Value = Importance;

				var newNote = string.Format(Strings.Texts.NotifyResponsibleText, this);

				assignmentObj.Description.Value = Description.IsEmpty ?
					newNote :
					$"{newNote}{Environment.NewLine}{Description.Value}";

				assignmentObj.AttachToMasterObject = true;

				if (isBasic)
					assignmentObj.Basic.Value = true; // Установить обязанность как базовую

				if (executor != null)
				{
					assignmentObj.Executor = executor;
				}
				else
				{
					// Without an executor, dates come from the task's target date and the global
					// calendar; with an executor they are left to the duty itself.
					var period = GetAssignmentPeriod(assignmentObj);
					assignmentObj.StartDate.Value = period.startDate;
					assignmentObj.EndDate.Value = period.endDate;
				}

				if (shouldSaved)
				{
					// When shouldSaved is false the duty is returned still in edit mode and
					// unlinked, and the caller must finish it.
					assignmentObj.EndChanges();

					// Для существующих заданий изменения будут сохранены отдельно
					if (IsNew)
						AddLinkedAssignment(assignmentObj); // Добавить обязанность в задачу
				}
			});

			return assignment;
		}

		/// <summary>
		/// Пересчитывает процент выполнения задачи по результатам создания или закрытия обязанности
		/// </summary>
		public void RecalculateProgressByAssignments()
		{
			// Runs only when automatic calculation is on, yet returns early when
			// IsAutoCalculateProgress is true, so the sum below runs only when the task has no
			// subtasks and is not completed.
			if (!AutomaticCalculation)
				return;

			if (IsAutoCalculateProgress())
				return;

			Assignments.Reload();

			var assignments = Assignments.AsList.Where(assignment =>
				!assignment.IsCancelled).ToList();
			var finishedStatuses = new[] { AssignmentStatus.Closed, AssignmentStatus.Completed };
			// Closed or completed duties count as 1 whatever their stored percent; cancelled
			// duties are excluded. With three duties at 1, 0.5 and 0, progress is 1.5 / 3 = 0.5.
			var totalPercent = assignments.Sum(assignment =>
				finishedStatuses.Contains(assignment.StatusType) ? 1 : assignment.PercentComplete.Value);
			// With no active duties progress becomes 0 rather than dividing by zero.
			var progress = assignments.Count > 0 ? totalPercent / assignments.Count : 0;

			// An approximate comparison skips a save when the computed value differs from the
			// stored one only by floating-point noise.
			if (Progress.Value.IsApproximatelyEqualTo(progress))
				return;

			try
			{
				_recalculatingProgress = true;

				this.Modify(o =>
				{
					o.Progress.Value = progress;
				});
			}
			finally
			{
				_recalculatingProgress = false;
			}
		}

		/// <summary>
		/// Назначить обязанность
		/// </summary>
		/// <param name="newExecutor">Исполнитель</param>
		/// <returns>Признак выполнения</returns>
		public Boolean AppointExecutor(User newExecutor)
		{
			if (newExecutor?.Class.IsDisconnectedUser ?? false)
				throw new InvalidOperationException(Strings.Messages.ExecutorIsDisconnectedError);

			// Assigning the same executor does nothing and returns false, so no duty is created or
			// changed.
			if (newExecutor == Executor)
				return false;

			// Изменить автоматическое создание обязанностей, т.к. после обновления исполнителя
			// старые обязанности, не являющиеся текущими, снимаются с исполнения и создаётся новая
			// и в таком случае свойство автоматического создания обязанностей
			// уже не проверяет существует ли типовая обязанность
			this.Modify(t =>
			{
				t.Executor = newExecutor;
			});

			// The auto-creation flag is read only after the executor has been saved on the task.
			var autoCreation = IsSupportedAutoCreationAssignments;

			// Текущая типовая обязанность
			var basicAssignment = GetCurrentBasicAssignment(true);
			if (basicAssignment != null)
			{
				// A completed basic duty is closed rather than reassigned, and a new basic duty is
				// then created if auto-creation allows it.
				if (basicAssignment.StatusType == AssignmentStatus.Completed)
					basicAssignment.Close(string.Empty);
				else
				{
					ChangeExecutorOfBasicAssignment(newExecutor);
					// The existing basic duty was reassigned, so no second basic duty may be
					// created.
					autoCreation = false; // Уже изменили существующую обязанность
				}
			}

			// Создание типовой обязанности
			if (autoCreation)
				CreateAssignment(newExecutor, true);

			return true;
		}

		/// <summary>
		/// Изменяет исполнителя у базовой обязанности, если нужно
		/// </summary>
		/// <param name="newExecutor">Новый исполнитель</param>
		/// <returns>Обязанность, у которой был изменен исполнитель или null</returns>
		private AssignmentReferenceObject ChangeExecutorOfBasicAssignment(User newExecutor)
		{
			var basicAssignment = GetCurrentBasicAssignment();
			// Returns the duty unchanged, or null, when there is nothing to reassign; callers
			// treat a non-null result as "handled".
			if (basicAssignment == null || newExecutor == basicAssignment.Executor)
				return basicAssignment;

			// Обновление исполнителя
			basicAssignment.Modify(ca =>
			{
				ca.Executor = newExecutor;
				var text = newExecutor == null ?
					Strings.Texts.ChangedAssignmentNullExecutorText :
					string.Format(Strings.Texts.ChangedAssignmentExecutorText, newExecutor.FullName);
				// Each executor change leaves a comment on the duty; a null executor gets its own
				// text.
				ca.CreateComment(text, Strings.Texts.AssignmentExecutorChangingText);
			});

			return basicAssignment;
		}

		/// <summary>
		/// Выполняет задачу.
		/// </summary>
		public void Complete()
		{
			Reference.Complete(this);
		}

		/// <summary>
		/// Снимает с выполнения.
		/// </summary>
		public void Uncomplete()
		{
			Reference.Uncomplete(this);
		}

		/// <summary>
		/// Отменяет выполнение задачи
		/// </summary>
		/// <param name="comment">Комментарий или обоснование отмены выполнения</param>
		public void Cancel(String comment = null)
		{
			Reference.Cancel(this, comment);
		}

		/// <summary>
		/// Возвращает дочерние задачи в работе.
		/// </summary>
		public TasksReferenceObject[] GetSubtasksInProgress()
		{
			return Reference.GetSubtasksInProgress(this);
		}

		/// <summary>
		/// Возвращает текущую типовую обязанность
		/// </summary>
		/// <param name="includingInactive">Включая снятые с исполнения</param>
		/// <returns>Типовая обязанность или null</returns>
		private AssignmentReferenceObject GetCurrentBasicAssignment(Boolean includingInactive = false)
		{
			var notActiveStatuses = new[]
			{
				AssignmentStatus.Completed,
				AssignmentStatus.Closed,
				AssignmentStatus.Cancelled
			};

			Assignments.Reload();
			// Uses the first basic duty in load order; by default duties that are completed,
			// closed or cancelled are ignored.
			var basicAssignments = Assignments.AsList.Where(assignment => assignment.Basic);
			return includingInactive ?
				basicAssignments.FirstOrDefault() :
				basicAssignments.FirstOrDefault(assignment => !notActiveStatuses.Contains(assignment.StatusType));
		}

		/// <summary>
		/// Проверяет выполнена ли задача
		/// </summary>
		private void CheckCompletion()
		{
			// Ограничение процента
			var percent = Progress.Value;
			// Progress is clamped to the range 0..1 before it is compared or written, so 1.2
			// becomes 1 and -0.1 becomes 0.
			if (percent < 0)
				percent = 0;
			else if (percent > 1)
				percent = 1;

			if (_initCompleted)
			{
				// A completed task reopened to in-progress gets automatic calculation switched off
				// and progress forced to 0.99, so it cannot appear fully done again.
				if (InProgress)
				{
					AutomaticCalculation.Value = false; // Для существующих != InProgress
					percent = 0.99;
				}
			}

			// Writing only on a real change and only when the parameter is writable avoids
			// re-entering OnParameterChanged with the same value.
			if (!Progress.IsReadOnly && !Progress.Value.IsApproximatelyEqualTo(percent))
				Progress.Value = percent;
		}

		/// <summary>
		/// Выполняет обязанности
		/// </summary>
		private void CompleteAssignments()
		{
			Assignments.Reload();

			if (Assignments.CountLoaded == 0)
				return;

			var cancelableStatuses = new[]
			{
				AssignmentStatus.New,
				AssignmentStatus.Cancelled,
				AssignmentStatus.Suspended
			};

			var assignments = Assignments.AsList;
			var usualAssignments = assignments.Where(a =>
				cancelableStatuses.Contains(a.StatusType));
			// Duties not in New, Cancelled or Suspended are treated as basic here and closed;
			// those already closed are skipped.
			var basicAssignments = assignments.Except(usualAssignments).Where(a =>
				a.StatusType != AssignmentStatus.Closed);

			// Отменить обычные обязанности
			AssignmentReferenceObject.Cancel(usualAssignments.Where(a => !a.IsCancelled).ToArray(),
				CancellationActionOnDependentAssignments.CancelAll, null);

			// Закрыть базовые обязанности
			AssignmentReferenceObject.Close(basicAssignments.ToArray());
		}

		/// <summary>
		///	Процент выполнения задачи.
		/// </summary>
		public Double Percent => Progress;

		/// <summary>
		/// Автоматически рассчитывается процент выполнения задачи по результатам обязанностей:
		/// - true - процент выполнения рассчитывается автоматически;
		/// - false - процент выполнения устанавливается вручную.
		/// </summary>
		public Boolean AutoCalculation => AutomaticCalculation;

		/// <summary>
		/// Пересчитывает процент выполнения задачи по результатам создания или закрытия обязанности
		/// </summary>
		public void RecalculateProgress()
		{
			RecalculateProgressByAssignments();
		}

		/// <summary>
		/// Устанавливает значение параметра автоматического расчета.
		/// </summary>
		/// <param name="autoCalculation">Новое значение параметра автоматического расчета.</param>
		public void ChangeAutoCalculation(Boolean autoCalculation)
		{
			ValidateChangeAutoCalculation(true);

			this.Modify(t =>
			{
				t.AutomaticCalculation.Value = autoCalculation;
			});
		}

		/// <summary>
		/// Определяет, разрешена ли установка параметра автоматического расчета
		/// </summary>
		/// <returns>Сходу заблокированы к изменению: вехи, темы, задачи изменяемые или изменявшиеся</returns>
		public Boolean CanChangeAutoCalculation()
		{
			return ValidateChangeAutoCalculation(false);
		}

		/// <summary>
		/// Выполняет проверку, разрешена ли установка параметра автоматического расчета.
		/// </summary>
		/// <param name="throwOnError">
		/// True - сгенерировать исключение, если изменение параметра запрещено.
		/// False - вернуть значение false, не генерируя исключения.
		/// </param>
		protected virtual Boolean ValidateChangeAutoCalculation(Boolean throwOnError)
		{
			// Automatic calculation can be toggled only while the task is in progress.
			if (StatusType == TaskStatus.InProgress)
				return true;

			if (throwOnError)
				throw new InvalidOperationException(Strings.Messages.CannotChangePercentAutoCalculationError);

			return false;
		}

		/// <summary>
		/// Определяет, разрешена ли установка процента завершения задачи
		/// </summary>
		/// <returns>Сходу заблокированы к изменению: вехи, темы, задачи изменяемые или изменявшиеся</returns>
		public Boolean CanChangePercent()
		{
			return ValidateChangePercent(false);
		}

		/// <summary>
		/// Выполняет проверку, разрешена ли установка процента завершения задачи
		/// </summary>
		/// <param name="throwOnError">
		/// True - сгенерировать исключение, если изменение параметра запрещено.
		/// False - вернуть значение false, не генерируя исключения.
		/// </param>
		protected virtual Boolean ValidateChangePercent(Boolean throwOnError)
		{
			// Manual percent is allowed only in progress and only while automatic calculation is
			// off.
			if (StatusType == TaskStatus.InProgress && !AutoCalculation)
				return true;

			if (throwOnError)
				throw new InvalidOperationException(Strings.Messages.CannotChangeProgressError);

			return false;
		}

		/// <summary>
		/// Проверяет, можно ли вносить изменения в объект.
		/// </summary>
		/// <param name="throwOnError">
		/// True - сгенерировать исключение, если вносить изменения в объект запрещено.
		/// False - вернуть значение false, не генерируя исключения, если вносить изменения в объект запрещено.
		/// </param>
		/// <returns>
		/// True - вносить в объект изменения можно, False - вносить в объект изменения запрещено.
		/// </returns>
		protected override Boolean OnValidateEdit(Boolean throwOnError)
		{
			if (IsCancelled)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(Strings.Messages.CannotEditCanceledTaskError);
			}

			// UncompleteProcess lets the reopening process edit a completed task; without it any
			// edit of a completed task is refused.
			if (IsCompleted && !UncompleteProcess)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(Strings.Messages.CannotEditCompletedTaskError);
			}

			return base.OnValidateEdit(throwOnError);
		}

		/// <summary>
		/// Устанавливает значение процента завершения задачи.
		/// </summary>
		/// <param name="percent">Новое значение процента завершения задачи.</param>
		public void ChangePercent(Double percent)
		{
			ValidateChangePercent(true);

			// A near-equal percent skips the edit, so no save is triggered.
			if (Progress.Value.IsApproximatelyEqualTo(percent))
				return;

			this.Modify(t =>
			{
				t.Progress.Value = percent;
			});
		}

		/// <summary>
		/// Название задачи.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Дата выполнения.
		/// </summary>
		public DateTimeParameter TargetDate => (DateTimeParameter)this[FieldKeys.TargetDate];

		/// <summary>
		/// Процент выполнения.
		/// </summary>
		public ProgressParameter Progress => (ProgressParameter)this[FieldKeys.Progress];

		/// <summary>
		/// Описание.
		/// </summary>
		public StringParameter Description => (StringParameter)this[FieldKeys.Description];

		/// <summary>
		/// Важность.
		/// </summary>
		public Int32Parameter Importance => (Int32Parameter)this[FieldKeys.Importance];

		/// <summary>
		/// Внутренняя задача.
		/// </summary>
		public BooleanParameter LocalElement => (BooleanParameter)this[FieldKeys.LocalElement];

		/// <summary>
		/// Признак запрета автоматического создания обязанности.
		/// </summary>
		[Obsolete("Use AssignmentsAutoCreationIsDisabled")]
		public BooleanParameter NoAssignment => AssignmentsAutoCreationIsDisabled;

		/// <summary>
		/// Признак запрета автоматического создания обязанности.
		/// </summary>
		public BooleanParameter AssignmentsAutoCreationIsDisabled => (BooleanParameter)this[FieldKeys.AssignmentsAutoCreationIsDisabled];

		/// <summary>
		/// Статус задачи.
		/// </summary>
		public Int32Parameter Status => (Int32Parameter)this[FieldKeys.Status];

		/// <summary>
		/// Автоматически рассчитывается процент выполнения задачи по результатам обязанностей.
		/// </summary>
		public BooleanParameter AutomaticCalculation => (BooleanParameter)this[FieldKeys.AutomaticCalculation];

		/// <summary>
		/// Исполнитель задачи.
		/// </summary>
		public User Executor
		{
			get => GetObject(RelationKeys.Executor) as User;
			set => SetLinkedObject(RelationKeys.Executor, value);
		}

		/// <summary>
		/// Обязанности.
		/// </summary>
		public ReferenceObjectCollection<AssignmentReferenceObject> Assignments =>
			Links.ToMany[RelationKeys.Assignments].Objects as ReferenceObjectCollection<AssignmentReferenceObject>;

		/// <summary>
		/// Связанные материалы.
		/// </summary>
		public AnyReferenceLink LinkedMaterials => Links.AnyReference[RelationKeys.LinkedMaterials];

		/// <summary>
		/// Добавляет объект типа AssignmentObject в ассоциацию "Обязанности".
		/// </summary>
		/// <param name="newLinkedObject">Объект, который нужно добавить в ассоциацию.</param>
		/// <returns>
		/// Добавленный объект или, если такой уже был связан, null.
		/// </returns>
		public ReferenceObject AddLinkedAssignment(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.Assignments, newLinkedObject);
		}

		/// <summary>
		/// Удаляет объект типа AssignmentObject из ассоциации "Обязанности".
		/// </summary>
		/// <param name="linkedObject">Объект, который нужно удалить из ассоциации.</param>
		/// <returns>
		/// True - если удаление выполнено успешно, False - в противном случае,
		/// в том числе False возвращается, если связанный список не содержит указанный объект.
		/// </returns>
		public Boolean RemoveLinkedAssignment(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.Assignments, linkedObject);
		}

		/// <summary>
		/// Добавляет объект типа FileObject в ассоциацию "Связанные материалы".
		/// </summary>
		/// <param name="newLinkedObject">Объект, который нужно добавить в ассоциацию.</param>
		/// <returns>Добавленный объект или, если такой уже был связан, null.</returns>
		public ReferenceObject AddLinkedMaterial(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.LinkedMaterials, newLinkedObject);
		}

		/// <summary>
		/// Удаляет объект типа FileObject из ассоциации "Связанные материалы".
		/// </summary>
		/// <param name="linkedObject">Объект, который нужно удалить из ассоциации.</param>
		/// <returns>
		/// True - если удаление выполнено успешно, False - в противном случае,
		/// в том числе False возвращается, если связанный список не содержит указанный объект.
		/// </returns>
		public Boolean RemoveLinkedMaterial(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.LinkedMaterials, linkedObject);
		}

		/// <summary>
		/// Создает объект для хранения параметров ReferenceObject.
		/// </summary>
		/// <returns>
		/// Возвращает созданный объект для хранения параметров ReferenceObject.
		/// </returns>
		protected override ReferenceObjectParameters CreateParameters()
		{
			return new TasksReferenceObjectParameters(this);
		}

		/// <summary>
		/// Класс, предоставляющий доступ к параметрам объекта типа SelroLia.DOCs.Model.References.Tasks.TasksReferenceObject.
		/// </summary>
		private sealed class TasksReferenceObjectParameters : ReferenceObjectParameters
		{
			/// <summary>
			/// Инициализирует новый экземпляр класса SelroLia.DOCs.Model.References.Tasks.TasksReferenceObject.TasksReferenceObjectParameters.
			/// </summary>
			/// <param name="owner">Владелец параметров. Не может быть равен null.</param>
			public TasksReferenceObjectParameters(ReferenceObject owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Создает объект, описывающий значение параметра соответствующего типа.
			/// </summary>
			/// <param name="info">Информация о параметре, значение которого требуется создать.</param>
			/// <returns>
			/// Возвращает объект, описывающий значение параметра соответствующего типа.
			/// </returns>
			protected override Parameter CreateParameter(ParameterInfo info)
			{
				// Progress is the only field given its own parameter type, ProgressParameter;
				// every other field falls through to the base factory. The null-conditional lets a
				// null info reach the base unchanged.
				if (info?.Guid == FieldKeys.Progress)
					return new ProgressParameter(this, info);

				return base.CreateParameter(info);
			}
		}

		/// <summary>
		/// Содержит идентификаторы полей справочника задач.
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Название задачи.
			/// </summary>
			public static readonly Guid Name = new("ed1a8726-eaa5-411e-94d0-2eeec405ca1e");

			/// <summary>
			/// Дата выполнения.
			/// </summary>
			public static readonly Guid TargetDate = new("d8881022-b868-48aa-9e42-db1f1148f9e7");

			/// <summary>
			/// Процент выполнения.
			/// </summary>
			public static readonly Guid Progress = new("5b2bfd26-98ea-46e7-a3f8-e168d9959beb");

			/// <summary>
			/// Описание.
			/// </summary>
			public static readonly Guid Description = new("993d9a74-75e4-469d-89aa-2d63aad48280");

			/// <summary>
			/// Важность.
			/// </summary>
			public static readonly Guid Importance = new("d69fce47-3253-4418-b489-ab2ced3acd71");

			/// <summary>
			/// Внутренняя задача.
			/// </summary>
			public static readonly Guid LocalElement = new("24bb54a9-3905-49d4-9f4e-6c34d839dbf7");

			/// <summary>
			/// Признак запрета автоматического создания обязанности.
			/// </summary>
			[Obsolete("Use AssignmentsAutoCreationIsDisabled")]
			public static readonly Guid NoAssignment = new("0dff32fe-af16-4385-a0c1-7cf869c597f9");

			/// <summary>
			/// Признак запрета автоматического создания обязанности.
			/// </summary>
			public static readonly Guid AssignmentsAutoCreationIsDisabled = new("0dff32fe-af16-4385-a0c1-7cf869c597f9");

			/// <summary>
			/// Автоматически рассчитывается процент выполнения задачи по результатам обязанностей.
			/// </summary>
			public static readonly Guid AutomaticCalculation = new("70a4f71a-64c7-4328-926a-b685639b7469");

			/// <summary>
			/// Статус задачи.
			/// </summary>
			public static readonly Guid Status = new("00800bb7-a308-4e10-a123-9066990b8662");
		}

		/// <summary>
		/// Содержит идентификаторы ассоциаций справочника задач.
		/// </summary>
		public static class RelationKeys
		{
			/// <summary>
			/// Исполнитель.
			/// </summary>
			public static readonly Guid Executor = new("107ac1f6-3fb6-405a-aa1a-8ddf160712eb");

			/// <summary>
			/// Обязанности.
			/// </summary>
			public static readonly Guid Assignments = new("369f9798-ffd4-40de-9619-4fef2045856b");

			/// <summary>
			/// Связанные материалы.
			/// </summary>
			public static readonly Guid LinkedMaterials = new("ea0839f1-3f3a-4a33-803d-31f6a659d411");
		}
	}
}
