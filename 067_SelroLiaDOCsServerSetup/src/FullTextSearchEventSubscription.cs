/*
 * Registers handlers on GatewayEventBus that keep full-text search in step with gateway changes:
 * deleted parameter groups, activated references, check-in, check-out, undone check-out, and
 * object creation and update. Each handler reads FullTextSearchingEnabled from the captured
 * configuration when the event fires, not when it subscribes, so a later change to that setting
 * takes effect without subscribing again. Each event that passes these checks gets a new handler
 * from FullTextSearchFactory, built from the parts of the event context it needs.
 */
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Infastructure;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.ServerSetup
{
    public static class FullTextSearchEventSubscription
    {
        public static void Create(SetupConfiguration configuration)
        {
            // Deleting parameter groups needs only the server configuration, not the database or
            // session from the context.
            GatewayEventBus.Subscribe<ParameterGroupsDeletedEventArgs, GatewayEventContext>((@event, context) =>
            {
                if (configuration.AppServerConfig.FullTextSearchingEnabled)
                {
                    FullTextSearchFactory.CreateParameterGroupsDeletedEventHandler(configuration.AppServerConfig).Handle(@event);
                }
            });

            GatewayEventBus.Subscribe<ReferenceActivatedEventArgs, GatewayEventContext>((@event, context) =>
            {
                if (configuration.AppServerConfig.FullTextSearchingEnabled)
                {
                    // Reference activation needs the database but not the session.
                    FullTextSearchFactory.CreateReferenceActivatedEventHandler(context.Database, configuration.AppServerConfig).Handle(@event);
                }
            });

            GatewayEventBus.Subscribe<ObjectCheckedInEventArgs, GatewayEventContext>((@event, context) =>
            {
                if (configuration.AppServerConfig.FullTextSearchingEnabled)
                {
                    // Check-in, check-out and undo check-out handlers all receive both the
                    // database and the session from the context.
                    FullTextSearchFactory.CreateObjectCheckedInEventHandler(context.Database, context.Session, configuration.AppServerConfig).Handle(@event);
                }
            });
            GatewayEventBus.Subscribe<ObjectCheckedOutEventArgs, GatewayEventContext>((@event, context) =>
            {
                if (configuration.AppServerConfig.FullTextSearchingEnabled)
                {
                    FullTextSearchFactory.CreateObjectCheckedOutEventHandler(context.Database, context.Session, configuration.AppServerConfig).Handle(@event);
                }
            });
            GatewayEventBus.Subscribe<ObjectUndoCheckedOutEventArgs, GatewayEventContext>((@event, context) =>
            {
                if (configuration.AppServerConfig.FullTextSearchingEnabled)
                {
                    FullTextSearchFactory.CreateObjectUndoCheckedOutEventHandler(context.Database, context.Session, configuration.AppServerConfig).Handle(@event);
                }
            });

            // Object create and update events arrive with a ReferenceGatewayEventContext, and
            // their handlers work through its reference gateway instead of a database.
            GatewayEventBus.Subscribe<ObjectCreatedEventArgs, ReferenceGatewayEventContext>((@event, context) =>
            {
                if (!configuration.AppServerConfig.FullTextSearchingEnabled)
                    return;

                // Events whose ReferenceGroupId is 0 are dropped here, so only objects with a
                // non-zero group id reach the handler.
                if (@event.ReferenceGroupId == 0)
                    return;

                FullTextSearchFactory.CreateObjectCreatedEventHandler(context.ReferenceGateway, configuration.AppServerConfig).Handle(@event);
            });

            GatewayEventBus.Subscribe<ObjectUpdatedEventArgs, ReferenceGatewayEventContext>((@event, context) =>
            {
                if (!configuration.AppServerConfig.FullTextSearchingEnabled)
                    return;

                // Uses the same zero-group filter as object creation, so updates and creations of
                // the same object are filtered alike.
                if (@event.ReferenceGroupId == 0)
                    return;

                FullTextSearchFactory.CreateObjectUpdatedEventHandler(context.ReferenceGateway, configuration.AppServerConfig).Handle(@event);
            });
        }
    }
}
