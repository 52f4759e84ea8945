/*
 * Supplies the context that macros get for process events. Data holds the event data that most
 * members read. RaiseProcessEvent raises a user event on the current group. RaiseException routes
 * an error to an exception state of the procedure. The GetValue family reads a parameter,
 * preferring a value supplied by the procedure's extended data adapter over the stored parameter
 * or link. ExitBegin and TryExceptionExitBegin finish a state exit, using the queued macro exits
 * from the partial class when there are any. RunLinearSubprocess copies a linear procedure
 * prototype and starts it as a child of the current process. The obsolete check helpers only
 * throw.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.CompilerServices;

	using SelroLia.DOCs.Common;

	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
	using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
	using SelroLia.DOCs.Model.Processes.Objects;
	using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
	using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
	using SelroLia.DOCs.Model.Processes.Parameters;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.ActiveAction;
	using SelroLia.DOCs.Model.References.ActiveActions;
	using SelroLia.DOCs.Model.References.Assignments;
	using SelroLia.DOCs.Model.References.Links;
	using SelroLia.DOCs.Model.References.Procedures;
	using SelroLia.DOCs.Model.Processes.Dispatching;
	using SelroLia.DOCs.Model.Processes.Resources;
	using SelroLia.DOCs.Model.Processes;
	using SelroLia.DOCs.Model.References.Events;
	using SelroLia.DOCs.Model.Structure;

	using Strings = SelroLia.DOCs.Resources.Strings;
	using SelroLia.DOCs.Model.References.Processes;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.Processes.Variables;
	using SelroLia.DOCs.Model.Desktop;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Processes.Objects.Rules;

    public partial class EventContext : MacroContext
	{
		#region protected .ctor

		/// <summary>
		/// Shares the source context's Data and NeedSequence flag. The public constructors set
		/// NeedSequence to true instead.
		/// </summary>
		protected EventContext(EventContext context) : base(context, context.Connection)
		{
			Data = context.Data;
			NeedSequence = context.NeedSequence;
		}

		#endregion

		#region public .ctor

		public EventContext(ServerConnection connection) : base(connection)
		{
			NeedSequence = true;
		}

		public EventContext(ReferenceObject referenceObject) : base(referenceObject)
		{
			NeedSequence = true;
		}

		/// <summary>
		/// Forwards with no reference object, so only the data is set.
		/// </summary>
		[Obsolete("Use EventContext(ReferenceObject, EventContextData)")]
		public EventContext(EventContextData data) : this(null, data)
		{
		}

		/// <summary>
		/// Data is required here; a null value throws at once rather than failing later in
		/// Data.Procedure lookups.
		/// </summary>
		public EventContext(ReferenceObject referenceObject, EventContextData data) : base(referenceObject)
		{
			Data = data ?? throw new ArgumentNullException(nameof(data));
			NeedSequence = true;
		}
		#endregion

		public EventContextData Data { get; protected set; }

		internal bool NeedSequence { get; set; }

		/// <summary>
		/// Looks the name up among the events of the current Group. A missing event, a system event
		/// or an event that is not a UserEvent is rejected. Otherwise the event is raised with this
		/// context passed to the handlers.
		/// </summary>
		internal void RaiseProcessEvent(string eventName)
		{
			if (Group == null)
				throw new InvalidOperationException(Strings.Messages.CurrentObjectNotSet);

			ParameterGroupEvent serviceEvent = Group.EventHandlers.Events.Find(eventName);
			if (serviceEvent == null)
				throw new ArgumentException(string.Format(Strings.Messages.ParameterGroupDoesNotContainEvent, Group.Type, Group, eventName), nameof(eventName));
			if (serviceEvent.IsSystem)
				throw new ArgumentException(string.Format(Strings.Messages.SystemEventCannotBeInitializedByMacro, eventName), nameof(eventName));

			UserEvent userEvent = serviceEvent as UserEvent;
			if (userEvent == null)
				throw new InvalidOperationException(eventName);

			Group.EventHandlers.RaiseEvent(userEvent, this);
		}

		/// <summary>
		/// In a starting business process context the CustomException is thrown directly. Otherwise
		/// exceptionState is read as a state Guid when it parses, and as a state Name when it does
		/// not; either way it must resolve to an ExceptionObject. An empty exceptionState means
		/// Guid.Empty. After the exception is registered, a non-warning throws MacroIgnoreException
		/// to stop the macro, while a warning returns normally.
		/// </summary>
		internal void RaiseException(string message, string exceptionState, DateTime? executionDate = null, bool isWarning = false, Exception exception = null)
		{
			CustomException e = new CustomException(message, exception);
			if (Data is BaseStartingBusinessProcessContextData)
				throw e;

			Guid exceptionStateGuid = Guid.Empty;
			if (!string.IsNullOrEmpty(exceptionState))
			{
				ExceptionObject exceptionStateObject;
				StateReference exceptionStateReference = Data.Procedure.ProcedureStatesReference;

				if (Guid.TryParse(exceptionState, out Guid guid))
					exceptionStateObject = exceptionStateReference.Find(guid) as ExceptionObject;
				else
				{
					ParameterInfo nameParameter = exceptionStateReference.ParameterGroup.OneToOneParameters.Find(StateObject.Fields.Name);
					exceptionStateObject = exceptionStateReference.FindOne(nameParameter, exceptionState) as ExceptionObject;
				}

				if (exceptionStateObject == null)
					throw new ArgumentException(string.Format(Strings.Messages.ReferenceObjectNotFound, exceptionState));

				exceptionStateGuid = exceptionStateObject.Guid;
			}

			EventsManager.Exceptions.Throw(Data, e, isWarning, exceptionStateGuid, executionDate);
			if (!isWarning)
				throw new MacroIgnoreException();
		}

		/// <summary>
		/// Evaluates the adapter's value collection against this context. Any failure is wrapped
		/// with the object and parameter Guid so the caller can tell which parameter failed.
		/// </summary>
		internal object GetParameterValue(ReferenceObject obj, Guid parameterGuid)
		{
			try
			{
				return Data.Procedure.ExtendedDataAdapter.GetParameterValueInternal(obj, parameterGuid).GetValue(this, obj);
			}
			catch (Exception e)
			{
				throw new ContextExtendedDataException(obj, parameterGuid, e);
			}
		}

		/// <summary>
		/// True only when the adapter has a non-empty collection with at least one value that is
		/// valid for this context. This decides whether the adapter or the stored parameter is
		/// used.
		/// </summary>
		internal bool ExistParameterValue(ReferenceObject obj, Guid parameterGuid)
		{
			try
			{
				ParameterValueCollection parameterValues = Data.Procedure.ExtendedDataAdapter.GetParameterValueInternal(obj, parameterGuid);
				return !parameterValues.IsNullOrEmpty() && parameterValues.Any(v => v.IsValid(this));
			}
			catch (Exception e)
			{
				throw new ContextExtendedDataException(obj, parameterGuid, e);
			}
		}

		internal T GetValue<T>(ReferenceObject obj, Guid parameterGuid, T isNullValue = default(T))
		{
			return GetValue<T>(obj, parameterGuid, out _, isNullValue);
		}

		/// <summary>
		/// When the adapter supplies the value, a result that is null or not a T gives isNullValue.
		/// A stored parameter is cast with (T)(object), so a stored value of another type throws
		/// InvalidCastException instead of falling back. isVariable reports which source was used.
		/// </summary>
		internal T GetValue<T>(ReferenceObject obj, Guid parameterGuid, out bool isVariable, T isNullValue = default(T))
		{
			isVariable = ExistParameterValue(obj, parameterGuid);

			if (isVariable)
			{
				object value = GetParameterValue(obj, parameterGuid);
				return value is T variableValue ? variableValue : isNullValue;
			}

			Parameter parameter = obj[parameterGuid];
			return !parameter.IsNull ? (T)(object)parameter.Value : isNullValue;
		}

		internal object GetValue(ReferenceObject obj, Guid parameterGuid, object isNullValue = null)
		{
			return GetValue(obj, parameterGuid, out _, isNullValue);
		}

		/// <summary>
		/// Same order of sources without a type check; a null adapter value or a null parameter
		/// gives isNullValue.
		/// </summary>
		internal object GetValue(ReferenceObject obj, Guid parameterGuid, out bool isVariable, object isNullValue = null)
		{
			isVariable = ExistParameterValue(obj, parameterGuid);
			if (isVariable)
			{
				object value = GetParameterValue(obj, parameterGuid);
				return value ?? isNullValue;
			}

			Parameter parameter = obj[parameterGuid];
			return !parameter.IsNull ? parameter.Value : isNullValue;
		}

		/// <summary>
		/// An adapter value that is not a T becomes null through the as cast; otherwise the
		/// one-to-one link is read.
		/// </summary>
		internal T GetToOneValue<T>(ReferenceObject obj, Guid parameterGuid) where T : ReferenceObject
		{
			return ExistParameterValue(obj, parameterGuid)
				? GetParameterValue(obj, parameterGuid) as T
				: GetToOneLinkValue<T>(obj, parameterGuid);
		}

		/// <summary>
		/// An adapter value that is not enumerable gives an empty sequence, and only the elements
		/// of type T are kept.
		/// </summary>
		internal IEnumerable<T> GetToManyValue<T>(ReferenceObject obj, Guid parameterGuid)
		{
			return ExistParameterValue(obj, parameterGuid)
				? (GetParameterValue(obj, parameterGuid) as IEnumerable)?.OfType<T>() ?? Array.Empty<T>()
				: GetToManyLinkValues<T>(obj, parameterGuid);
		}

		/// <summary>
		/// Accepts an adapter value of either shape. A single T becomes a one-element array, a
		/// collection is filtered to T, and null gives an empty array. Without an adapter value the
		/// one-to-one link gives zero or one element.
		/// </summary>
		internal IEnumerable<T> GetToManyValueForLinkToOne<T>(ReferenceObject obj, Guid parameterGuid)
		{
			if (ExistParameterValue(obj, parameterGuid))
			{
				object value = GetParameterValue(obj, parameterGuid);
				if (value == null)
					return Array.Empty<T>();
				if (value is T variableValue)
					return new[] { variableValue };
				return (value as IEnumerable)?.OfType<T>() ?? Array.Empty<T>();
			}

			return GetToOneLinkValues<T>(obj, parameterGuid);
		}

		/// <summary>
		/// When the link's slave group belongs to a static reference, the object is resolved from
		/// that reference; otherwise the linked object is used.
		/// </summary>
		private static T GetToOneLinkValue<T>(ReferenceObject obj, Guid parameterGuid)
		{
			OneToOneLink link = obj.Links.ToOne[parameterGuid];
			return (T)(object)(link.LinkGroup.SlaveGroup?.ReferenceInfo.IsStatic ?? false ? link.GetObjectFromReference() : link.LinkedObject);
		}

		private static T[] GetToOneLinkValues<T>(ReferenceObject obj, Guid parameterGuid)
		{
			// A null linked object fails the "is T" test, so it gives an empty array rather than {
			// null }.
			return GetToOneLinkValue<T>(obj, parameterGuid) is T value ? new[] { value } : Array.Empty<T>();
		}

		private static IEnumerable<T> GetToManyLinkValues<T>(ReferenceObject obj, Guid parameterGuid)
		{
			// The to-many link is cast to OneToManyLink, so any other link type throws
			// InvalidCastException. Static slave references are resolved the same way as in
			// GetToOneLinkValue.
			OneToManyLink link = (OneToManyLink)obj.Links.ToMany[parameterGuid];
			return link.LinkGroup.SlaveGroup?.ReferenceInfo.IsStatic ?? false
					   ? link.GetObjectsFromReference().OfType<T>()
					   : link.Objects.OfType<T>();
		}

		#region localAction

		/// <summary>
		/// Set only by ProvideMacroExit for the length of its delegate.
		/// </summary>
		internal bool CanMacroExit => _canMacroExit;
		private bool _canMacroExit;

		internal void ExitBegin(StateContextData data)
		{
			if (_exitData.IsNullOrEmpty()) // нет стейтов внутри данного макроса
				data.State.Exit(this);
			else
				MacroExitBegin(data);
		}

		/// <summary>
		/// Like the first overload, but the plain exit is stamped with the current time and carries
		/// the given variable changes.
		/// </summary>
		internal void ExitBegin(StateContextData data, ProcessVariableCollection variableChanges)
		{
			if (_exitData.IsNullOrEmpty()) // нет стейтов внутри данного макроса
				data.State.Exit(data.ActiveAction, DateTime.Now, null, null, null, variableChanges);
			else
				MacroExitBegin(data);
		}

		/// <summary>
		/// The active action is checked before the queue, so null throws even when macro exits are
		/// pending.
		/// </summary>
		internal void ExitBegin(StateContextData data, ActiveActionReferenceObject activeAction)
		{
			if (activeAction == null)
				throw new ArgumentNullException(nameof(activeAction));

			if (_exitData.IsNullOrEmpty()) // нет стейтов внутри данного макроса
				data.State.Exit(activeAction);
			else
				MacroExitBegin(data);
		}

		#region ExitException

		/// <summary>
		/// Returns false when no exits are queued or the stored exception data is not process
		/// action data. The return inside try still clears the queue.
		/// </summary>
		internal bool TryExceptionExitBegin(StateContextData data)
		{
			if (_exitData.IsNullOrEmpty())
				return false;

			try
			{
				ActiveActionExceptionData exceptionData = data.ActiveAction.GetData<ActiveActionExceptionData>();
				if (!(exceptionData.Data is ProcessActionContextData processActionData))
					return false;

				ProcessReferenceObject process = data.Process;
				ActiveActionReferenceObject activeAction = null;
				StateObject exceptionState = null;
				bool isFail = false;

				// The failure path is taken when no queued exit has a non-zero ExitCode. The
				// failed process action's tasks are cancelled, its state's exceptions are resolved
				// with the joined exit comments, and branching starts from the original active
				// action. Otherwise the branches come from the current exception active action.
				if (!_exitData.Any(d => d.Action.Data is ExitExceptionContextData exceptionExitData && exceptionExitData.ExitCode != 0))
				{
					isFail = true;
					activeAction = processActionData.ActiveAction;
					string resolveComment = GetMacroExitComment();
					TaskManager.CancelProcessActionTasksAsync(data.Connection, process, processActionData.ProcessActionGuid, DescriptionFormatType.Text, resolveComment);

					if (processActionData is StateContextData stateActionData)
					{
						exceptionState = stateActionData.State;
						exceptionState.ResolveExceptions(activeAction, Guid.Empty, DescriptionFormatType.Text, resolveComment);

						EventsManager.Unregister(activeAction);
					}
				}
				else
					activeAction = data.ActiveAction;

				if (activeAction == null)
					throw new InvalidOperationException(nameof(activeAction));

				ActiveActionReferenceObject[] actionBranches = activeAction.Branch(_exitData.Count).ToArray();
				for (int i = 0; i < _exitData.Count; i++)
				{
					ActiveActionReferenceObject exitActiveAction = actionBranches[i];
					MacroExitData exitData = _exitData[i];

					if (!(exitData.Action.Data is ExitExceptionContextData exitExceptionData))
						throw new InvalidOperationException(nameof(ExitExceptionContextData));

					// A non-zero code goes to the dispatcher. A zero code is accepted only on the
					// failure path with at most one transition, and with no transition it
					// re-enters the failed state. For example, codes [0, 0] take the failure path
					// and both branches move directly; codes [1, 0] do not, so the second throws.
					if (exitExceptionData.ExitCode != 0)
						ExitStateCore(exitData, exitActiveAction);
					else if (isFail && exitExceptionData.TransitionGuids.Count <= 1)
						ExitStateCore(exitData, exitActiveAction, process, exitExceptionData, exceptionState);
					else
						throw new InvalidOperationException(nameof(exitData));
				}
			}
			finally
			{
				_exitData = null;
			}

			return true;
		}

		#endregion

		#endregion

		#region SubProcess

		/// <summary>
		/// A Guid string is found by Guid; any other text matches the first object whose default
		/// visible parameter equals it. A result that is missing or not a linear procedure becomes
		/// null, and the overload below then throws ArgumentNullException.
		/// </summary>
		internal bool RunLinearSubprocess(string prototypeName)
		{
			if (String.IsNullOrWhiteSpace(prototypeName))
				throw new ArgumentNullException(nameof(prototypeName));

			ReferenceInfo procedureCatalogReference = Connection.ReferenceCatalog.Find(SystemParameterGroups.Procedures);
			Reference catalog = procedureCatalogReference.CreateReference(true);

			LinearBusinessProcedureReferenceObject prototype;
			if (Guid.TryParse(prototypeName, out Guid guid))
				prototype = catalog.Find(guid) as LinearBusinessProcedureReferenceObject;
			else
			{
				using (Filter filter = new Filter(procedureCatalogReference))
				{
					filter.Terms.AddTerm(procedureCatalogReference.Description.DefaultVisibleParameter, ComparisonOperator.Equal, prototypeName);
					prototype = catalog.Find(filter, 1).FirstOrDefault() as LinearBusinessProcedureReferenceObject;
				}
			}

			return RunLinearSubprocess(prototype);
		}

		/// <summary>
		/// Returns false when the event has no process or the process owner may not run the
		/// prototype. Otherwise a copy of the prototype is named, saved, checked in and started
		/// with a context that links it to the parent action. A failed validation or any exception
		/// removes the copy and returns false; exceptions are logged first.
		/// </summary>
		internal bool RunLinearSubprocess(LinearBusinessProcedureReferenceObject prototype)
		{
			if (prototype == null)
				throw new ArgumentNullException(nameof(prototype));
			if (!prototype.IsPrototype)
				throw new InvalidOperationException("!prototype.IsPrototype");

			ProcessReferenceObject process = Data.Process;
			if (process == null)
				return false;

			ActiveActionReferenceObject parentActiveAction = null;
			Guid parentProcessActionGuid = Guid.Empty;
			if (Data is ProcessActionContextData processActionData)
			{
				parentActiveAction = processActionData.ActiveAction;
			}
			// A parent action Guid is set only when the event data carries an active action.
			if (parentActiveAction != null)
			{
				// это процессное событие
				parentProcessActionGuid = parentActiveAction.GetData().ActionGuid;
			}

			User requestedUser = process.GetOwner();

			// Проверяем кому из Ответственных разрешается запустить Линейный процесс.
			if (!prototype.CanUserRunProcess(requestedUser))
				return false;

			ReferenceObjectCopySet copies = ProcessesReferencesStorage.GetProceduresIfSystem(Connection, process).CopyReferenceObject(prototype);
			LinearBusinessProcedureReferenceObject procedure = (LinearBusinessProcedureReferenceObject)copies.GetNewObject(prototype);

			try
			{
				ReferenceObject[] resources = process.GetMainResources();

				procedure.SetProcedureName(requestedUser, resources.FirstOrDefault());
				copies.EndChanges();

				Desktop.CheckIn(procedure, SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.RunLinearBusinessProcessText, false);

				InitiateWorkflowContext context = new InitiateWorkflowContext(procedure, resources)
				{
					ParentActiveAction = parentActiveAction,
					ParentProcessActionGuid = parentProcessActionGuid
				};
				context.CopyUsedExecutorsFrom(process as WorkflowReferenceObject);
				context.AdditionalRules.AddRange(RulesManager.RunLinearRules);

				if (!context.ValidateData())
				{
					// не является ошибкой, так как может возникнуть из-за настроек прототипа Линейного процесса
					RemoveProcedure(procedure);
					return false;
				}

				return procedure.CreateProcess(context);
			}
			catch (Exception e)
			{
				WorkflowDispatcherLog.Write(e, nameof(RunLinearSubprocess), false);
				RemoveProcedure(procedure);
				return false;
			}
		}

		/// <summary>
		/// A newly added procedure was never stored, so cancelling its save set is enough. A stored
		/// one has pending edits cancelled, passes through the checkout and check-in steps below,
		/// and is then cleared from the recycle bin.
		/// </summary>
		internal static void RemoveProcedure(LinearBusinessProcedureReferenceObject procedure)
		{
			if (procedure.IsAdded)
			{
				// завершилось неудачей, удаляем Процедуру
				procedure.SaveSet.CancelChanges();
				return;
			}

			if (procedure.Changing) // если был вызван BeginChanges (проверка состояния)
				procedure.CancelChanges();

			// проверяем состоение CheckOut-а параметров объекта
			if (!procedure.IsCheckedOutByCurrentUser)
				procedure.CheckOut(true);

			// отменяем состояния CheckOut-а с параметров объекта
			if (procedure.IsCheckedOut)
				procedure.UndoCheckOut();

			// параметрам объекта присвоить CheckOut
			procedure.CheckOut(true);

			// выполнить операцию CheckIn
			Desktop.CheckIn(procedure, string.Empty, false);

			// очистить корзину у объекта (окончательно удаляем)
			Desktop.ClearRecycleBin(procedure);
		}

		#endregion

		#region Obsolete

		/// <summary>
		/// Each obsolete member throws NotSupportedException whatever its arguments.
		/// </summary>
		[Obsolete]
		protected static bool CheckContext<T>(MacroContext context, bool throwException) where T : MacroContext
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContext<T>(MacroContext context, Guid classGuid) where T : MacroContext
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContext<T>(MacroContext context, Guid classGuid, bool throwException) where T : MacroContext
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContext<T, TData>(MacroContext context, Guid classGuid)
			where T : EventContext
			where TData : ProcessActionContextData
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContext<T, TData>(MacroContext context, Guid classGuid, bool throwException)
			where T : EventContext
			where TData : ProcessActionContextData
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckReferenceObjectType(ReferenceObject referenceObject, Guid classGuid)
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckReferenceObjectType(ReferenceObject referenceObject, Guid classGuid, bool throwException)
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContextData<TData>(EventContext context)
			where TData : ProcessActionContextData
			=> throw new NotSupportedException();

		[Obsolete]
		public static bool CheckContextData<TData>(EventContext context, bool throwException)
			where TData : ProcessActionContextData
			=> throw new NotSupportedException();

		#endregion
	}
}
