/*
 * Receives events raised for server event handlers and runs each handler's action on the thread
 * pool. WorkerThread starts one dispatcher (ActionThread), then calls ProcessEvents whenever
 * OnServerEventRaised signals or 60 seconds pass. ProcessEvents resolves each event's handler and
 * object, reports the examined ids through OnServerEventProcessed and puts the matching ones on
 * _eventsQueue; it then recomputes onset dates for events whose handlers carry date conditions.
 * ActionThread moves queued items into ExecuteAction work items, with at most three running at
 * once as counted by _actionThreadsCount. StopWorkerThread sets the volatile _stopped and signals
 * both events so neither thread sits out its timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.EventService.Services;
using ServerEventHandler = SelroLia.DOCs.Model.Notification.ServerEventHandlers.ServerEventHandler;
using ServerEventHandlerCondition = SelroLia.DOCs.Model.Notification.ServerEventHandlers.ServerEventHandlerCondition;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using EventType = SelroLia.DOCs.Model.Notification.ServerEventHandlers.EventType;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.EventService
{
    /// <summary>
    /// One event ready to run; ReferenceObject stays null when the event has no object or the
    /// object is not found.
    /// </summary>
    internal class RaisedEventInfo
    {
        public ServerEventHandler Handler;
        public ReferenceObject ReferenceObject;
        public List<ChangedLinkInfo> ChangedLinks;
    }

    internal class ServerEventHandlerService : TaskService, IDisposable
    {
        /// <summary>
        /// Auto-reset; wakes ActionThread after new items are queued or on stop.
        /// </summary>
        private readonly AutoResetEvent _executeActionEvent = new(false);
        private readonly AutoResetEvent _onServerEventRaised = new(false);
        private readonly ConcurrentQueue<RaisedEventInfo> _eventsQueue = new();
        private ServerTaskManager _taskManager;
        /// <summary>
        /// Number of ExecuteAction items in flight, changed only through Interlocked.
        /// </summary>
        private int _actionThreadsCount;
        private const int ActionThreadsMaxCount = 3;
        /// <summary>
        /// Condition codes that mark a handler condition as a date comparison used for onset
        /// recalculation.
        /// </summary>
        private const int GreaterOrEqualsCondition = 100;
        private const int LessOrEqualsCondition = 101;
        private volatile bool _stopped;

        public ServerEventHandlerService(EventServerService owner) : base(owner) { }

        public override void WorkerThread()
        {
            // The dispatcher is started once per WorkerThread call and runs until _stopped is set.
            ThreadPool.QueueUserWorkItem(ActionThread);

            do
            {
                try
                {
                    if (Connect())
                    {
                        // The task manager is taken after the first successful connect and reused
                        // afterwards.
                        _taskManager ??= ServerGateway.Connection.ServerTaskManager;

                        ProcessEvents();
                    }
                }
                catch (EventServiceException e)
                {
                    // Raised by ProcessEvents when the exchange server is not ready, so it is
                    // logged at debug level only.
                    EventServerService.NLog.Debug(e, e.Message);
                }
                catch (Exception exc)
                {
                    EventServerService.NLog.Error(exc, exc.Message);
                }

                // Returns early when signalled; the loop then checks _stopped.
                _onServerEventRaised.WaitOne(TimeSpan.FromSeconds(60d));
            } while (!_stopped);
        }

        public override void StopWorkerThread()
        {
            _stopped = true;
            _onServerEventRaised.Set();
            _executeActionEvent.Set();
        }

        private void ProcessEvents()
        {
            // Both checks throw before any events are fetched, so nothing is read when the result
            // cannot be reported back.
            if (ServerExchangeServerImpl.Server == null)
                throw new EventServiceException("ServerExchangeServer is not connected.");

            if (!ServerExchangeServerImpl.Server.OnServerEventProcessed.IsOpened())
                throw new EventServiceException("OnServerEventProcessed writer is not opened.");

            List<RaisedServerEvent> list = _taskManager.GetRaisedServerEvents(DateTime.Now);
            if (list is { Count: > 0 })
            {
                List<int> processedEventsList = [];
                List<RaisedEventInfo> raisedEventsList = [];
                // Events whose handler is missing or whose reference is not Normal are dropped
                // here and never reported as processed.
                var groupedList = list.Select(re => new
                {
                    Handler = _taskManager.GetEventHandler(re.Handler),
                    Object = re.Object,
                    Id = re.Id,
                    ChangedLinks = re.GetChangedLinks()
                })
                .Where(o => o.Handler is { Reference.ActivityStatus: GroupActivityStatus.Normal })
                .GroupBy(o => o.Handler.Reference);

                // Grouping by reference lets CreateReference run once per group instead of once
                // per event.
                foreach (var group in groupedList)
                {
                    Reference reference = group.Key.CreateReference();

                    foreach (var eventItem in group)
                    {
                        // Returning here skips the report and the queueing below, so nothing
                        // gathered in this pass is sent.
                        if (_stopped)
                            return;

                        RaisedEventInfo raisedEvent = new()
                        {
                            Handler =  eventItem.Handler,
                            ChangedLinks = eventItem.ChangedLinks
                        };

                        // An object id of zero or less means the event has no object.
                        if (eventItem.Object > 0)
                        {
                            // For Deleted events, deleted objects are loaded only for this lookup;
                            // finally puts the flag back to false, the value it had when this
                            // branch was entered.
                            if (eventItem.Handler.EventType.HasFlag(EventType.Deleted) && !reference.LoadSettings.LoadDeleted)
                            {
                                try
                                {
                                    reference.LoadSettings.LoadDeleted = true;

                                    raisedEvent.ReferenceObject = reference.Find(eventItem.Object);
                                }
                                finally
                                {
                                    reference.LoadSettings.LoadDeleted = false;
                                }
                            }
                            else
                                raisedEvent.ReferenceObject = reference.Find(eventItem.Object);
                        }

                        // Queued when the handler has no filter, or the object was found and
                        // matches it; an event with a filter but no object is not queued.
                        if (raisedEvent.Handler.Filter == null || raisedEvent.ReferenceObject != null && raisedEvent.Handler.Filter.Match(raisedEvent.ReferenceObject))
                            raisedEventsList.Add(raisedEvent);

                        // Every event examined is reported as processed, matched or not.
                        processedEventsList.Add(eventItem.Id);
                    }
                }

                EventServerService.NLog.Debug($"Processed {processedEventsList.Count} events.");

                ServerExchangeServerImpl.Server.OnServerEventProcessed.Write(processedEventsList);

                foreach (RaisedEventInfo raisedEvent in raisedEventsList)
                {
                    _eventsQueue.Enqueue(raisedEvent);
                }

                // Wakes the dispatcher so the new items run without waiting for its timeout.
                _executeActionEvent.Set();
            }

            List<RaisedServerEvent> raisedEvents = _taskManager.GetNewOnsetDateRaisedEvents();
            if (raisedEvents is not {Count: >0}) return;
            var processedOnsetEvents = new List<int>();
            var updatedList = new List<RaisedServerEvent>();
            var groupedOnsetList = raisedEvents.Select(re => new
            {
                Handler = _taskManager.GetEventHandler(re.Handler),
                RaisedEvent = re
            }).Where(o => o.Handler is { Reference: not null, Reference.ActivityStatus: GroupActivityStatus.Normal })
                .GroupBy(o => o.Handler.Reference);

            foreach (var group in groupedOnsetList)
            {
                var reference = group.Key.CreateReference();
                foreach (var o in group)
                {
                    if (_stopped)
                        return;
                    var referenceObject = reference.Find(o.RaisedEvent.Object);
                    // An event whose object no longer exists is closed as processed.
                    if (referenceObject == null)
                    {
                        processedOnsetEvents.Add(o.RaisedEvent.Id);
                        continue;
                    }
                    // Only the first condition with code 100 or 101 is used.
                    var condition = o.Handler.Conditions.FirstOrDefault(c => c.Condition == GreaterOrEqualsCondition || c.Condition == LessOrEqualsCondition);
                    // Events with no such condition or no parameter are left untouched, neither
                    // closed nor updated.
                    if (condition == null)
                        continue;
                    if (condition.Parameter == null)
                        continue;
                    var parameter = referenceObject.ParameterValues.FirstOrDefault(p => p.ParameterInfo == condition.Parameter);
                    if (parameter == null)
                    {
                        processedOnsetEvents.Add(o.RaisedEvent.Id);
                        continue;
                    }
                    var date = parameter.GetDateTime();
                    // An event is closed when its new date cannot be computed or falls before the
                    // handler's creation date.
                    if (!CalculateDate(condition, date, out var newExpectedDate) || newExpectedDate < o.Handler.CreationDate)
                    {
                        processedOnsetEvents.Add(o.RaisedEvent.Id);
                        continue;
                    }
                    // Otherwise the event keeps its id, takes the new date and is sent through
                    // UpdateOnsetDateRaisedEvents.
                    o.RaisedEvent.Date = newExpectedDate;
                    updatedList.Add(o.RaisedEvent);
                }
            }

            if (processedOnsetEvents.Count > 0)
                ServerExchangeServerImpl.Server?.OnServerEventProcessed.Write(processedOnsetEvents);

            if (updatedList.Count > 0)
                ServerExchangeServerImpl.Server?.UpdateOnsetDateRaisedEvents.Write(updatedList);
        }

        /// <summary>
        /// A missing or non-offset Value means a zero offset, which leaves origin as it is. Code
        /// 100 passes true to ModifyDateTime and code 101 passes false. Any other code leaves
        /// result at MaxValue and still returns true. An ArgumentOutOfRangeException from
        /// ModifyDateTime returns false, which the caller treats as closing the event.
        /// </summary>
        private static bool CalculateDate(ServerEventHandlerCondition condition, DateTime origin, out DateTime result)
        {
            result = DateTime.MaxValue;
            var offset = DateTimeParameterOffset.Zero;
            if (condition.Value is DateTimeParameterOffset o)
                offset = o;

            try
            {
                switch (condition.Condition)
                {
                    case GreaterOrEqualsCondition:
                        result = offset.ModifyDateTime(origin, true);
                        break;
                    case LessOrEqualsCondition:
                        result = offset.ModifyDateTime(origin, false);
                        break;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            return true;
        }

        private void ActionThread(object state)
        {
            ProductConfiguration.SetCurrentThreadCulture();

            while (true)
            {
                if (_stopped)
                    return;

                bool waitFlag;
                // waitFlag is false when three actions are running; the outer loop then repeats at
                // once without waiting until a slot frees.
                while ((waitFlag = (_actionThreadsCount < ActionThreadsMaxCount)) && _eventsQueue.TryDequeue(out var eventInfo))
                {
                    // The counter is raised before the work item is queued; ExecuteAction lowers
                    // it in its finally block.
                    Interlocked.Increment(ref _actionThreadsCount);
                    ThreadPool.QueueUserWorkItem(ExecuteAction, eventInfo);
                }

                if (waitFlag)
                {
                    // Waits for new items or 60 seconds, whichever comes first.
                    _executeActionEvent.WaitOne(TimeSpan.FromSeconds(60d));
                }
            }
        }

        private void ExecuteAction(object state)
        {
            ProductConfiguration.SetCurrentThreadCulture();

            var eventInfo = state as RaisedEventInfo;

            try
            {
                ModelEventArgs args;

                // Link-change arguments are used only when links are present and the object was
                // loaded.
                if (!eventInfo.ChangedLinks.IsNullOrEmpty() && eventInfo.ReferenceObject != null)
                    args = new ServerEventObjectLinkChangedEventArgs(eventInfo.ReferenceObject, eventInfo.ChangedLinks, eventInfo.Handler);
                else
                {
                    args = new ServerEventArgs(eventInfo.Handler);
                }

                // Without an object, the context is built from the connection alone.
                var context = eventInfo.ReferenceObject == null
                    ? new MacroContext(_taskManager.Connection, args)
                    : new MacroContext(eventInfo.ReferenceObject, args);

                TaskActionResult taskActionResult = eventInfo.Handler.Action.Execute(context);
                if (!string.IsNullOrEmpty(taskActionResult.Result))
                    EventServerService.NLog.Info("{0}: {1}", eventInfo.Handler.Name, taskActionResult.Result);
            }
            catch (Exception exc)
            {
                EventServerService.NLog.Error(exc, exc.Message);
            }
            finally
            {
                // Frees the slot even when the action throws.
                Interlocked.Decrement(ref _actionThreadsCount);
                GarbageCollectorRunner.Collect();
            }
        }

        internal void UpdateServerEventHandlers()
        {
            // Uses _taskManager, which is set only once WorkerThread has connected, so this call
            // requires that first connect.
            _taskManager.GetEventHandlers(true);
        }

        internal void OnServerEventRaised()
        {
            // Makes WorkerThread process events now instead of after its 60-second wait.
            _onServerEventRaised.Set();
        }

        public void Dispose()
        {
            _executeActionEvent?.Dispose();
            _onServerEventRaised?.Dispose();
        }
    }
}
