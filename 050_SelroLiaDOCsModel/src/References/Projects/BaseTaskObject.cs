using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Представляет задачу в плане.
	/// </summary>
	public class BaseTaskObject : ProjectReferenceObject
	{
		#region Конструкторы

		/// <summary>
		/// Создает новый экземпляр класса.
		/// </summary>
		/// <param name="reference">Справочник, к которому будет принадлежать задача.</param>
		internal BaseTaskObject(ProjectReference reference)
			: base(reference)
		{
            IsEditing = false;
            EditMode = TaskEditMode.All;
		}

		#endregion

		#region Режимы редактирования

		internal TaskEditMode EditMode { get; set; }

        internal bool IsMode(TaskEditMode mode)
        {
            // Edit modes are bit flags; a task is in a mode when any bit of the given mask is set.
            return (EditMode & mode) != 0;
        }

        internal void SetMode(TaskEditMode mode)
        {
            EditMode |= mode;
        }

        internal void CancelMode(TaskEditMode mode)
        {
            EditMode &= ~mode;
        }

		#endregion

		#region Отдельные параметры задачи

		#region Системные параметры

		/// <summary>
		/// Возвращает уникальные идентификаторы полей задачи.
		/// </summary>
		public static class Fields
		{
			/// <summary>
			/// Уникальный идентификатор поля, содержащего дату и время начала задачи.
			/// </summary>
			public static readonly Guid StartTime = new Guid("bdfe6b4e-0f33-4622-a4b2-e2e4ab8ec55b");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего дату и время окончания задачи.
			/// </summary>
			public static readonly Guid EndTime = new Guid("269bbe04-8ec7-4ff5-a6d0-dbe48b5e1e5c");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего продолжительность задачи в днях.
			/// </summary>
			public static readonly Guid Duration = new Guid("7e35acbe-6383-4643-a14e-b0db37a788ec");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего признак фиксированной задачи.
			/// </summary>
			public static readonly Guid IsFixingTask = new Guid("55945a27-7a3b-465f-91c6-7e1a4bf5fb43");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего описание задачи.
			/// </summary>
			public static readonly Guid Description = new Guid("4dee2311-3cd5-41a7-9254-e592d28a2d65");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей привязанные к задаче ресурсы.
			/// </summary>
			public static readonly Guid Resources = new Guid("a8e6e049-f253-4267-a6a2-bd96fe9edb50");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей привязанные к задаче метки.
			/// </summary>
			public static readonly Guid Labels = new Guid("265ce638-d841-49c8-b571-f67ff1d986ed");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего прогресс выполнения задачи от 0 до 100%.
			/// </summary>
			public static readonly Guid Progress = new Guid("5fb85ab0-0042-4f3a-b269-401c5b28cd8f");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей план выполнения задачи.
			/// </summary>
			public static readonly Guid Plan = new Guid("01fa505e-9602-49f4-a95d-ca469c9e50ea");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего тип верхнего текста задачи.
			/// </summary>
			public static readonly Guid TopText = new Guid("3bc42fa5-5d58-4d11-aa2c-2642afa9f531");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего тип нижнего текста задачи.
			/// </summary>
			public static readonly Guid BottomText = new Guid("4593c96d-9e9f-4c44-9fd9-e5adacf135e0");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего тип левого текста задачи.
			/// </summary>
			public static readonly Guid LeftText = new Guid("ec9f09f3-e84f-41f0-8dd7-dda247e9eff6");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего тип правого текста задачи.
			/// </summary>
			public static readonly Guid RightText = new Guid("8a3f9a58-544f-4731-b6b2-4319b7b924b2");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего тип текста, размещенного внутри задачи.
			/// </summary>
			public static readonly Guid InsideText = new Guid("be875299-f4eb-45a7-b0f1-bfd4c15d2236");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего состояние задачи.
			/// </summary>
			public static readonly Guid State = new Guid("3330606f-a1ea-457f-8295-def75d5afe1b");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей владельца задачи.
			/// </summary>
			public static readonly Guid Owner = new Guid("e7be8c58-277c-409b-8a0d-007e936b1dae");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей сообщения, связанные с задачей.
			/// </summary>
			public static readonly Guid TaskMessages = new Guid("d953767d-3442-483e-a9a8-f53e84a3298d");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей сообщение об начале выполнения задачи.
			/// </summary>
			public static readonly Guid StartTaskMessage = new Guid("63642586-fbf5-44a4-af7a-5ec2ad6a79c3");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего идентификатор сообщения об начале выполнения задачи.
			/// </summary>
			public static readonly Guid StartMailTask = new Guid("15c414b0-d8c6-4176-b019-65111e75e053");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего признак автоматической отправки сообщения.
			/// </summary>
			public static readonly Guid AutoSendMessage = new Guid("5df846d2-f476-4f4c-ac16-0ef034569106");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего сумму затрат по задаче.
			/// </summary>
			public static readonly Guid Costs = new Guid("fbe130a7-885f-444d-a328-214def9a6393");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего сумму затрат, связанных с исполнением, по задаче.
			/// </summary>
			public static readonly Guid CurrentCosts = new Guid("0abbf4f3-d60f-4e85-9e71-712e034e4a1d");
			/// <summary>
			/// Уникальный идентификатор поля, задающего порядок выполнения подзадач.
			/// </summary>
			public static readonly Guid Order = new Guid("1874f2d6-ff49-49d1-8167-157a24df9362");
			/// <summary>
			/// Уникальный идентификатор ссылки, содержащей список рабочих процессов, связанных с задачей.
			/// </summary>
			public static readonly Guid Workflow = new Guid("eefe202c-7cb0-41ab-a62d-9fa7e6b5bead");
            /// <summary>
            /// Уникальный идентификатор ссылки, содержащей список процедуры, связанных с задачей.
            /// </summary>
            public static readonly Guid Procedures = new Guid("1de42537-e614-47cf-9854-a410b268de58");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего гуид основного рабочего процесса, связанного с задачей.
			/// </summary>
			public static readonly Guid MainWorkflow = new Guid("fd1c6810-dce3-4ce7-afb5-08f788a0db09");
            /// <summary>
            /// Уникальный идентификатор поля, содержащего гуид основной процедуры, связанной с задачей.
            /// </summary>
            public static readonly Guid MainProcedure = new Guid("fd1c6810-dce3-4ce7-afb5-08f788a0db09");
			/// <summary>
			/// Уникальный идентификатор поля, содержащего цвет задачи в плане.
			/// </summary>
			public static readonly Guid Color = new Guid("2d392ee1-8b9e-4e44-b0ad-a86f53218f82");
			/// <summary>
			/// Уникальный идентификатор ссылки на состояние задачи.
			/// </summary>
			public static readonly Guid Style = new Guid("6f3b5d0a-87ac-47df-b941-62285121ca76");
            /// <summary>
            /// Уникальный идентификатор ссылки, которая содержит ссылку к связанным объектам.
            /// </summary>
            public static readonly Guid Objects = new Guid("7173d783-e338-43d8-aa6a-e029a48ecda4");
		}

		/// <summary>
		/// Возвращает временной интервал задачи.
		/// </summary>
		public TimeInterval DateTimeInterval => new TimeInterval(StartTime, EndTime);

		/// <summary>
		/// Возвращает признак установки начала задачи.
		/// </summary>
		public bool IsStartTimeSet => !this[Fields.StartTime].IsNull;
		/// <summary>
		/// Возвращает признак установки окончания задачи.
		/// </summary>
		public bool IsEndTimeSet => !this[Fields.EndTime].IsNull;
		/// <summary>
		/// Возвращает признак установки продолжительности задачи.
		/// </summary>
		public bool IsDurationSet => !this[Fields.Duration].IsNull;

		/// <summary>
		/// Возвращает или задает дату и время указывающее на начало задачи.
		/// </summary>
		public DateTime StartTime
		{
			get => ((DateTimeParameter)this[Fields.StartTime]).GetDateTime();
			set => this[Fields.StartTime].Value = value;
		}

        internal DateTime? EditableStartTime
        {
            get
            {
                BaseTaskObject ed = EditableObject as BaseTaskObject ?? this;
                if (ed == null || !ed.IsStartTimeSet)
                    return null;
                else
                    return ed.StartTime;
            }
        }

		/// <summary>
		/// Возвращает или задает дату и время указывающую на конец задачи.
		/// </summary>
		public DateTime EndTime
		{
			get => ((DateTimeParameter)this[Fields.EndTime]).GetDateTime();
			set => this[Fields.EndTime].Value = value;
		}

        internal DateTime? EditableEndTime
        {
            get
            {
                BaseTaskObject ed = EditableObject as BaseTaskObject ?? this;
                if (ed == null || !ed.IsEndTimeSet)
                    return null;
                else
                    return ed.EndTime;
            }
        }

		/// <summary>
		/// Возвращает или задает продолжительность задачи на временном интервале в рабочих днях.
		/// </summary>
		public int Duration
		{
			get => this[Fields.Duration].GetInt32();
			set => this[Fields.Duration].Value = value;
		}

		/// <summary>
		/// Возвращает или задает описание, указанное для задачи.
		/// </summary>
		public string Description
		{
			get => ((StringParameter)this[Fields.Description]).Value;
			set => this[Fields.Description].Value = value;
		}

		/// <summary>
		/// Возвращает параметр, содержащий информацию об порядке исполнения подзадач задачи.
		/// </summary>
		public OrderParameter OrderParameter
		{
			get => (OrderParameter)this[Fields.Order];
			set => this[Fields.Order].Value = value;
		}

		/// <summary>
		/// Возвращает порядок исполнения подзадач задачи.
		/// </summary>
		public string Order => OrderParameter.Value;

		/// <summary>
		/// Возвращает позицию задачи в ее родительской задаче.
		/// </summary>
		public int TaskOrderNumber
        {
            get
            {
                var parentTask = Parent as BaseTaskObject;
                if (parentTask == null)
                    return -1;
                // A task without a task parent has no position and returns -1.
                return parentTask.OrderParameter.GetTaskPostition(this);
            }
        }

		/// <summary>
		/// Возвращает или задает цвет задачи.
		/// </summary>
		public int Color
		{
			get => (int)this[Fields.Color].Value;
			set => this[Fields.Color].Value = value;
		}
		
		/// <summary>
		/// Возвращает ссылку на состояние задачи.
		/// </summary>
		public SelroLia.DOCs.References.ProjectStyles.ProjectStylesReferenceObject Style => GetObject(Fields.Style) as SelroLia.DOCs.References.ProjectStyles.ProjectStylesReferenceObject;

		#endregion

		/// <summary>
		/// Возникает, когда значение любого параметра задачи, меняется пересчетом.
		/// </summary>
		public event EventHandler NeedDialogUpdate;

		#endregion

		#region Методы. Переопределяемые

		protected override bool OnCheckingIn(bool keepCheckedOut)
        {
            // On check-in of a deletion, the task is taken out of its parent's subtask order
            // unless the parent is itself being deleted.
            if (LockState == ReferenceObjectLockState.CheckedOutForDelete)
            {
                if (Parent != null && Parent is BaseTaskObject && Parent.LockState != ReferenceObjectLockState.CheckedOutForDelete)
                {
                    BaseTaskObject task = (BaseTaskObject)Parent;
                    task.BeginChanges(true);
                    task.OrderParameter.RemoveTask(this);
                    task.EndChanges();
                }
            }
            return base.OnCheckingIn(keepCheckedOut);
        }

        protected override bool OnUndoingCheckOut()
        {
            // Undoing an addition removes the never-saved task from the parent's order in the same
            // way.
            if (LockState == ReferenceObjectLockState.CheckedOutForAdd)
            {
                if (Parent != null && Parent is BaseTaskObject && Parent.LockState != ReferenceObjectLockState.CheckedOutForDelete)
                {
                    BaseTaskObject task = (BaseTaskObject)Parent;
                    task.BeginChanges(true);
                    task.OrderParameter.RemoveTask(this);
                    task.EndChanges();
                }
            }
            return base.OnUndoingCheckOut();
        }

        protected override bool OnDeleting()
        {
            BaseTaskObject parent = Parent as BaseTaskObject;
            if (parent != null)
            {
                // The parent's order is refreshed so that it no longer refers to the deleted task.
                parent.OrderParameter.Refresh();
            }
            return base.OnDeleting();
        }

        protected bool IsEditing { get; set; }

        internal void UpdateSummAndLinkedTasks()
        {
            if (SaveSet == null)
                CreateSaveSet();

            BaseTaskObject parent = Parent as BaseTaskObject;

            // A parent already being edited means the chain has come back around to it; throwing
            // stops endless mutual updates between parent and child.
            if (parent != null && parent.IsEditing)
            {
                throw new TaskRecursiveException();
            }

            // IsEditing is reset in finally so that an exception from a fixed parent does not
            // leave the task marked as editing.
            IsEditing = true;

            try
            {
                UpdateParent(parent);

                // After a move the task still affects the new parent, so both the old and the new
                // parent are widened and have their costs recomputed.
                if (NewParent != null)
                    UpdateParent(NewParent as BaseTaskObject);

                foreach (BaseTaskObject childTask in GetChildTasks())
                {
                    TaskObject taskObject = childTask as TaskObject;
                    if (taskObject != null)
                    {
                        // A linked task already in its own update would recurse back here, so the
                        // link to it is dropped instead of updating it.
                        if (taskObject.IsEditing)
                            taskObject.RemoveLinkToParentObject(this);
                        else
                        {
                            try
                            {
                                taskObject.UpdatePositionByTask(this);
                            }
                            catch (TaskRecursiveException)
                            {
                                taskObject.RemoveLinkToParentObject(this);
                            }
                        }
                    }
                }
            }
            finally
            {
                IsEditing = false;
            }
        }

        private void UpdateParent(BaseTaskObject parent)
        {
            if (parent != null)
            {
                if (parent.IsFixingTask)
                {
                    // A fixed parent may not change its dates, so a child reaching outside the
                    // parent's range is refused with an error.
                    if (parent.EndTime < this.EndTime || parent.StartTime > this.StartTime)
                        throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.MoveFixingTaskWarning, parent.Name));
                }
                BaseTaskObject origin = OriginalObject as BaseTaskObject;
                // The parent start follows the child when the child starts earlier, or when the
                // parent start had been set by this child's old start (and the parent is not
                // fixed), so the parent can also shrink back.
                if (parent.StartTime > StartTime || (origin != null && origin.StartTime == parent.StartTime && !parent.IsFixingTask))
                    parent.UpdateStartTime(this.StartTime, SaveSet);
                // Same rule for the end: widen when the child ends later, and follow the child
                // when the parent end came from this child's old end.
                if (parent.EndTime < EndTime || (origin != null && origin.EndTime == parent.EndTime && !parent.IsFixingTask))
                    parent.UpdateEndTime(this.EndTime, SaveSet);
                // Costs are recomputed after the dates, and this call climbs to every ancestor
                // whose total changes.
                parent.UpdateCosts(SaveSet);
            }
        }

        protected virtual bool CheckTaskPosition()
        {
            return true;
        }

        protected override bool OnApplyingChanges(bool endChanges)
        {
            if (WorkTimeManager != null && !WorkTimeManager.IsEmpty)
            {
                DateTime startDate = StartTime;

                // Pushes the start forward day by day until the calendar reports a working
                // interval, so a task never begins on a non-working day. This loops without end if
                // the calendar never has a working day.
                while (!WorkTimeManager.GetWorkingIntervals(startDate).Any())
                    startDate = startDate.AddDays(1);

                // Only a real shift moves the task, and moving keeps the duration, so the end is
                // recomputed from the new start.
                if (startDate != StartTime)
                    MoveStartTimeTo(startDate);
            }

            // The base apply runs after the start adjustment so that the shifted start is what
            // gets saved.
            bool state = base.OnApplyingChanges(endChanges);

            if (state)
            {
                // IsEditing guards against re-entering the recalculation while this task is
                // already propagating changes to its parent and linked tasks.
                if (IsEditing || !CheckTaskPosition())
                    return state;

                UpdateSummAndLinkedTasks();
            }
            return state;
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            BaseTaskObject parentTask = Parent as BaseTaskObject;

            if (parentTask != null)
            {
                // A new task, or one created from a prototype, is registered in the parent's
                // subtask order; a prototype's copied order is cleared first because its subtasks
                // are not this task's.
                if (isAdded || Prototype != null)
                {
                    if (SaveSet == null)
                        CreateSaveSet();

                    if (Prototype != null)
                        OrderParameter.RemoveAllTasks();

                    parentTask.AddToSaveSet(SaveSet);
                    parentTask.OrderParameter.AddTask(this);

                    // A new subtask never starts before its parent, and takes the parent start
                    // when it has none of its own.
                    if (parentTask.IsStartTimeSet)
                    {
                        if (parentTask.StartTime > StartTime || !IsStartTimeSet)
                        {
                            StartTime = parentTask.StartTime;
                        }
                    }
                }
            }
        }

        public override bool SetParent(ReferenceObject parentObject)
        {
            BaseTaskObject oldParent = Parent as BaseTaskObject;

            if (!base.SetParent(parentObject))
                return false;

            // Moving to a null parent skips all reordering; otherwise dates and costs are
            // propagated first, then the task leaves the old order and joins the new one.
            if (parentObject != null)
            {
                UpdateSummAndLinkedTasks();

                // A parent being deleted is left alone, since its order list goes away with it.
                if (oldParent != null && oldParent.LockState != ReferenceObjectLockState.CheckedOutForDelete)
                {
                    oldParent.AddToSaveSet(SaveSet);
                    oldParent.OrderParameter.RemoveTask(this);
                }

                BaseTaskObject parentTask = parentObject as BaseTaskObject;
                if (parentTask != null)
                {
                    parentTask.AddToSaveSet(SaveSet);
                    parentTask.OrderParameter.AddTask(this);
                }
            }
            return true;
        }

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            // When the main procedure is unlinked, its stored identifier is cleared; the change is
            // opened here only if no edit is already in progress.
            if (link.LinkGroup.Guid == Fields.Procedures
                && removedObject != null && removedObject.SystemFields.Guid == MainProcedureGuid)
            {
                bool needChanges = !Changing;
                if (needChanges)
                    BeginChanges(true);

                try
                {
                    // MainProcedure and MainWorkflow share one field identifier, so clearing the
                    // main procedure also clears the main workflow value.
                    MainProcedureGuid = Guid.Empty;

                    if (needChanges)
                        EndChanges();
                }
                catch
                {
                    if (needChanges && Changing)
                        CancelChanges();
                }
            }

            OnCalendarChanged();
        }

        #endregion

        #region Методы. Сохранение состояния и сопутствующие методы

        public void AddToSaveSet(ReferenceObjectSaveSet saveSet)
        {
            // A task already in edit mode is assumed to be tracked, so it is not opened again or
            // added twice to the save set.
            if (Changing)
                return;

            BeginChanges(true);
            saveSet.Add(this);
        }

        public void UpdateStartTime(DateTime startTime, ReferenceObjectSaveSet saveSet)
        {
            if (StartTime == startTime)
                return;

            DateTime newStartTime = startTime;

            // Moving the start later must not uncover a subtask, so the new start is held back to
            // the earliest subtask start; e.g. a request to move to the 10th with a subtask
            // starting on the 7th gives the 7th.
            if (startTime > StartTime)
            {
                foreach (BaseTaskObject childTask in Children)
                {
                    // A subtask being edited on its own is read through its editable copy so that
                    // unsaved values count.
                    BaseTaskObject child = childTask.StandAloneChanging ? childTask.EditableObject as BaseTaskObject : childTask;
                    if (child != null && child.IsStartTimeSet && child.StartTime < newStartTime)
                        newStartTime = child.StartTime;
                }

                // If a subtask pins the start where it already is, nothing changes and nothing is
                // saved.
                if (newStartTime == StartTime)
                    return;
            }
            
            // A fixed task may not be widened; moving its start earlier throws.
            if (IsFixingTask && newStartTime < StartTime)
            {
                throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.MoveFixingTaskWarning, Name));
            }
                
            AddToSaveSet(saveSet);

            // The edit session marks which field is being set so that setting it does not trigger
            // the other recalculations.
            using (new TaskEditSession(this, TaskEditMode.StartTime))
                StartTime = newStartTime;

            // The end stays put here, so the duration is recomputed from the new start rather than
            // the end being moved.
            ChangeDurationByStartTime(newStartTime);

            var parentTask = Parent != null ? Parent as BaseTaskObject : null;

            // Widening climbs upward: a parent that now starts after this task is moved earlier
            // too.
            if (parentTask != null && parentTask.StartTime > StartTime)
                parentTask.UpdateStartTime(newStartTime, saveSet);
        }

        public void UpdateEndTime(DateTime endTime, ReferenceObjectSaveSet saveSet)
        {
            if (EndTime == endTime)
                return;

            DateTime newEndTime = endTime;

            // Moving the end earlier is capped at the latest subtask end so subtasks stay inside
            // the task.
            if (endTime < EndTime)
            {
                foreach (BaseTaskObject childTask in Children)
                {
                    var currentEndTime = childTask.EditableEndTime;
                    // The latest subtask end seen so far wins; reading through EditableEndTime
                    // includes subtasks with unsaved edits.
                    if (currentEndTime != null && newEndTime < currentEndTime)
                        newEndTime = childTask.EditableEndTime ?? DateTime.MinValue;
                }

                if (newEndTime == EndTime)
                    return;
            }

            // A fixed task may not be extended; moving its end later throws.
            if (IsFixingTask && newEndTime > EndTime)
            {
                throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.MoveFixingTaskWarning, Name));
            }

            AddToSaveSet(saveSet);

            EndTime = newEndTime;

            var parentTask = Parent != null ? Parent as BaseTaskObject : null;

            // A parent that now ends before this task is extended recursively.
            if (parentTask != null && parentTask.EndTime < EndTime)
                parentTask.UpdateEndTime(newEndTime, saveSet);
        }

        #endregion

        #region Методы. Календарные методы и сопутствующие

		/// <summary>
		/// Перемещает задачу так, чтобы ее начало происходило в указанную дату.
		/// В результате может измениться провежуток времени на котором протекает выполнение задачи.
		/// </summary>
		/// <param name="date">Дата, на которую устанавливается начальное время задачи.</param>
		public void MoveStartTimeTo(DateTime date)
		{
			using (new TaskEditSession(this, TaskEditMode.StartTime))
				StartTime = date;

			ChangeEndTimeByDuration(Duration);
		}

		/// <summary>
		/// Перемещает задачу так, чтобы ее окончание происходило в указанную дату.
		/// В результате может изменится промежуток времени на котором протекает выполнение задачи.
		/// </summary>
		/// <param name="date">Дата, на которую устанавливается конечное время задачи.</param>
		public void MoveEndTimeTo(DateTime date)
		{
			using (new TaskEditSession(this, TaskEditMode.EndTime))
				EndTime = date;

			ChangeStartTimeByDuration(Duration);
		}

        /// <summary>
        /// Возвращает или задает признак фиксированной задачи.
        /// </summary>
        public bool IsFixingTask
        {
            get => (bool)this[Fields.IsFixingTask];
            set => this[Fields.IsFixingTask].Value = value;
        }
        /// <summary>
        /// Возвращает список дочерних задач.
        /// </summary>
        public List<BaseTaskObject> GetChildTasks()
        {
            Filter filter = new Filter(Reference.ParameterGroup.ReferenceInfo);
            ParameterGroup taskLinkGroup = Reference.ParameterGroup.OneToManyTables.Find(TaskObject.TaskFields.ParentTasks);
            // Finds tasks whose parent-task link table points at this object, that is, tasks
            // linked to it as a parent rather than its direct children in the tree.
            filter.Terms.AddTerm(
                    Reference.ParameterGroup[SystemParameterType.ObjectId],
                    ComparisonOperator.Equal, _baseObject.Id,
                    taskLinkGroup,
                    taskLinkGroup.OneToOneLinks.Find(TaskLinkObject.Fields.Parent));
            return Reference.Find(filter).OfType<BaseTaskObject>().ToList();
        }

		/// <summary>
		/// Запускает задачу. Задача указывает, что она выполняется.
		/// </summary>
		public void StartTask()
		{
			SetGlobalValue(this[Fields.State], TaskState.Started);
		}

		public void SetStartMailTask(Guid mailTaskGuid)
		{
			// An empty identifier is ignored, so an existing start notification is never cleared
			// through this method.
			if (mailTaskGuid == Guid.Empty)
				return;

			SetGlobalValue(this[Fields.StartMailTask], mailTaskGuid);
		}

		/// <summary>
		/// Возвращает список ресурсов, которые связаны с задачей.
		/// </summary>
		public ReferenceObjectCollection<ResourceLinkReferenceObject> ResourceLinks => Links.ToMany[Fields.Resources].Objects as ReferenceObjectCollection<ResourceLinkReferenceObject>;
		/// <summary>
		/// Возвращает список меток, которые связаны с задачей.
		/// </summary>
		public IEnumerable<LabelReferenceObject> Labels => GetObjects(Fields.Labels).OfType<LabelReferenceObject>();

		#region Менеджер сообщений задачи

		/// <summary>
		/// Возвращает параметр, содержащий уникальный идентификатор сообщения,
		/// которое будет отправлено после начала задачи.
		/// </summary>
		public GuidParameter StartTaskMessageGuid => ParameterValues[Fields.StartMailTask] as GuidParameter;

		/// <summary>
		/// Возвращает сообшение, которое будем отправлено после начала задачи.
		/// </summary>
		public SelroLia.DOCs.Model.Mail.MailTask StartMailTask
		{
			get
			{
				// An empty identifier means no notification; otherwise the mail task is looked up
				// among the account's tasks, and null is returned if it is not found.
				if (StartTaskMessageGuid != Guid.Empty)
					return Reference.Connection.Mail.DOCsAccount.GetTasks().FirstOrDefault(o => o.Guid == StartTaskMessageGuid);
				return null;
			}
			set => StartTaskMessageGuid.Value = value == null ? Guid.Empty : value.Guid;
		}

		#endregion

		/// <summary>
		/// Возвращает или задает прогресс выполнения задачи от 0 до 100%.
		/// </summary>
		public double Progress
        {
            // Progress is kept as a fraction from 0 to 1 and clamped on both read and write, so
            // 1.5 is stored as 1.
            get => Math.Max(0, Math.Min(1, (double)this[Fields.Progress]));
            set => this[Fields.Progress].Value = Math.Max(0, Math.Min(1, value));
        }
		/// <summary>
		/// Возвращает план задачи.
		/// </summary>
		public BaseTaskObject Plan
        {
            get => Links.ToOne[Fields.Plan].LinkedObject as BaseTaskObject;
            set => SetPlan(value);
        }

        internal virtual void SetPlan(BaseTaskObject plan)
        {
            Links.ToOne[Fields.Plan].SetLinkedObject(plan);
        }
		/// <summary>
		/// Возвращает или задает состояние задачи.
		/// </summary>
		public TaskState State
        {
            get => (TaskState)this[Fields.State].GetInt32();
            set => this[Fields.State].Value = value;
        }
		/// <summary>
		/// Возвращает или задает признак включения автоматической отправки сообщителя пользователям задачи.
		/// </summary>
		public bool AutoSendMessage
        {
            get => (bool)this[Fields.AutoSendMessage];
            set => this[Fields.AutoSendMessage].Value = value;
        }

        #region Свойства, относящиеся к рабочим процессам

		/// <summary>
		/// Возвращает или задает уникальный идентификатор основного процесса.
		/// </summary>
		public Guid MainWorkflowGuid
        {
            get => (Guid)this[Fields.MainWorkflow];
            set => this[Fields.MainWorkflow].Value = value;
        }
		/// <summary>
		/// Возвращает или задает уникальный идентификатор основной процедуры.
		/// </summary>
		public Guid MainProcedureGuid
        {
            get => (Guid)this[Fields.MainProcedure];
            set => this[Fields.MainProcedure].Value = value;
        }
		/// <summary>
		/// Возвращает коллекцию объектов, которые связаны с задачей.
		/// </summary>
		public ReferenceObjectCollection WorkflowObjects => Links.ToMany[Fields.Workflow].Objects;
		/// <summary>
		/// Возвращает справочник рабочих процессов, связанных с задачей.
		/// </summary>
		public Reference WorkflowReference => Links.ToMany[Fields.Workflow].LinkReference;
		/// <summary>
		/// Возвращает справочник процедур, связанных с задачей.
		/// </summary>
		public Reference ProceduresReference => Links.ToMany[Fields.Procedures].LinkReference;
		/// <summary>
		/// Возвращает коллекцию объектов, которые связаны с задачей.
		/// </summary>
		public ReferenceObjectCollection ProcedureObjects => Links.ToMany[Fields.Procedures].Objects;
        /// <summary>
        /// Возвращает ссылку, содержащую связанные объекты.
        /// </summary>
        public AnyReferenceLink AnyReferenceObjectsLink => Links.AnyReference[Fields.Objects];

		#endregion

		/// <summary>
		/// Возвращает или задает владельца задачи.
		/// </summary>
		public UserReferenceObject Owner
        {
            get => Links.ToOne[Fields.Owner].LinkedObject as UserReferenceObject;
            set => Links.ToOne[Fields.Owner].SetLinkedObject(value);
        }

		/// <summary>
		/// Возвращает или задает затраты на выполнение задачи.
		/// </summary>
		public double Costs
        {
            get => (double)this[Fields.Costs];
            set => this[Fields.Costs].Value = value;
        }
        /// <summary>
        /// Возвращает или задает текущие затраты на выполнение задачи.
        /// </summary>
        public double CurrentCosts
        {
            get => (double)this[Fields.CurrentCosts];
            set => this[Fields.CurrentCosts].Value = value;
        }

		/// <summary>
		/// Обновляет сумму затрат на задачу и на все вышестоящие задачи.
		/// </summary>
		/// <param name="saveSet">Набор объектов, которые будут сохранены.</param>
		public void UpdateCosts(ReferenceObjectSaveSet saveSet)
        {
            double costs = 0;

            // CurrentCosts holds only this task's own resource costs, while Costs adds every
            // subtask's total Costs on top of that.
            foreach (ResourceLinkReferenceObject link in ResourceLinks)
            {
                costs += link.Value;
            }

            double newCosts = costs;

            foreach (BaseTaskObject childTask in Children)
            {
                BaseTaskObject child = childTask.StandAloneChanging ? childTask.EditableObject as BaseTaskObject : childTask;
                if (child != null)
                    newCosts += child.Costs;
            }

            // The save and the climb to the parent happen only when a value really changed, which
            // ends the recursion up the hierarchy.
            if (Math.Abs(Costs - newCosts) > double.Epsilon || Math.Abs(CurrentCosts - costs) > double.Epsilon)
            {
                AddToSaveSet(saveSet);
                Costs = newCosts;
                CurrentCosts = costs;
                BaseTaskObject parentTaskObject = Parent as BaseTaskObject;
                if (parentTaskObject != null)
                    parentTaskObject.UpdateCosts(saveSet);

                // Listeners are told that values changed by recalculation rather than by the user.
                if (NeedDialogUpdate != null)
                    NeedDialogUpdate(this, new EventArgs());
            }
        }

        public void OnCalendarChanged()
        { }

        public SelroLia.DOCs.References.WorkTime.WorkTimeManager WorkTimeManager
        {
            get
            {
                // The project's own calendar is used only when it is of the required class;
                // otherwise the global calendar applies, and null means calendar-free day
                // arithmetic.
                if (Project == null || Project.Calendar == null || !Project.Calendar.Class.IsInherit(new Guid("c17ed0b8-01b1-4cd9-b6e8-0327ba581ecd")))
                {
                    if (Reference.Connection.References.GlobalParameters == null)
                        return null;

                    if (Reference.Connection.References.GlobalParameters.GlobalCalendar == null)
                        return null;

                    return Reference.Connection.References.GlobalParameters.GlobalCalendar.WorkTimeManager;
                }
                else
                    return Project.Calendar.WorkTimeManager;
            }
        }
        /// <summary>
        /// Вычисляет дату и время по времени начала и длительности.
        /// </summary>
        public DateTime CalcSummTime(DateTime startTime, int duration)
        {
            // Without a usable calendar every day counts, and negative durations are treated as
            // zero.
            if (WorkTimeManager == null || WorkTimeManager.IsEmpty)
                return startTime + new TimeSpan(Math.Max(duration, 0), 0, 0, 0);
            else
                return WorkTimeManager.CalcTaskEndTime(startTime, duration);
        }
        /// <summary>
        /// На основе длительности задачи вычисляет и задает дату и время окончания задачи.
        /// </summary>
        public bool ChangeEndTimeByDuration(int duration)
        {
            if (!IsStartTimeSet)
                return false;

            // Duration counts both the first and last day, so the end is start plus duration - 1
            // working days; with no calendar, start 1 Mar and duration 3 gives 3 Mar.
            DateTime pdEndTime = CalcSummTime(StartTime, duration - 1);

            using (new TaskEditSession(this, TaskEditMode.EndTime))
                EndTime = pdEndTime;

            if (EndTime != pdEndTime)
            {
                ChangeDurationByEndTime(EndTime);
                return false;
            }
            
            // A calendar can shift the computed end (e.g. a non-working day), so the stored end
            // may differ from pdEndTime; duration is then recomputed from the stored end and false
            // is returned.
            return true;
        }
        /// <summary>
        /// На основе длительности задачи вычисляет и задает дату и время начала задачи.
        /// </summary>
        public void ChangeStartTimeByDuration(int duration)
        {
            // Without a usable project or global calendar the start is simply end minus
            // duration - 1 calendar days, clamped so it never passes the end.
            if (WorkTimeManager == null || WorkTimeManager.IsEmpty)
            {
                StartTime = EndTime - new TimeSpan(Math.Max(duration - 1, 0), 0, 0, 0);
                return;
            }

            StartTime = WorkTimeManager.CalcTaskStartTime(EndTime, duration - 1);
        }
        /// <summary>
        /// Вычисляет продолжительность задачи на основании ее даты и времени начала и времени окончания.
        /// </summary>
        public int CalcDuration(DateTime start, DateTime end)
        {
            // Calendar-free duration is inclusive: 1 Mar to 3 Mar gives 3. An unset start
            // (MinValue) also takes this path, since walking from it day by day would be far too
            // long.
            if (WorkTimeManager == null || WorkTimeManager.IsEmpty || start == DateTime.MinValue)
                return (end - start).Days + 1;

            int dur = 0;

            // Counts working days from the start date up to, but not including, the end date; the
            // end date is counted below so the result is inclusive.
            while (start.Date < end.Date)
            {
                if (WorkTimeManager.GetWorkingIntervals(start).Any())
                    ++dur;

                start = start.AddDays(1);
            }

            if (WorkTimeManager.GetWorkingIntervals(start).Any())
                ++dur;

            return dur;
        }
        /// <summary>
        /// На основе даты и времени окончания вычисляет и задает продолжительность задачи.
        /// </summary>
        public void ChangeDurationByEndTime(DateTime endTime)
        {
            if (!IsStartTimeSet)
                return;

            using (new TaskEditSession(this, TaskEditMode.Duration))
                Duration = CalcDuration(StartTime, endTime);
        }
        /// <summary>
        /// На основе даты и времени начала вычисляет и задает продолжительность задачи.
        /// </summary>
        public void ChangeDurationByStartTime(DateTime startTime)
        {
            if (!IsEndTimeSet)
                return;

            using (new TaskEditSession(this, TaskEditMode.Duration))
                Duration = CalcDuration(startTime, EndTime);
        }

		#endregion

		#region Сопутствующие методы и свойства

		protected ProjectObject Project
        {
            get
            {
                // Walks up the parents to the nearest project; a task outside any project gets
                // null, and the calendar then comes from global parameters.
                for (ReferenceObject task = this; task != null; task = task.Parent)
                {
                    if (task is ProjectObject)
                        return task as ProjectObject;
                }
                return null;
            }
        }

		#region Типы текстов задачи

		protected TaskText TopTextType
        {
            get { return (TaskText)this[Fields.TopText].GetInt32(); }
            set { this[Fields.TopText].Value = value; }
        }
        protected TaskText BottomTextType
        {
            get { return (TaskText)this[Fields.BottomText].GetInt32(); }
            set { this[Fields.BottomText].Value = value; }
        }
        protected TaskText LeftTextType
        {
            get { return (TaskText)this[Fields.LeftText].GetInt32(); }
            set { this[Fields.LeftText].Value = value; }
        }
        protected TaskText RightTextType
        {
            get { return (TaskText)this[Fields.RightText].GetInt32(); }
            set { this[Fields.RightText].Value = value; }
        }
        protected TaskText InsideTextType
        {
            get { return (TaskText)this[Fields.InsideText].GetInt32(); }
            set { this[Fields.InsideText].Value = value; }
        }

        public TaskTexts Texts
        {
            get { return new TaskTexts(TopTextType, BottomTextType, LeftTextType, RightTextType, InsideTextType); }
            set
            {
                // Unchanged text types return early, so assigning the same layout causes no
                // check-out or save.
                if (TopTextType == value.Top && BottomTextType == value.Bottom && InsideTextType == value.Inside
                            && LeftTextType == value.Left && RightTextType == value.Right)
                    return;

                // When desktop editing is supported, the task must be checked out before the text
                // types are changed; if it cannot be, the new values are silently dropped.
                if (Reference.ParameterGroup.SupportsDesktop && !IsCheckedOutByCurrentUser)
                {
                    if (!CanCheckOut)
                        return;

                    CheckOut(false);
                }

                BeginChanges(true);

                TopTextType = value.Top;
                BottomTextType = value.Bottom;
                LeftTextType = value.Left;
                RightTextType = value.Right;
                InsideTextType = value.Inside;

                EndChanges();
            }
        }

        protected string GetTextByType(TaskText type)
        {
            switch (type)
            {
                case TaskText.StartTime: return this.StartTime.ToString("d");
                case TaskText.EndTime: return this.EndTime.ToString("d");
                case TaskText.Duration: return this.Duration.ToString();
                // Progress is a fraction, so the percent format shows 0.25 as 25 %.
                case TaskText.Progress: return this.Progress.ToString("p");
                case TaskText.Name: return this.Name.ToString();
                case TaskText.TaskOwner: return this.Owner == null ? "" : this.Owner.ToString();
                case TaskText.Description: return this.Description;
                case TaskText.Costs: return Costs.ToString();
                case TaskText.CurrentCosts: return CurrentCosts.ToString();                    
                default: return string.Empty;
            }
        }

        public string TopText { get { return GetTextByType(TopTextType); } }
        public string BottomText { get { return GetTextByType(BottomTextType); } }
        public string LeftText { get { return GetTextByType(LeftTextType); } }
        public string RightText { get { return GetTextByType(RightTextType); } }
        public string InsideText { get { return GetTextByType(InsideTextType); } }

		#endregion

		#endregion
	}
}
