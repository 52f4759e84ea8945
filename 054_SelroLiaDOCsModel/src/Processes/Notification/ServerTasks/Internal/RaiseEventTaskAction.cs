/*
 * Raises a named process event later, as a server task, after checking that the context object
 * still matches the active action's current step. Executing runs Execute through Handle, which
 * calls CheckContext. If the check fails with an active action attached and that action reloads,
 * the data is refreshed and checked once more. A passing check raises the event on the context
 * object and then ends variable changes. A failing check either throws or is logged as a warning.
 * Handle wraps unexpected failures with the serialized task and active action details.
 * OnLoadProcess picks which procedure parts to preload, adding state-specific settings for state
 * contexts.
 */
namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	#region Using Directives

	using System;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Model.Processes.Objects;

	using Common;

	using Configuration;

	using Events;
	using Events.Contexts;
	using Events.Contexts.Data;

	using Model.Macros;
	using Model.Notification;
	using Model.Notification.ServerTasks;
	using Model.Parameters;
	using Model.References;
	using Model.References.ActiveAction;
	using Model.References.Procedures;
	using Model.Search;
	using Model.Search.Path;
	using Model.Structure;

	using Resources;
    using System.Runtime.ExceptionServices;
    using Model.References.Processes;
    using Model.Processes.Events;
    using Model.Processes.Dispatching;
    using SelroLia.DOCs.Model.References.ProcessActions;

    #endregion
    /// <summary>
    /// EventName is kept as an XML attribute; the typed Data property below is excluded from XML
    /// serialization.
    /// </summary>
    [Serializable]
	public sealed class RaiseEventTaskAction : ProcessesTaskAction
	{
		#region Конструкторы

		/// <summary>
		/// Инициализирует новый экземпляр класса RaiseEventTaskAction.
		/// </summary>
		public RaiseEventTaskAction()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса RaiseEventTaskAction.
		/// </summary>
		/// <param name="eventName">Наименования события.</param>
		/// <param name="data">Данные задачи.</param>
		/// <exception cref="ArgumentNullException">
		/// Аргумент <paramref name="eventName"/> имеет значение <see langword="null"/>
		/// или является пустой строкой.
		/// </exception>
		public RaiseEventTaskAction(string eventName, EventContextData data)
			: base(data)
		{
			// A null and an empty name both raise ArgumentNullException.
			if (string.IsNullOrEmpty(eventName))
			{
				throw new ArgumentNullException("eventName");
			}

			EventName = eventName;
		}

        #endregion

        public override string Name => Resources.Strings.Texts.RaiseEventStageOfBusinessProcessText;

        #region Свойства

        /// <summary>
        /// Возвращает или задает наименование события.
        /// </summary>
        [XmlAttribute]
		public string EventName { get; set; }

		/// <summary>
		/// Возвращает данные задачи.
		/// </summary>
		[XmlIgnore]
		public new ProcessActionContextData Data => base.Data as ProcessActionContextData;
		#endregion

		#region Переопределение методов

		/// <summary>
		/// Контролирует запуск события процесса.
		/// </summary>
		protected sealed override (bool success, string errorText) Executing()
		{
			// For the "Exit" event on a state context, the state's branches are loaded first; a
			// null state skips the load.
			if (Data is StateContextData sd &&
				EventName == "Exit")
			{
				sd.State?.BranchesReference.Objects.Load();
			}

			// Success is always returned; problems leave as exceptions from Handle or as logged
			// warnings.
			Handle(Execute);

			return (true, null);
		}

		private void Execute()
		{
			var result = CheckContext();

			// Only results that carry an active action are retried, and only mismatches between
			// context and step set it. A missing action, a deleted action, a missing object and
			// Exit results are never retried.
			if (result.HasErrors && result.Exit == false && result.ActiveAction != null)
			{
				if (result.ActiveAction.TryReload() == true)
				{
					Data.ReloadActiveAction();
					result = CheckContext();
				}
			}

			if (result.HasErrors)
			{
				bool isWarning = result.IsWarning;
				// Exit results get no "context data corrupted" prefix, since a completed state is
				// expected rather than corrupt.
				string descraption = result.Exit ? null : Resources.Strings.Texts.ContextDataIsCorruptedException + Environment.NewLine;

				if (Data != null)
				{
					ProcessReferenceObject process = Data.Process;
					ProcessActionReferenceObject processAction = Data.ProcessAction;

					if (process != null)
						descraption += $"{Resources.Strings.Texts.ProcessText} '{process}' [{process.Guid}]\r\n";
					if (processAction != null)
					{
						descraption += $"{Resources.Strings.Texts.ProcessActionText} '{processAction}' [{processAction.Guid}]\r\n";
						// Once a process action is known, a mismatch is downgraded to a warning
						// and logged instead of thrown.
						isWarning = true;
					}
				}

				descraption += result.Description;

				if (isWarning == false)
					throw new InvalidOperationException(descraption);
				else
					WorkflowDispatcherLog.Write(SelroLia.DOCs.Resources.Strings.Texts.WarningText + " - " + descraption, true);
			}
			else
			{
				// The event is raised first and variable changes are ended afterwards, so
				// variables changed by the event are included.
				new EventContext(Data.ReferenceObject, Data).RaiseProcessEvent(EventName);
				Data.EndChangeVariables();
			}
		}

		/// <summary>
		/// ContextExtendedDataException passes through unchanged. Any other exception is rethrown
		/// wrapped, with a message that starts with the type name and holds the serialized task.
		/// When an active action exists, its step type, step guid and data are appended too. If
		/// building this report fails, the original exception is rethrown with its own stack trace.
		/// </summary>
		private void Handle(Action action)
		{
			try
			{
				action();
			}
			catch (ContextExtendedDataException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string res = String.Empty;
				string actionDescription = null;

				try
				{
					res = XmlSerializerManager.Serialize(this, Data.Connection, true);

					ActiveActionReferenceObject activeAction = Data?.ActiveAction;
					if (activeAction != null)
						actionDescription = $"{Environment.NewLine}{Environment.NewLine}ActiveAction Step: {activeAction.ActiveStepType} {activeAction.StepGuid.Value}" +
							$"{Environment.NewLine}{Environment.NewLine}ActiveAction Data:" + $"{Environment.NewLine}{Environment.NewLine}{activeAction.Data.Value}";
				}
				catch
				{
					//Игнорируем ошибку сериализации и возвращаем исходную ошибку
					ExceptionDispatchInfo.Capture(ex).Throw();
				}

				throw new InvalidOperationException($"{GetType().Name}:{Environment.NewLine}{Environment.NewLine}{res}{actionDescription}", ex);
			}
		}

		/// <summary>
		/// Задает набор свойств и вложенных ссылок, подгружаемых для процесса.
		/// </summary>
		/// <param name="loadSettings">Параметры обработки объектов справочников.</param>
				protected override void OnLoadProcess(LoadSettings loadSettings)
		{
			// The procedure relation gets the minimal procedure settings; state contexts add
			// settings chosen by the state class and the event name.
			var procedureSettings = loadSettings.AddRelation(ProcessReferenceObject.Relations.Procedure);
			ProcedureLoadSettings.FillMin(procedureSettings);

			if (this.Data is StateContextData stateData)
			{
				StateReference.SetProcessLoadSettings(stateData.StateClassGuid, loadSettings, procedureSettings, EventName);
			}
		}

		/// <summary>
		/// The checks run in a fixed order: missing active action (warning), deleted action
		/// (warning), missing context object (error), then step matching. Step matching covers
		/// non-exception states and branches; any other object passes. Example: with a State step
		/// whose guid differs from the context state, an ended process action yields a warning with
		/// Exit set. Without one, it yields an error carrying the action, so Execute may reload and
		/// recheck.
		/// </summary>
		private CheckContextResult CheckContext()
		{
			ActiveActionReferenceObject activeAction = Data.ActiveAction;
			ReferenceObject obj = Data.ReferenceObject;

			if (activeAction == null)
			{
				return new CheckContextResult()
				{
					HasErrors = true,
					IsWarning = true,
					Description = Resources.Strings.Texts.ActiveActionNotFoundError
				};
			}

			if (activeAction.IsDeleted)
			{
				return new CheckContextResult()
				{
					HasErrors = true,
					IsWarning = true,
					Description = string.Format(Resources.Strings.Texts.ActiveActionDeletedFormat, Data.ActiveActionGuid),
				};
			}

			if (obj == null)
			{
				return new CheckContextResult()
				{
					HasErrors = true,
					Description = SelroLia.DOCs.Resources.Strings.Messages.ContextObjectNotFoundError
				};
			}

			Guid stepTypeGuid = activeAction.StepGuid.Value;

			// States of an exception class skip step matching entirely.
			if (obj is StateObject state && state.Class.IsException == false)
			{
				switch (activeAction.ActiveStepType)
				{
					case ActiveActionReferenceObject.StepTypes.State:
						if (state.Guid != stepTypeGuid)
						{
							ProcessActionReferenceObject processAction = Data.ProcessAction;

							if (processAction != null && processAction.EndTime.IsEmpty == false)
							{
								return new CheckContextResult()
								{
									HasErrors = true,
									IsWarning = true,
									Exit = true,
									Description = string.Format(Resources.Strings.Texts.StateIsCompletedFormat, state)
								};
							}

							// The step guid is shown as whichever state or branch of the owning
							// procedure it names.
							return new CheckContextResult()
							{
								ActiveAction = activeAction,
								HasErrors = true,
								Description = string.Format("State '{0}' [{1}] is not equal on step '{2}' [{3}]",
								  state, state.Guid, state.OwnerProcedure.FindState(stepTypeGuid) ?? (object)state.OwnerProcedure.FindBranch(stepTypeGuid), stepTypeGuid)
							};
						}
						break;

					case ActiveActionReferenceObject.StepTypes.Transition:
						// For a Transition step, the state passes if the step's branch belongs to
						// it.
						if (state.IsInBranch(stepTypeGuid) == false)
						{
							return new CheckContextResult()
							{
								ActiveAction = activeAction,
								HasErrors = true,
								Description = string.Format("State '{0}' [{1}] has no transition (step) '{2}' [{3}]",
								  state, state.Guid, state.OwnerProcedure.FindState(stepTypeGuid) ?? (object)state.OwnerProcedure.FindBranch(stepTypeGuid), stepTypeGuid)
							};
						}
						break;
				}
			}

			// For a branch context, a State step must be the branch's owner state, and a
			// Transition step must be the branch itself.
			if (obj is BranchObject branch)
			{
				switch (activeAction.ActiveStepType)
				{
					case ActiveActionReferenceObject.StepTypes.State:
						if (branch.OwnerState.Guid != stepTypeGuid)
						{
							return new CheckContextResult()
							{
								ActiveAction = activeAction,
								HasErrors = true,
								Description = string.Format("State (step) '{0}' [{1}] has no transition '{2}' [{3}]",
								  branch.OwnerState.OwnerProcedure.FindState(stepTypeGuid) ?? (object)branch.OwnerState.OwnerProcedure.FindBranch(stepTypeGuid), stepTypeGuid, branch, branch.Guid)
							};
						}
						break;

					case ActiveActionReferenceObject.StepTypes.Transition:
						if (branch.Guid != stepTypeGuid)
						{
							return new CheckContextResult()
							{
								ActiveAction = activeAction,
								HasErrors = true,
								Description = string.Format("Transition '{0}' [{1}] is not equal on step '{2}' [{3}]",
								  branch, branch.Guid, branch.OwnerState.OwnerProcedure.FindState(stepTypeGuid) ?? (object)branch.OwnerState.OwnerProcedure.FindBranch(stepTypeGuid), stepTypeGuid)
							};
						}
						break;
				}
			}

			// The default result means no errors, so the event is raised.
			return new CheckContextResult();
		}

		/// <summary>
		/// Check outcome. IsWarning selects logging over throwing, Exit marks a completed step and
		/// blocks the retry, and ActiveAction is set only when a reload might help.
		/// </summary>
		private struct CheckContextResult
		{
			public ActiveActionReferenceObject ActiveAction { get; set; }

			public bool HasErrors { get; set; }

			public bool IsWarning { get; set; }

			public bool Exit { get; set; }

			public string Description { get; set; }
		}
		#endregion
	}
}
