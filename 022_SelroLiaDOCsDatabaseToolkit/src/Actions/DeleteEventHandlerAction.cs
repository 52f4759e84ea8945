/*
 * Removes the event handlers of a parameter group that match a handler GUID, an event and an entry
 * point. Run loads the group with its details and fetches all of the group's handlers. It resolves
 * the event identifier to a numeric event id, then deletes every handler whose three values all
 * match.
 */
using System;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteEventHandlerAction : SetupAction
    {
        #region Fields

        private Guid   _groupGuid;
        private Guid   _handlerGuid;
        private string _eventIdentifier;
        private string _entryPoint;

        #endregion

        #region Constructor

        public DeleteEventHandlerAction(Guid groupGuid, string eventIdentifier, Guid handlerGuid, string entryPoint)
        {
            _groupGuid = groupGuid;
            _handlerGuid = handlerGuid;
            _eventIdentifier = eventIdentifier;
            _entryPoint = entryPoint;
        }

        #endregion

        protected override void Run(DatabaseSession session)
        {
            ParameterGroup parameterGroup = new ParameterGroupsGateway(Database, DefaultSession)
                    .GetParameterGroup(_groupGuid, true, true);
            if (parameterGroup == null)
            {
                return;
            }
            var eventHandlersGateway = new EventHandlersGateway(Database, DefaultSession);
            System.Collections.Generic.List<ParameterGroupEventHandler> handlersGroupInfo = eventHandlersGateway.GetEventHandlers(parameterGroup.Key.Id);
            // The identifier may be a number or a GUID. "12" gives event id 12, a GUID string is
            // resolved through the gateway, and anything else leaves eventId at 0.
            var eventId = 0;
            if (!int.TryParse(_eventIdentifier, out eventId))
            {
                Guid eventGuid = Guid.Empty;
                if (Guid.TryParse(_eventIdentifier, out eventGuid))
                {
                    eventId = eventHandlersGateway.GetEventId(eventGuid);
                }
            }
            // Entry points are compared with ordinal, case-sensitive string equality, so names
            // that differ only in case do not match.
            foreach (var eventHandler in handlersGroupInfo.Where(hnd => hnd.HandlerId == _handlerGuid && hnd.EventId == eventId && hnd.EntryPoint == _entryPoint))
            {
                eventHandlersGateway.DeleteEventHandler(eventHandler.Id);
            }
        }

        public override bool Visible
        {
            get { return false; }
        }
    }
}
