namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	#region Using Directives

	using System;
	using System.Linq;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Model.References.Processes;

	using Events;
	using Events.Contexts;
	using Events.Contexts.Data;

	using Common;
	using Common.Extensions;

	using Configuration;

	using Model.Events.Managers;
	using Model.Macros;
	using Model.Notification;
	using Model.Notification.Mail;
	using Model.Notification.ServerTasks;
	using Model.Processes;
	using Model.Processes.Assignment.Extensions;
	using Model.Processes.Mail;
	using Model.Processes.Mail.Extensions;
	using Model.Processes.Objects;
	using Model.References;
	using Model.References.ActiveAction;
	using Model.References.ActiveActions;
	using Model.References.Assignments;
	using Model.References.ProcessActions;
	using Model.References.Users;
	using Model.Search;
	using Model.Search.Path;

    using ServerTasks.Data.Internal;
    using Model.Search.ImmediateFiltering;

    #endregion

	/// <summary>
	/// Server task that registers or finishes executors of a user-state process action and then
	/// raises the given event.
	/// </summary>
	[Serializable]
	public class RegisterExecutorAction : ProcessesTaskAction
	{
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр класса RegisterExecutorAction.
		/// </summary>
		public RegisterExecutorAction()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса RegisterExecutorAction.
		/// </summary>
		/// <param name="data">Данные задачи.</param>
		public RegisterExecutorAction(RegisterExecutorActionData data)
			: base(data)
		{
		}
		#endregion

		public override string Name => Resources.Strings.Texts.RegistrationExecutorStageOfBusinessProcessText;

        #region Свойства

        /// <summary>
        /// Guid of the event raised after registration; an unknown guid skips the event.
        /// </summary>
        [XmlAttribute]
        public Guid EventGuid { get; set; }
		/// <summary>
		/// Возвращает данные задачи.
		/// </summary>
		[XmlIgnore]
		public new RegisterExecutorActionData Data => (RegisterExecutorActionData)base.Data;
        #endregion

        #region Переопределение методов

        /// <summary>
        /// Указывает на то, что задача <see cref="RegisterExecutorAction"/> должна выполняться
		/// вне связанной с объектом ссылки транзакции.
		/// </summary>
		internal sealed override bool IsSystem => true;

        /// <summary>
        /// Возвращает значение, указывающее, что задачи <see cref="RegisterExecutorAction"/> должна выполняться перед
        /// задачами типа, обрабатывающими заблокированные объекты или процессы. 
        /// </summary>
        internal sealed override bool IsNeedBlock => true;

        /// <summary>
        /// Обрабатывает приостановку процесса, возвращает признак того, что задача
        /// <see cref="RegisterExecutorAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterExecutorAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessPausedExecuting() => Executing();

        /// <summary>
        /// Обрабатывает завершение процесса, возвращает признак того, что задача
        /// <see cref="RegisterExecutorAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterExecutorAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessCompletedExecuting() => Executing();

        /// <summary>
        /// Обрабатывает прерывание процесса, возвращает признак того, что задача
        /// <see cref="RegisterExecutorAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterExecutorAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessTerminatedExecuting() => Executing();

        /// <summary>
        /// Выполняет регистрацию исполнителя с ожиданием финиширования.
        /// </summary>
        protected override (bool success, string errorText) Executing()
        {
            Process(Data, EventGuid); 
            return (true, null);
        }

        /// <summary>
        /// Shared entry point; only user-state process actions are handled, others are ignored.
        /// </summary>
        internal static void Process(RegisterExecutorActionData data, Guid eventGuid)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            ProcessActionReferenceObject processAction = data.ProcessAction;

            if (!(processAction is UserStateProcessActionReferenceObject stateAction))
                return;

            // Finishing skips the event and attachment sync below.
            if (data.IsFinish)
            {
                Finish(data, stateAction);
                return;
            }

            ProcessActionContextData subData = data.SubData;
            User[] executors = GetExecutors(data);

            // Executor updates are queued on the process actions reference.
            ExecuteRequestQueue.ExecuteReferenceAction(data.Connection, ProcessActionsReference.ReferenceId, () =>
                EventsManager.Executors.UpdateExecutorsOnProcessAction(stateAction, executors, true));

            if (data.UpdateRuntimeExecutors)
            {
                EventsManager.Executors.UpdateRuntimeExecutors(subData, data.Users);
            }

            var eventProcessed = ProcessEventsProvider.Find(eventGuid);

            if (eventProcessed == null)
                return;

            // A false result from RaiseEvent ends processing without committing variables.
            if (!ProcessEventContext.RaiseEvent(eventProcessed, data, subData.ReferenceObject,
                raiseMacroObjects: true, raiseFormEvents: true))
                return;

            subData.EndChangeVariables();

            // Attachments of the current task are synced only when handlers changed the objects;
            // the flag is reset afterwards.
            if (subData.HasChangedObjects)
            {
                ActiveActionData activeActionData = subData.ActiveAction.GetData();
                switch (subData.Process.TaskSendMode)
                {
                    case TaskSendMode.MailTasks:

                        ReferencesStorage storage = ProcessesReferencesStorage.GetStorage(subData);
                        ProcessMailTask mailTask = data.Connection.Mail.DOCsAccount.GetActiveActionTasks(subData.ActiveActionGuid, storage)
                            .FirstOrDefault();

                        // No mail task found means nothing to sync.
                        if (mailTask == null)
                            break;

                        mailTask.SyncAttachments(activeActionData.ObjectsList, true, true);
                        break;

                    case TaskSendMode.Assignments:

                        ProcessAssignmentReferenceObject assignment = AssignmentManager.GetActiveActionTask(subData);

                        if (assignment == null)
                            break;

                        assignment.SyncAttachments(activeActionData.ObjectsList, true);

                        break;

                    default:
                        // Any other send mode fails the task.
                        throw new NotSupportedException(subData.Process.TaskSendMode.EnumToString());
                }

                subData.HasChangedObjects = false;
            }
        }

        private static void Finish(RegisterExecutorActionData data, UserStateProcessActionReferenceObject stateAction)
        {
            // An action already ended is not finished again.
            if (!stateAction.EndTime.IsEmpty)
                return;

            User[] executors = GetExecutors(data);

            // Finishing needs exactly one executor, e.g. two users throw with "Value = 2".
            if (executors.Length != 1)
                throw new InvalidOperationException($"users.Count != 1; Value = {executors.Length}");

            ExecuteRequestQueue.ExecuteReferenceAction(data.Connection, ProcessActionsReference.ReferenceId, ()
                => EventsManager.Executors.FinishExecutorOnProcessAction(stateAction, executors[0],
                    data.Solution, data.AcceptingTime, true));
        }

        /// <summary>
        /// Every user guid must resolve; a single unknown or empty list throws rather than
        /// registering a partial set.
        /// </summary>
        private static User[] GetExecutors(RegisterExecutorActionData data)
        {
            if (data.Users.IsNullOrEmpty())
                throw new InvalidOperationException($"Data.Users is empty");

            User[] users = data.Connection.FindUsers(data.Users).ToArray();

            if (users.Length != data.Users.Length)
                throw new InvalidOperationException($"users.Count != Data.Users.Count");

            return users;
        }
        #endregion
    }
}
