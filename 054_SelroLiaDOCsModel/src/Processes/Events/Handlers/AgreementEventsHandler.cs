/*
 * Handles entering and leaving the agreement state of a process. On entry it resolves executors,
 * raises the enter event and checks the executors. It then sends the task as mail or as an
 * assignment, passing a callback that fills runtime data and solutions, and afterwards registers
 * executors and the local and global durations. On exit, under a lock per process and active
 * action, it counts each answer overall and per solution, and either waits, leaves along a
 * transition, or reports that no decision is reachable. Only when the state is really left are
 * exit data built, the exit event raised, changes applied and the transition followed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// Обработка входа в состояние согласования и выход из него.
	/// </summary>
	internal sealed class AgreementEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		#region private fields
		/// <summary>
		/// Имя объекта обработки события входа в состояние согласование.
		/// </summary>
		private const string _enterEventHandlerName = "\"Agreement\" state \"Enter\" event handler";

		/// <summary>
		/// Имя объекта обработки события выхода из состояния согласование.
		/// </summary>
		private const string _exitEventHandlerName = "\"Agreement\" state \"Exit\" event handler";
		#endregion

		/// <summary>
		/// Регистрация обработки события входа в состояние согласования и выхода из него.
		/// </summary>
		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Agreement);
			// Entry and exit are registered for the same agreement state key but with different
			// context data types, so exit receives the data that carry the chosen transitions and
			// executor.
			Register<EventContext, ExitUserStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Agreement);
		}

		#region Agreement State
		/// <summary>
		/// Выполнить обработку входа в состояние согласования.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="data"></param>
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// The cast throws InvalidCastException if the state is not an AgreementObject.
			AgreementObject agreement = (AgreementObject)data.State;
			List<User> executors = EventHandlerHelper.GetExecutors(context, agreement, data.Process);

			EnterAgreementStateContextData contextData = new EnterAgreementStateContextData(data) { Executors = executors };

			// A false result from the enter event stops entry before executors are checked or any
			// task is sent.
			if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterAgreementStateEvent, contextData, context.ReferenceObject))
				return;

			if(!EventHandlerHelper.CheckExecutors(executors, data, agreement.NoExecutorException))
				return;

			var actionData = data.ActiveAction.GetData();
			// The duration may be null; it is passed on as the task end date and later registered
			// from the actual start date.
			DateTime? duration = ProcessNativeManager.CalculateDuration(context, agreement, AgreementObject.Fields.Duration, AgreementObject.Relations.Calendar);
			User sender = EventHandlerHelper.GetSender(context, data, AgreementObject.Relations.Sender);

			// The callback is handed to the send call. It converts the active action data to
			// agreement data, stores the task id and executors as runtime data, generates the
			// solution list and saves it.
			Action<ActiveActionData, int> beforeSendAction = new Action<ActiveActionData, int>((activeActionData, taskId) => {
				var activeActionAgreementData = ActiveActionAgreementData.CreateFrom(activeActionData);

				ActiveActionManager.SetRuntimeData(activeActionAgreementData, taskId, executors);

				activeActionAgreementData.GenerateNewSolutions(context, agreement);

				EventHandlerHelper.SaveData(activeActionAgreementData, data);
			});

			DateTime startDate;

			// If sending fails, no executors or durations are registered.
			if(!SendTask(context, data, actionData, sender, executors, out startDate, duration, beforeSendAction))
				return;

			EventsManager.Executors.Register(executors);
			EventsManager.Duration.Register(data, startDate, duration);

			// The global duration uses the same start date as the local one but reads the global
			// duration field.
			DateTime? globalDuration = ProcessNativeManager.CalculateDuration(context, agreement, AgreementObject.Fields.GlobalDuration, AgreementObject.Relations.Calendar, true);
			EventsManager.Duration.RegisterGlobal(data, startDate, globalDuration);
		}

		private static bool SendTask(EventContext context, StateContextData data, ActiveActionData activeActionData, User sender, List<User> executors, out DateTime startDate, DateTime? endDate, Action<ActiveActionData, int> beforeSendAction)
		{
			// Every branch that returns assigns the out start date. In mail mode the date is read
			// after SetParameters and the task is disposed when the using block ends. In
			// assignment mode the date is read before the parameters are set, because they are
			// applied through the delegate passed to SendTask.
			switch(data.Process.TaskSendMode)
			{
				case TaskSendMode.MailTasks:
				{
					using(AgreementMailTask task = new AgreementMailTask(context.Connection))
					{
						task.SetParameters(context, data, activeActionData, sender, executors, endDate);
						startDate = (DateTime)task.StartDate;
						return task.SendTask(data, activeActionData, beforeSendAction);
					}
				}
				case TaskSendMode.Assignments:
				{
					var assignment = AssignmentManager.Create<AgreementProcessAssignmentReferenceObject>(data);
					assignment.SetDependentTask(activeActionData);
					startDate = assignment.StartDate;
					return assignment.SendTask(data, activeActionData, beforeSendAction, () => assignment.SetParameters(context, data, activeActionData, sender, executors, endDate));
				}
				default:
					// Any other send mode fails with the mode's text as the message.
					throw new NotSupportedException(data.Process.TaskSendMode.EnumToString());
			}
		}
		#endregion

		#region Agreement State Exit
		/// <summary>
		/// Выполнить обработку выхода из состояния согласования.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="data"></param>
		public void Exit(EventContext context, ExitUserStateContextData data)
		{
			// A replan exit is handed entirely to the mail exception manager and skips all polling
			// logic.
			ReplanExitStateContextData replanData = data as ReplanExitStateContextData;
			if(replanData != null)
			{
				ExceptionHandlerMailManager.Replan(context, replanData);
				return;
			}

			// Exactly one transition must be chosen. If the exception manager reports the error as
			// handled, exit ends quietly; otherwise the exception is thrown.
			if(data.TransitionGuids.Count != 1)
			{
				var exception = new InvalidOperationException(Texts.ExitWithManySolutionsException);
				if(EventsManager.Exceptions.Throw(data, exception, false, Guid.Empty, null))
					return;

				throw exception;
			}

			Guid transitionGuid = data.TransitionGuids.First();
			ActiveActionReferenceObject activeActionReference;
			ExitAgreementStateContextDataEx exitData;

			// Answers for the same process and active action are serialized here, so poll counters
			// are read, changed and saved without interleaving.
			lock(ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
			{
				AgreementObject agreement = (AgreementObject)data.State;
				activeActionReference = data.ActiveAction;

				if(!CheckExecuting(activeActionReference.GetData()))
					return;

				UpdateVariables();
				UpdateLocalVariables();
				SetNextObjects();
				SetNextUsers();

				var activeActionData = (ActiveActionAgreementData)agreement.GetStateData(activeActionReference.GetData());

				// если поступил результат согласования без указания вариантов согласования и связанных с ними исполнителей, а у нас указан 'Аналитический реестр' с получением исполнителей
				if(!activeActionData.NeedExit && activeActionData.RuntimeExecutors.Count == 0)
				{
					// Runtime executors are replaced only when the lookup finds at least one
					// executor.
					var executors = EventHandlerHelper.GetExecutors(context, agreement, data.Process);
					if(executors.Count > 0)
						activeActionData.RuntimeExecutors = executors.Select(e => e.Guid).ToList();
				}

				// With NeedExit set, counting is skipped and the state is left through the exit
				// data below.
				if(activeActionData.NeedExit)
				{
					UpdateComments();
					UnregisterState();
				}
				else
				{
					BranchObject transition = data.State.BranchesReference.Find(transitionGuid);
					if(transition == null)
					{
						var exception = new InvalidOperationException("transition == null; guid = " + transitionGuid);
						// Here the method returns whenever the manager handles the error, and
						// throws only when it does not.
						if(!EventsManager.Exceptions.Throw(data, exception, false, Guid.Empty, null))
							throw exception;

						return;
					}

					if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.MakeDecisionBranchEvent, data, transition, false, false))
						return;

					if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.MakeDecisionStateEvent, context, false, false))
						return;

					EventsManager.Comments.Register(data, false);
					EventsManager.ActiveActions.AddComments(activeActionReference, activeActionData, data);

					// An executor is added and registered once; repeated answers from the same
					// executor are not added again.
					if(data.ExecutorGuid != Guid.Empty && !activeActionData.Executors.Contains(data.ExecutorGuid))
					{
						activeActionData.Executors.Add(data.ExecutorGuid);
						EventsManager.Executors.Register(context.Connection, data.ProcessGuid, data.ExecutorGuid, transition);
					}

					// PollCount counts every answer, while each solution's own PollCount counts
					// answers for that solution.
					activeActionData.PollCount++;

					bool isGoNext = true;
					var solution = activeActionData.Solutions.FirstOrDefault(s => s.SolutionGuid == transitionGuid);

					bool mustGoNext = false;

					if(solution != null)
					{
						solution.PollCount++;

						if(agreement.WaitingAllExecutors)
						{
							// Once all answers are in, the first branch in StateBranches order
							// whose solution reached its own maximum wins and replaces the chosen
							// transition. Example: PollMax 3, answers A, B, A with a maximum of 2
							// each gives transition A. If none qualifies, the result is Guid.Empty
							// and the state stays to be checked by ValidateMaxPoll.
							if(activeActionData.PollCount >= activeActionData.PollMax)
							{
								transitionGuid = agreement.StateBranches.Select(b => b.Guid)
									.FirstOrDefault(
										g =>
										{
											var s = activeActionData.Solutions.FirstOrDefault(s2 => s2.SolutionGuid == g);
											if(s == null)
												return false;

											return s.PollCount >= activeActionData.GetSolutionPollMax(s);
										});

								if(transitionGuid != Guid.Empty)
								{
									mustGoNext = true;
									isGoNext = false;
								}
							}
							else
							{
								// необходимо дождаться ответов от всех исполнителей
								ActiveActionManager.SaveData(ref activeActionReference, activeActionData);
								// Before every executor has answered, the counters are saved and
								// the state is kept.
								return;
							}
						}
						else
						{
							// Without waiting for everyone, the state is left as soon as this
							// solution reaches its maximum.
							if(solution.PollCount >= activeActionData.GetSolutionPollMax(solution))
								mustGoNext = true;
						}
					}

					ActiveActionManager.SaveData(ref activeActionReference, activeActionData);

					if(mustGoNext)
					{
						UnregisterState();
						isGoNext = false;
					}

					// Staying in the state is an error only when ValidateMaxPoll shows no decision
					// can still be reached; then open tasks are cancelled and the no-decision
					// event is raised.
					if(isGoNext)
					{
						if(ValidateMaxPoll(activeActionData))
						{
							TaskManager.CancelProcessActionTasksAsync(data.Connection, data.Process, data.ProcessActionGuid);

							if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.NoDecisionStateEvent, context, false, false))
								return;

							var exception = new Objects.Exceptions.SystemExceptions.NoSolutionException(data.Process, data.State);

							if(!EventsManager.Exceptions.Throw(data, exception, false, agreement.BranchException, null))
								throw exception;
						}

						return;
					}
				}

				exitData = new ExitAgreementStateContextDataEx(data);

				// Only branches that received at least one answer are reported, in StateBranches
				// order.
				Guid[] solutionsGuids = activeActionData.Solutions.Where(s => s.PollCount != 0).Select(s => s.SolutionGuid).ToArray();
				exitData.Solutions = agreement.StateBranches.Where(b => solutionsGuids.Contains(b.Guid)).ToArray();
				// First throws if no agreement solution matches the final transition.
				exitData.SolutionCondition = (int)agreement.Solutions.First(s => s.TransitionGuid == transitionGuid).Condition;

				if(activeActionData.Executors.Count > 0)
				{
					var users = new List<User>();

					foreach(var guid in activeActionData.Executors)
						users.Add(context.Connection.References.Users.Find(guid) as User);

					// Executors whose guid no longer resolves to a user are dropped, and
					// duplicates are removed.
					exitData.Executors = users.Where(u => u != null).Distinct().ToArray();
				}
			}

			// The exit event, applying changes and the transition run outside the lock.
			if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitAgreementStateEvent, exitData, context.ReferenceObject))
				return;

			ApplyChanges(data);
			activeActionReference.GoTransitions(data, transitionGuid);
		}

		private static bool ValidateMaxPoll(ActiveActionAgreementData activeActionData)
		{
			// True when all answers are in, or when no solution could reach its maximum even if
			// every remaining answer went to it. Example: PollMax 5 and PollCount 3 leave 2
			// answers; a solution at 1 with a maximum of 4 can reach only 3, so it is out of
			// reach.
			return activeActionData.PollCount >= activeActionData.PollMax
				|| activeActionData.Solutions.All(s => s.PollCount + activeActionData.PollMax - activeActionData.PollCount < activeActionData.GetSolutionPollMax(s));
		}
		#endregion
	}
}
