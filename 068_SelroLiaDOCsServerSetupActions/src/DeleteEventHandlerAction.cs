/*
 * Hidden setup action that removes event handlers from a parameter group. It loads the group by
 * GUID and fetches its current handlers. It then resolves the event identifier to an event id and
 * deletes each handler whose handler GUID, event id and entry point all match the constructor
 * arguments. If the group is missing, nothing is done.
 */
using System;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteEventHandlerAction : SetupAction
	{
		#region Конструкторы

		public DeleteEventHandlerAction(Guid groupGuid, string eventIdentifier, Guid handlerGuid, string entryPoint)
		{
			_groupGuid = groupGuid;
			_handlerGuid = handlerGuid;
			_eventIdentifier = eventIdentifier;
			_entryPoint = entryPoint;
		}

		#endregion

		#region Методы

		protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			var pg = parameterGroupsGateway.GetParameterGroup(_groupGuid, true, true, true, true);

			if (pg == null)
				return;

			var eventsGateway = new EventHandlersGateway(Database, DefaultSession);

			var currentHandlers = eventsGateway.GetEventHandlers(pg.Key.Id);

			int eventId;
			// The identifier may be a numeric event id or an event GUID. If it parses as neither,
			// TryParse leaves eventId at 0, so only handlers with event id 0 could match.
			if (!int.TryParse(_eventIdentifier, out eventId))
			{
				Guid eventGuid;
				if (Guid.TryParse(_eventIdentifier, out eventGuid))
					eventId = eventsGateway.GetEventId(eventGuid);
			}

			// All three conditions must hold; every matching handler is deleted, not just the
			// first one.
			var objectsForDelete = currentHandlers.Where(hnd => hnd.HandlerId == _handlerGuid
				&& hnd.EventId == eventId
				&& hnd.EntryPoint == _entryPoint);

			foreach (var item in objectsForDelete)
			{
				eventsGateway.DeleteEventHandler(item.Id);
			}
		}

		#endregion

		#region Свойства

		public override bool Visible
		{
			get { return false; }
		}

		public override string ActionComment
		{
			get { return SelroLia.DOCs.ServerResources.Strings.Texts.DeleteEventHandlerAction; }
		}

		#endregion

		#region Данные

		private Guid _groupGuid;
		private Guid _handlerGuid;
		private readonly string _eventIdentifier;
		private readonly string _entryPoint;

		#endregion
	}
}
