/*
 * Runs the enter and exit events of a process-initiation state. On enter it may first raise a
 * user-defined enter event, then finds the entry state in the child procedure. If the state runs
 * independently, it sends a run-subprocess task to executors. Otherwise it creates the child
 * process at once from a routing table. On exit, a replan is handed to the mail manager; any other
 * exit copies child variables back, merges local variable changes under a per-action lock and
 * raises the exit event before applying changes and following transitions. Enter calls the base
 * Register first, and Exit calls Unregister only when the exit data is marked finished.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	class ProcessInitiationEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Process initiation\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Process initiation\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			// Both delegates are bound to the ProcessInitiation state type: Enter receives
			// StateContextData and Exit receives ExitStateContextData.
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.ProcessInitiation);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.ProcessInitiation);
		}

		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// The cast throws InvalidCastException if the state bound to this type is not a
			// ProcessInitiationObject.
			ProcessInitiationObject subprocessState = (ProcessInitiationObject)data.State;

			ProcessVariableCollectionContext variableContext = null;

			// The variable context and child variable collection are built only when user handlers
			// exist for the enter event.
			if (data.Procedure.HasEventHandlers(subprocessState, ProcessEventsProvider.ProcessInitiationEnterEvent))
			{
				variableContext = new ProcessVariableCollectionContext(subprocessState.StorageProcedure, subprocessState.OwnerProcedure, subprocessState);

				var succeedStart = ProcessEventContext.RaiseEvent(
					ProcessEventsProvider.ProcessInitiationEnterEvent,
					new ProcessInitiationContextData(data)
					{
						ChildVariables = data.UserVariables.GetRelatedCollection(variableContext)
					},
					subprocessState);
				// A false result from the enter event stops the handler before any target lookup,
				// task sending or child process creation.
				if (!succeedStart)
					return;
			}

			var guid = data.GetCurrentTransitionGuid();
			// Resolved from the current transition guid; see GetTransitionState for the order of
			// fallbacks.
			var targetState = GetTransitionState(data, subprocessState, guid);
			if (targetState == null)
			{
				Exception exception = new InvalidOperationException(Resources.Strings.Texts.NotFoundTargetStageOfSubprocessException);
				// When the events manager does not accept the exception, it is rethrown here;
				// otherwise the handler just returns.
				if (!EventsManager.Exceptions.Throw(data, exception))
					throw exception;

				return;
			}

			ActiveActionData activeActionData = data.ActiveAction.GetData();

			// In an independent run the child process is not created here; the task carries the
			// subprocedure guid and entry state guid instead.
			if (subprocessState.IndependentRun)
			{
				ActiveActionRunSubprocessData runSubprocessData = ActiveActionRunSubprocessData.CreateFrom(activeActionData);
				runSubprocessData.SubprocedureGuid = targetState.OwnerProcedure.Guid;
				runSubprocessData.EntryStateGuid = targetState.Guid;

				ProcessReferenceObject process = data.Process;

				var executors = EventHandlerHelper.GetExecutors(context, subprocessState, process);

				// With no executors, the workflow author is used; for a non-workflow process or a
				// missing author the list stays empty and CheckExecutors decides.
				if (executors.Count == 0)
				{
					if (process is WorkflowReferenceObject workflow)
					{
						var author = workflow.GetAuthor();
						if (author != null)
							executors.Add(author);
					}
				}

				bool checkResult = EventHandlerHelper.CheckExecutors(executors, data);
				if (!checkResult)
					return;

				var sender = EventHandlerHelper.GetSender(context, data, ProcessInitiationObject.Relations.Sender);

				// The sender calls this with the task's data and id before saving it, so runtime
				// executor data and the state data are stored on the task.
				Action<ActiveActionData, int> beforeSaveAction =
					(ActiveActionData taskAactiveActionDataData, int taskId) =>
					{
						ActiveActionManager.SetRuntimeData(taskAactiveActionDataData, taskId, executors);
						EventHandlerHelper.SaveData(taskAactiveActionDataData, data);
					};

				SendTask(context, data, runSubprocessData, sender, executors, beforeSaveAction);

				// Executors are registered with the events manager only when there is exactly one.
				if (executors.Count == 1)
					EventsManager.Executors.Register(executors);
			}
			else
			{
				data.EndChangeVariables();

				// The routing table holds a transition into the target state, the action's object
				// list and the storage of the process reference, which is null when there is no
				// process.
				RoutingTable routingTable = RoutingTable.CreateWithTransition(targetState, activeActionData.ObjectsList, data.Process?.Reference.Storage);
				var (context2, subprocedure) = EventHandlerHelper.GenerateSubprocessContext(subprocessState, data.Process, data.ActiveAction, activeActionData, routingTable, data.UserVariables);

				if (!subprocedure.CreateProcess(context2))
				{
					Exception exception = new InvalidOperationException(Resources.Strings.Texts.CreateProcessProcessExceptionText);
					if (!EventsManager.Exceptions.Throw(data, exception))
						throw exception;

					return;
				}

				// A non-waiting state exits right after the child is created; a waiting state
				// stays active until it is exited elsewhere.
				if (!subprocessState.IsWait)
					subprocessState.Exit(data.ActiveAction);
			}
		}

		/// <summary>
		/// Picks the delivery from the process TaskSendMode, either a mail task or an assignment;
		/// any other mode throws NotSupportedException naming the mode. Enter ignores the returned
		/// result.
		/// </summary>
		private static bool SendTask(
			EventContext context,
			StateContextData data,
			ActiveActionData activeActionData,
			User sender,
			List<User> executors,
			Action<ActiveActionData, int> beforeSendAction)
		{
			if (data.Process.TaskSendMode == TaskSendMode.MailTasks)
			{
				// The mail task is disposed once the send returns.
				using (RunSubprocessMailTask mailTask = new RunSubprocessMailTask(context.Connection))
				{
					mailTask.SetParameters(context, data, activeActionData, sender, executors);

					return mailTask.SendTask(data, activeActionData, beforeSendAction);
				}
			}

			if (data.Process.TaskSendMode == TaskSendMode.Assignments)
			{
				var assignment = AssignmentManager.Create<RunSubprocessProcessAssignmentReferenceObject>(data);

				assignment.SetDependentTask(activeActionData);

				// Unlike the mail path, assignment parameters are set through a callback handed to
				// SendTask, not before the call.
				return assignment.SendTask(data, activeActionData, beforeSendAction, () =>
				{
					assignment.SetParameters(context, data, activeActionData, sender, executors);
				});
			}

			throw new NotSupportedException(data.Process.TaskSendMode.EnumToString());
		}

		public void Exit(EventContext context, ExitStateContextData data)
		{
			// A replan goes only to the mail manager; no variables, events or transitions are
			// processed.
			if (data is ReplanExitStateContextData replanData)
			{
				ExceptionHandlerMailManager.Replan(context, replanData);

				return;
			}

			ProcessSystemEventHandlerProviderItem.UpdateLocalVariables(true);
			ProcessSystemEventHandlerProviderItem.UpdateComments(true);

			// Any exit data that is not a replan must be ExitProcessInitiationContextData, or this
			// cast throws.
			ExitProcessInitiationContextData processInitiationData = (ExitProcessInitiationContextData)data;

			if (processInitiationData.IsFinish)
				ProcessSystemEventHandlerProviderItem.Unregister(true);

			ProcessVariableCollectionContext variableContext = processInitiationData.ChildVariables?.Context;

			// Child values are copied back only when the child collection belongs to a different
			// owner procedure than the parent's variables.
			if (variableContext != null && variableContext.OwnerProcedureID != data.UserVariables.Context.OwnerProcedureID)
				UpdateChildVariables(processInitiationData, variableContext);

			// Exit event handlers always see a ChildVariables collection, empty if none was set.
			processInitiationData.ChildVariables ??= new ProcessVariableCollection(context.Connection);

			if (data.LocalVariableChanges != null)
			{
				// The lock is keyed by process and active action guid, so the read, merge and save
				// of the action data cannot interleave with other code holding the same lock.
				lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
				{
					ActiveActionData activeActionData = data.ActiveAction.GetData();

					VariableHelper.MergeChangeable(activeActionData.Variables, data.LocalVariableChanges);

					data.ActiveAction.SaveData(activeActionData);
				}
			}

			// A false result from the exit event leaves the state without applying changes or
			// following transitions.
			bool isFinished = ProcessEventContext.RaiseEvent(ProcessEventsProvider.ProcessInitiationExitEvent, context);
			if (!isFinished)
				return;

			ProcessSystemEventHandlerProviderItem.ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}

		/// <summary>
		/// Re-points the context at this state and its owner procedure and fetches the matching
		/// collection from the parent variables. It then copies each child value into it by name
		/// and clears the changed flag on each copied variable. If no collection matches, nothing
		/// is copied.
		/// </summary>
		private static void UpdateChildVariables(ExitProcessInitiationContextData data, ProcessVariableCollectionContext variableContext)
		{
			var subprocessState = (ProcessInitiationObject)data.State;

			variableContext.SetContextProcedure(subprocessState.OwnerProcedure);
			variableContext.SetContextState(subprocessState);

			var currentChildVariables = data.UserVariables.GetRelatedCollection(variableContext);
			if (currentChildVariables == null)
				return;

			foreach (var variable in data.ChildVariables)
			{
				var newVariable = currentChildVariables[variable.Name];
				newVariable.Value = variable.Value;
				newVariable.SetChanged(false);
			}
		}

		/// <summary>
		/// Tries three sources in order: the mapping for the transition's branch, then
		/// TransitionStateGuid when the data is ProcessInitiationContextData, then the mapping for
		/// the Begin state. For example, plain StateContextData with no branch mapping goes
		/// straight to Begin. Returns null when the storage procedure is missing or all three fail.
		/// </summary>
		private static StateObject GetTransitionState(
			StateContextData data,
			ProcessInitiationObject subprocessState,
			Guid transitionGuid)
		{
			var subprocessProcedure = subprocessState.StorageProcedure;
			if (subprocessProcedure == null)
				return null;

			StateObject state = null;

			TransitionStateMappingObject transitionStateMap = subprocessState.GetTransitionStateMapObjectByBranch(transitionGuid);
			if (transitionStateMap != null)
				state = subprocessProcedure.FindState(transitionStateMap.State.Value);

			if (state != null)
				return state;

			if (data is ProcessInitiationContextData processData)
			{
				state = subprocessProcedure.FindState(processData.TransitionStateGuid);
				if (state != null)
					return state;
			}

			if (subprocessState.ExistTransitionStateMapObject(
				StateTypes.Keys.Begin, 
				subprocessProcedure, 
				out state))
			{
				return state;
			}

			return null;
		}
	}
}
