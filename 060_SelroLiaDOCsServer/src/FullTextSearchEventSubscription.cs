/*
 * Connects full-text search maintenance to the gateway event bus, so that indexing reacts to these
 * changes: parameter groups deleted, a reference activated, objects checked in, checked out or
 * undone, and objects created or updated. A check predicate bound to the FullTextSearchingEnabled
 * setting is registered first. Each handler then re-reads that same setting when its event arrives
 * and returns without work when it is off. Otherwise the handler asks FullTextSearchFactory for a
 * new handler object for that one event. It passes the server configuration plus whatever the
 * event context supplies (database, session or reference gateway) and hands the event to that
 * object.
 */
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Infastructure;

namespace SelroLia.DOCs.Server;

public static class FullTextSearchEventSubscription
{
    /// <summary>
    /// Only events raised after these subscriptions are registered can reach the full-text
    /// handlers, so this belongs in server startup before gateways start publishing.
    /// </summary>
    public static void Create()
    {
        // Проверка включения полнотекстового поиска и подписка на удаление групп параметров
        GatewayEventBus.SubscribeCheck(() => ApplicationServerService.Config.FullTextSearchingEnabled);
        // Parameter-group deletion is handled with the configuration alone; the context's database
        // and session are not used.
        GatewayEventBus.Subscribe<ParameterGroupsDeletedEventArgs, GatewayEventContext>(
            (@event, context) =>
            {
                // The setting is checked again per event, so a handler that is already subscribed
                // becomes a no-op whenever the configuration says full-text search is disabled at
                // that moment.
                if (!ApplicationServerService.Config.FullTextSearchingEnabled)
                {
                    return;
                }
                
                FullTextSearchFactory
                    .CreateParameterGroupsDeletedEventHandler(ApplicationServerService.Config)
                    .Handle(@event);
            });

        // Подписка на активацию справочника
        GatewayEventBus.Subscribe<ReferenceActivatedEventArgs, GatewayEventContext>(
            (@event, context) =>
            {
                if (!ApplicationServerService.Config.FullTextSearchingEnabled)
                {
                    return;
                }

                // Reference activation needs the context's database but not its session.
                FullTextSearchFactory
                    .CreateReferenceActivatedEventHandler(context.Database, ApplicationServerService.Config)
                    .Handle(@event);
            });

        // Подписка на применение изменений объекта
        GatewayEventBus.Subscribe<ObjectCheckedInEventArgs, GatewayEventContext>((@event, context) =>
        {
            if (!ApplicationServerService.Config.FullTextSearchingEnabled)
            {
                return;
            }
            
            // Check-in, check-out and undo-checkout handlers all receive both the database and the
            // session from the context, in the same argument order.
            FullTextSearchFactory
                .CreateObjectCheckedInEventHandler(context.Database, context.Session, ApplicationServerService.Config)
                .Handle(@event);
        });
        
        // Подписка на взятие объекта на редактирование
        GatewayEventBus.Subscribe<ObjectCheckedOutEventArgs, GatewayEventContext>((@event, context) =>
        {
            if (!ApplicationServerService.Config.FullTextSearchingEnabled)
            {
                return;
            }
            
            FullTextSearchFactory
                .CreateObjectCheckedOutEventHandler(context.Database, context.Session, ApplicationServerService.Config)
                .Handle(@event);
        });
        
        // Подписка на отмену редактирования объекта
        GatewayEventBus.Subscribe<ObjectUndoCheckedOutEventArgs, GatewayEventContext>(
            (@event, context) =>
            {
                if (!ApplicationServerService.Config.FullTextSearchingEnabled)
                {
                    return;
                }
                
                FullTextSearchFactory
                    .CreateObjectUndoCheckedOutEventHandler(context.Database, context.Session, ApplicationServerService.Config)
                    .Handle(@event);
            });
        
        // Подписка на создание объекта
        GatewayEventBus.Subscribe<ObjectCreatedEventArgs, ReferenceGatewayEventContext>((@event, context) =>
        {
            if (!ApplicationServerService.Config.FullTextSearchingEnabled)
            {
                return;
            }
            
            // Object creation and update subscribe with ReferenceGatewayEventContext rather than
            // GatewayEventContext, and their handlers are built from that context's
            // ReferenceGateway instead of a database and session.
            FullTextSearchFactory
                .CreateObjectCreatedEventHandler(context.ReferenceGateway, ApplicationServerService.Config)
                .Handle(@event);
        });
        
        // Подписка на изменение объекта
        GatewayEventBus.Subscribe<ObjectUpdatedEventArgs, ReferenceGatewayEventContext>((@event, context) =>
        {
            if (!ApplicationServerService.Config.FullTextSearchingEnabled)
            {
                return;
            }
            
            // Same shape as the creation handler; only the factory method and event type differ.
            FullTextSearchFactory
                .CreateObjectUpdatedEventHandler(context.ReferenceGateway, ApplicationServerService.Config)
                .Handle(@event);
        });
    }
}
