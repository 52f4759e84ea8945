/*
 * Watches the reference objects of an active action while it is in a tracking-object state. On
 * entry, one enabled server event handler is created for each object, firing when that object
 * changes, optionally only for chosen parameters. Every handler gets a TrackingObjectChangedAction
 * that holds the guids of all handlers made for that entry, and the handlers are then saved. An
 * action with no objects leaves the state at once. Exit unregisters, raises the exit-state event,
 * applies changes and follows the transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.ProcessTasks;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class TrackingObjectEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Tracking object\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Tracking object\" state \"Exit\" event handler";

		// Изменение состояния.
		private const int _changedComparisonOperatorTypeExt = 1000;

		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.TrackingObject);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.TrackingObject);
		}

		private void Enter(EventContext context, StateContextData data)
		{
			Register();

			// A false result from the enter-state event stops entry before any handler is created.
			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, true))
			{
				return;
			}

			var trackingObject = (TrackingObject)data.State;
			var activeActionData = data.ActiveAction.GetData();

			ServerTaskManager taskManager = data.Connection.ServerTaskManager;
			ReferenceObject[] referenceObjects = activeActionData.GetReferenceObjects();

			// With no objects there is nothing to wait for, so the state is left immediately.
			if (referenceObjects.Length == 0)
			{
				trackingObject.Exit(data.ActiveAction);
				return;
			}

			var serverEventHandlers = new List<ServerEventHandler>();

			foreach (ReferenceObject referenceObject in referenceObjects)
			{
				ServerEventHandler serverEventHandler = CreateServerEventHandler(taskManager, referenceObject, trackingObject, data);
				serverEventHandlers.Add(serverEventHandler);
			}

			// The guids are gathered only after all handlers exist, so each handler's action
			// receives the full set, including its own guid.
			List<Guid> handlerGuids = serverEventHandlers.Select(x => x.Guid).ToList();

			foreach (ServerEventHandler serverEventHandler in serverEventHandlers)
			{
				serverEventHandler.Action = new TrackingObjectChangedAction(data, handlerGuids);
				// A handler is saved only after its Action is set.
				taskManager.SaveEventHandler(serverEventHandler);
			}
		}

		/// <summary>
		/// Creates one handler scoped to a single object of one reference and named from the
		/// process and the object; the caller saves it.
		/// </summary>
		private static ServerEventHandler CreateServerEventHandler(ServerTaskManager taskManager, ReferenceObject referenceObject, TrackingObject trackingObject, StateContextData data)
		{
			ServerEventHandler serverEventHandler = taskManager.CreateEventHandler();
			serverEventHandler.Enabled = true;
			serverEventHandler.EventSource = EventSource.Object;
			serverEventHandler.EventType = EventType.Changed;
			serverEventHandler.Reference = referenceObject.Reference.ParameterGroup.ReferenceInfo; // Событие обрабатывается только для объектов определенного справочника.
			serverEventHandler.Object = referenceObject;
			serverEventHandler.Name = $"{data.Process} - {referenceObject}";

			// Conditions are added only when individual parameters are tracked. A tracking
			// parameter counts only if it belongs to this object's parameter group and its path
			// parses and ends at a parameter; other entries are skipped.
			if (trackingObject.TrackIndividualParameters)
			{
				// Параметры для отслеживания заданы.
				foreach (TrackingParameterObject trackingParameter in trackingObject.TrackingParameters)
				{
					if (trackingParameter.ReferenceGuid.Value == referenceObject.Reference.ParameterGroup.Guid && ReferencePath.TryParse(trackingParameter.Parameter, referenceObject.Reference.ParameterGroup, out ReferencePath trackedReferencePath))
					{
						if (trackedReferencePath.CurrentItem is ParameterPathItem parameterPatch)
						{
							serverEventHandler.Conditions.Add(new ServerEventHandlerCondition(serverEventHandler)
							{
								Parameter = parameterPatch.Parameter,
								Condition = _changedComparisonOperatorTypeExt
							});
						}
					}
				}
				
			}


			return serverEventHandler;
		}

		private void Exit(EventContext context, ExitStateContextData data)
		{
			UpdateLocalVariables();
			UpdateComments();
			// Exit follows the same order as entry in reverse: local variables and comments are
			// refreshed, then the state is unregistered before the exit-state event.
			Unregister();

			// A false result from the exit-state event skips ApplyChanges and leaves the action
			// without following transitions.
			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false, true))
			{
				return;
			}

			ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}
	}
}
