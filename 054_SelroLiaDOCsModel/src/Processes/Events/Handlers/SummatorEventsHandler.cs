/*
 * Handles entry into and exit from the summator state of a process. When the summator is not
 * waiting, entry registers, raises the enter-state event and exits at once. When it is waiting,
 * each arriving active action is handled under locks on the state and on that action. The first
 * arrival is registered as the collecting action, which stores the incoming branch count and a
 * duration. Each later arrival is merged into it, and the collecting action leaves the state once
 * SummatorHandlerHelper.CanExit allows it. Exit updates variables and comments, unregisters,
 * raises the exit-state event, applies changes and follows the transitions.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.ProcessTasks;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class SummatorEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Summator\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Summator\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			// Both delegates are registered only for the summator state key, so this handler runs
			// for no other state type.
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Summator);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Summator);
		}

		#region Исполняемые действия

		public void Enter(EventContext context, StateContextData data)
		{
			SummatorObject summator = (SummatorObject)data.State;

			if (!summator.IsWait)
			{
				Register();

				// A false result from the enter-state event stops entry here, and the state is not
				// exited.
				if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, true))
				{
					return;
				}

				data.State.Exit(data.ActiveAction);

				return;
			}


			// The state lock is taken before the lock on the arriving active action, so arrivals
			// at the same summator are processed one at a time.
			lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.StateGuid))
			{
				lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
				{
					ProcessReferenceObject process = data.Process;
					ActiveActionReferenceObject activeActionRef = null;

					// The branch the action arrived by is needed to count the arrival, so a
					// missing branch fails with the action's step type, step guid and data in the
					// message.
					BranchObject branch = data.ActiveAction.TryGetTransition();

					if (branch is null)
					{
						ActiveActionReferenceObject aa = data.ActiveAction;
						throw new InvalidOperationException($@"Null active action transition{Environment.NewLine}{Environment.NewLine}ActiveStepType: {aa.ActiveStepType} StepGuid: {aa.StepGuid} Data:{Environment.NewLine}{aa.Data}");
					}

					// Null means no collecting action is registered yet, so this arrival takes
					// that role.
					activeActionRef = ProcessReferenceObject.GetRegisteredAction(data);

					ActiveActionData inputData;
					ActiveActionAndBlockData actionData;

					if (activeActionRef is null)
					{
						Register();

						activeActionRef = data.ActiveAction;
						inputData = data.ActiveAction.GetData();
						actionData = ActiveActionAndBlockData.CreateFrom(inputData);
						// For example, a summator with three incoming branches gets
						// TransitionsMaxCount 3.
						actionData.TransitionsMaxCount = summator.GetInBranches().Length;

						if (actionData.TransitionsMaxCount == 0)
						{
							var notification = new InvalidOperationException(Texts.StageHasNoIncomingTransitionsException);

							// With zero incoming branches the exception is first offered to
							// EventsManager.Exceptions.Throw, and it is thrown here only if that
							// call returns false; either way nothing is saved.
							if (!EventsManager.Exceptions.Throw(data, notification))
							{
								throw notification;
							}

							return;
						}

						if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, false))
						{
							return;
						}

						// The duration comes from the summator's Duration field and Calendar
						// relation and is registered once, on the first arrival.
						DateTime? duration = ProcessNativeManager.CalculateDuration(context, summator, SummatorObject.Fields.Duration, SummatorObject.Relations.Calendar, false);
						EventsManager.Duration.Register(data, duration);
					}
					else
					{
						// A later arrival is merged into the registered action: the arriving
						// active action is deleted and linked as a child of the collecting action
						// through the branch.
						inputData = data.ActiveAction.GetData();
						actionData = activeActionRef.GetData<ActiveActionAndBlockData>();

						ActiveActionManager.TryDelete(data.ActiveAction, data.ProcessGuid);
						ProcessesReferencesStorage.Get<ProcessActionsReference>(data).CreateNewHierarchyLink(actionData.ActionGuid, inputData.ActionGuid, branch, data.ActiveAction);

						if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.SummatorAddObjectsEvent, context, false, false))
						{
							return;
						}

						actionData.Action.Modify((ProcessActionReferenceObject a) =>
						{
							var storageObject = a.StorageMainResources;

							// Comments and objects of the arrival are folded into the collecting
							// action inside one Modify call on its process action record.
							actionData.AddComments(inputData.Comments);

							// Добавляем необходимые ObjectInfo
							ReferencesStorage storage = process.Reference.Storage ?? ProcessesReferencesStorage.GetStorage(data);
							ObjectInfo.RefreshData(inputData.ObjectsList, data.Connection, false, storage);

							foreach (ObjectInfo objectInfo in inputData.ObjectsList)
							{
								// Objects are matched by ObjectGuid: unknown ones are copied in,
								// and known ones can only gain the engaged flag, never lose it.
								ObjectInfo actionObjectInfo = actionData.ObjectsList.FirstOrDefault(oi => oi.ObjectGuid == objectInfo.ObjectGuid);

								if (actionObjectInfo is null)
								{
									actionData.ObjectsList.Add(ObjectInfo.Create(objectInfo));
								}
								else if (!actionObjectInfo.IsEngaged && objectInfo.IsEngaged)
								{
									// Копируем признак закрепления, у объектов равных данному признаку у активного действия.
									// По сути копируем сущность и меняем только признак закрепления.
									actionObjectInfo.IsEngaged = objectInfo.IsEngaged;
								}

								// An engaged object is added to the main storage resources only if
								// no resource with its Guid is already there.
								if (objectInfo.IsEngaged && !storageObject.Any(ro => ro.Guid == objectInfo.ObjectGuid))
								{
									// "Закрепляем" объект.
									a.AddStorageMainResource(objectInfo.ReferenceObject);
								}
							}
						});
					}

					// Each branch is counted once, even if several actions arrive by it.
					if (!actionData.Transitions.Contains(branch.Guid))
					{
						actionData.Transitions.Add(branch.Guid);
					}

					if (SummatorHandlerHelper.CanExit(data, activeActionRef))
					{
						// When exit is allowed, only the base part of the collected data is saved
						// before the collecting action leaves the state.
						ActiveActionData newData = actionData.CopyBase();

						if (!ActiveActionManager.SaveData(ref activeActionRef, newData))
						{
							throw new InvalidOperationException("Save active action error with exit");
						}

						data.State.Exit(activeActionRef);
					}
					else
					{
						// Otherwise the full block data is saved, so the next arrival reads it
						// back through GetData<ActiveActionAndBlockData>.
						if (!ActiveActionManager.SaveData(ref activeActionRef, actionData))
						{
							throw new InvalidOperationException("Save active action error without exit");
						}
					}
				}
			}
		}

		public void Exit(EventContext context, ExitStateContextData data)
		{
			// Variables, comments and registration are updated before the exit event, and a false
			// result from that event skips ApplyChanges and the transitions.
			UpdateLocalVariables();

			UpdateComments();

			UnregisterState();

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false, true))
			{
				return;
			}

			ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}

		#endregion
	}
}
