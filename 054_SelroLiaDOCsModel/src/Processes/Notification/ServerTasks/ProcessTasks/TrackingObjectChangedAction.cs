/*
 * Server task action run when a tracked object changes. It takes the process step out of its
 * state, drops the cached resources of the process and deletes the server event handlers that were
 * tracking the object. The step data and the list of handler guids are supplied together through
 * the constructor or by deserialization. After deserialization, OnDeserialized binds the data to
 * the server connection.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.ProcessTasks
{
    /// <summary>
    /// Действие, вызванное изменением проотслеживаемого объекта.
    /// </summary>
    public sealed class TrackingObjectChangedAction : TaskAction
    {
        /// <summary>
        /// Создает новое действие, вызванное изменением проотслеживаемого объекта.
        /// </summary>
        public TrackingObjectChangedAction()
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое действие, вызванное изменением проотслеживаемого объекта.
        /// </summary>
        public TrackingObjectChangedAction(StateContextData data, List<Guid> trackingEventHandlers)
        {
            // Stores the step context used by Execute for the state exit, the process guid and the
            // connection.
            Data = data;
            // The list is stored as given, not copied.
            TrackingEventHandlers = trackingEventHandlers;
        }

        /// <inheritdoc />
        public override string Name => string.Empty;

        /// <summary>
        /// Данные для процедуры.
        /// </summary>
        public StateContextData Data { get; set; }

        /// <summary>
        /// Уникальные идентификаторы обработчиков серверных событий.
        /// </summary>
        public List<Guid> TrackingEventHandlers { get; set; }

        /// <inheritdoc />
        protected override void OnDeserialized(ServerConnection connection)
        {
            // The null check lets a task deserialized without data get past this step; Execute
            // still needs Data.
            Data?.OnDeserialized(connection);
        }

        /// <inheritdoc />
        public override TaskActionResult Execute(MacroContext context)
        {
            // The state exit runs first, and then the cached resources of the process are dropped
            // by process guid.
            Data.State.Exit(Data.ActiveAction);
            ThreadTable.DeleteForceCachedResources(Data.ProcessGuid);
            // Handlers are looked up and deleted through the same connection as the step data.
            var manager = Data.Connection.ServerTaskManager;
            foreach (var eventHandlerGuid in TrackingEventHandlers)
            {
                // A guid that resolves to no handler is skipped, so handlers already deleted or
                // repeated guids do not cause a failure.
                var eventHandler = manager.GetEventHandler(eventHandlerGuid);
                if (eventHandler != null)
                {
                    manager.DeleteEventHandler(eventHandler);
                }
            }
            // Reports success with an empty message once the handlers have been processed.
            return new TaskActionResult(string.Empty, true);
        }
    }
}
