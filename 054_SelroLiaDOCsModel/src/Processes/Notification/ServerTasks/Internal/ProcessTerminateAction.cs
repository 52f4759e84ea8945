/*
 * Ends a business process as a server task. Under a per-process lock it marks the process
 * terminated, stamps the finish time and optionally adds a user comment. It then cancels cached
 * handler tasks, deletes stored active actions, removes the process's other background tasks,
 * raises the terminate event and drops the dispatcher cache. If the process object is not loaded,
 * cleanup still runs by process guid, finding active actions through a search filter instead of
 * the process's own link. A second call on an already terminated process returns success before
 * any cleanup.
 */
namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	#region Using Directives

	using System;
	using System.Linq;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Notification;

	using Dispatching;
	using Events;
	using Events.Contexts;
	using Events.Contexts.Data;
	using Model.Notification.ServerTasks;
	using Model.References;
	using Model.References.ActiveAction;
	using Model.References.Procedures;
    using Model.References.Processes;
	using Model.Search;
	using Model.Structure;
    using Objects;
    using ServerTasks.Data.Internal;

	#endregion

	/// <summary>
	/// Terminating task action; the paused-process hook routes into the same Executing path, so a
	/// paused process is terminated the same way as a running one.
	/// </summary>
	public class ProcessTerminateAction : ProcessesTaskAction
    {
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр класса ProcessTerminateAction.
		/// </summary>
		public ProcessTerminateAction()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса ProcessTerminateAction.
		/// </summary>
		/// <param name="process">Объект ссылки <see cref="ProcessReferenceObject"/> прерываемого процесса.</param>
		/// <param name="comment">Комментарий.</param>
		public ProcessTerminateAction(ProcessReferenceObject process, Objects.CommentInfo comment)
			: base(new ChangeProcessData(process, comment))
		{
		}

		#endregion

        public override string Name => Resources.Strings.Texts.InterruptionOfBusinessProcessText;

        #region Свойства

        /// <summary>
        /// Возвращает данные задачи.
        /// </summary>
        [XmlIgnore]
        public new BusinessProcessContextData Data => (BusinessProcessContextData)base.Data;
        #endregion

        #region Переопределение методов

        /// <summary>
        /// Возвращает признак того, что задача <see cref="ProcessTerminateAction"/> должна выполняться перед обработкой заблокированных объектов.
        /// </summary>
        internal sealed override bool IsNeedBlock => true;

        /// <summary>
        /// Обрабатывает приостановку процесса, возвращает признак того, что задача
        /// <see cref="ProcessTerminateAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="ProcessTerminateAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessPausedExecuting() => Executing();

        /// <summary>
        /// Прерывает выполнение процесса.
        /// </summary>
        protected override (bool success, string errorText) Executing()
        {
            // The guid is read up front because the later steps key on the guid, not the object,
            // and the object may be null.
            Guid processGuid = this.Data.ProcessGuid;
            ProcessReferenceObject process = this.Data.Process;

            //Устанавливаем признак окончания процесса
            if (process != null)
            {
                // The lock object is shared per process guid, so the terminated check and the
                // status change cannot interleave with other code locking the same guid.
                lock (ProcessStateLocker.GetLockObject(this.Data.ProcessGuid))
                {
                    // Makes termination idempotent: a repeated task sees Terminated and skips
                    // every later step.
                    if (process.StatusType == ProcessReferenceObject.StatusTypes.Terminated)
                    {
                        return (true, null);
                    }

                    // The process is passed by ref so the helper can swap in a current copy; all
                    // following steps use whatever object it leaves in the variable.
                    ReferenceObjectExtensions.ModifyActual(ref process, p =>
                    {
                        process.FinishDateTime.Value = DateTime.Now;
                        process.StatusType = ProcessReferenceObject.StatusTypes.Terminated;

                        // A comment is added only when the data came from the comment-taking
                        // constructor, a comment was given and its user guid resolves to a user;
                        // otherwise it is silently skipped.
                        if (Data is ChangeProcessData d)
                        {
                            if (d.Comment != null)
                            {
                                if (Data.Connection.References.Users.Find(d.Comment.UserGuid) is Model.References.Users.User user)
                                {
                                    ProcessCommentReferenceObject comment = process.CommentsReference.CreateReferenceObject();
                                    // A null comment text is stored as an empty string.
                                    comment.Text.Value = d.Comment.Text ?? String.Empty;
                                    comment.StorageUser = user;

                                    comment.EndChanges();
                                }
                            }
                        }
                    }, true);
                }
            }

            //Удаляем в кэше все задания обработчика процессов
            TaskManager.CancelProcessTasks(Data.Connection, process, Data.ProcessGuid);

            //Удаляем в хранилище все задания обработчика
            ActiveActionReferenceObject[] activeActions;

            // A loaded process lists its own active actions; otherwise they must be searched for
            // in the active actions reference.
            if (process != null)
            {
                activeActions = process.StorageActiveActions.ToArray();
            }
            else
            {
                // Fallback search: the filter built below matches active actions with no linked
                // process OR whose linked process guid equals this process guid.
                ActiveActionsReference references = ProcessesReferencesStorage.GetActiveActionsIfSystem(Data);

                ParameterGroup references_parameterGroup = references.ParameterGroup;

                using (Filter filter = new Filter(references_parameterGroup))
                {
                    Model.Search.Path.ReferencePath path = new Model.Search.Path.ReferencePath(references_parameterGroup);
                    ParameterGroup relation = references_parameterGroup.GetRelations().Find(ProcessReferenceObject.Relations.ActiveActions);
                    path.AddGroup(relation);

                    // First term: the path ends at the process relation itself, so IsNull matches
                    // active actions not linked to any process.
                    filter.Terms.Add(new Model.Search.ReferenceObjectTerm(references_parameterGroup)
                    {
                        Path = path.Clone(),
                        Operator = Model.Search.ComparisonOperator.IsNull
                    });
                    // The path is extended to the linked process's guid parameter before being
                    // cloned for the second, OR-joined term.
                    path.AddParameter(relation.SlaveGroup.OneToOneParameters.Find(SystemParameterType.Guid));

                    filter.Terms.Add(new Model.Search.ReferenceObjectTerm(Model.Search.LogicalOperator.Or)
                    {
                        Path = path.Clone(),
                        Operator = Model.Search.ComparisonOperator.Equal,
                        Value = this.Data.ProcessGuid
                    });

                    // Results are materialized into an array before the filter is disposed.
                    activeActions = references.Find(filter).OfType<ActiveActionReferenceObject>().ToArray();
                }
            }

            // Each found active action is passed to the delete helper along with the process guid.
            foreach (ActiveActionReferenceObject activeAction in activeActions)
            {
                ActiveActionManager.TryDelete(activeAction, Data.ProcessGuid);
            }

            // The process link is cleared only when a process is loaded and at least one action
            // was found.
            if (process != null && activeActions.Length > 0)
            {
                process.ActiveActionsLink.Clear();
            }

            //Удаление ранее созданных фоновых задач.
            ServerTaskManager.DeleteTasks(new ProcessServerTaskManager(this.Data.Connection).GetTasks(
                processGuid, null).Where(t =>
                    t.Guid != this.Task.Guid).ToArray());

            //Возбуждаем событие процесса о прерывании процесса
            ProcessEventContext.RaiseProcedureEvent(ProcessEventsProvider.TerminateProcessEvent, Data);

            // The process cache is dropped last, after the terminate event has run with the data
            // still in place.
            WorkflowDispatcher.DeleteProcessCache(Data.ProcessGuid);

            // Every path through this method reports success; failures can surface only as
            // exceptions.
            return (true, null);
        }

		/// <summary>
		/// Задает набор свойств и вложенных ссылок, подгружаемых для процесса.
		/// </summary>
		/// <param name="loadSettings">Параметры обработки объектов справочников.</param>
			protected override void OnLoadProcess(LoadSettings loadSettings)
		{
			// Preloads the finish time written by Executing, and the procedure's variables data,
			// together with the process.
			loadSettings.AddParameters(
				ProcessReferenceObject.Fields.FinishDateTime);

			loadSettings.AddRelation(ProcessReferenceObject.Relations.Procedure)
			.AddParameters(
				ProcedureReferenceObject.FieldKeys.VariablesData);
		}
		#endregion
	}
}
