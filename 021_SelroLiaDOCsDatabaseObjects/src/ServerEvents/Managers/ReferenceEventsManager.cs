/*
 * Queues reference server events and matches them against the owner's event handlers on a
 * dedicated worker thread, then saves the resulting ProcessedEventInfo records in one batch per
 * drain. ServerEventRaised only enqueues an event and signals. The worker dequeues every pending
 * event, runs CheckRaisedEvent for each handler through ServerEventsManager.TryExecute, saves the
 * collected records and then waits for the next signal. A handler matches when its reference and
 * event-type flags fit and its source scope (object or folder) fits. It must then pass either its
 * onset-date rule, a parameter condition or a link condition, or have no conditions at all. Stop
 * sets a flag and wakes the worker, while Dispose only releases the wait handle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents.Managers;

internal sealed class ReferenceEventsManager : IDisposable
{
    /// <summary>
    /// Several Set calls made while the worker is busy collapse into one wake-up. No event is lost
    /// this way, because each wake-up drains the whole queue.
    /// </summary>
    private readonly AutoResetEvent _autoResetEvent;
    private readonly ConcurrentQueue<RaisedEvent> _eventsQueue;
    /// <summary>
    /// If Stop wakes a waiting worker, the queue is drained once more before the thread exits. If
    /// the worker is busy, it exits right after its current batch.
    /// </summary>
    private bool _stopped;
    private readonly ServerEventsManager _serverEventsManager;

    public ReferenceEventsManager(ServerEventsManager owner)
    {
        _serverEventsManager = owner;
        _eventsQueue = new ConcurrentQueue<RaisedEvent>();
        _autoResetEvent = new AutoResetEvent(false);

        // A Thread created this way is a foreground thread by default, so it keeps the process
        // alive until Stop ends its loop.
        new Thread(WorkerThread).Start();
    }

    private DatabaseGateway Database => _serverEventsManager.Database;

    public void Stop()
    {
        _stopped = true;
        _autoResetEvent.Set();
    }

    public void ServerEventRaised(
        int referenceId,
        int objectId,
        ChangedReferenceData changedData,
        ServerEventType serverEventType)
    {
        _eventsQueue.Enqueue(new RaisedEvent
        {
            ReferenceId = referenceId,
            ObjectId = objectId,
            ChangedReferenceData = changedData,
            EventType = serverEventType,
        });

        _autoResetEvent.Set();
    }

    private void WorkerThread()
    {
        // This list is reused across batches and is cleared after every save attempt, even a
        // failed one.
        var processedEvents = new List<ProcessedEventInfo>();
        while (true)
        {
            try
            {
                while (_eventsQueue.TryDequeue(out var raisedEvent))
                {
                    // Every dequeued event is checked against every handler, and each handler
                    // contributes at most one record per event.
                    foreach (var eventHandler in _serverEventsManager.GetEventHandlers())
                    {
                        Exception exception;
                        // When TryExecute reports failure, the exception is logged and the
                        // remaining handlers are still checked for the same event.
                        if (!ServerEventsManager.TryExecute(
                                () =>
                                {
                                    if (CheckRaisedEvent(eventHandler, raisedEvent, out var processedEventInfo)
                                        && processedEventInfo is not null)
                                    {
                                        processedEvents.Add(processedEventInfo);
                                    }
                                },
                                3,
                                out exception))
                        {
                            Fault.LogError(exception);
                        }
                    }
                }

                // все обработчики событий проверены
                try
                {
                    // The save runs once per drain, after the queue is empty, even when the list
                    // holds nothing.
                    _serverEventsManager.SaveProcessedEvents(processedEvents);
                }
                finally
                {
                    processedEvents.Clear();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from draining or saving are logged and the thread goes on to wait.
                // Records from a failed save have already been cleared at this point.
                Fault.LogError(ex);
            }

            while (true)
            {
                if (_stopped)
                {
                    return;
                }

                // The one-minute timeout only rechecks _stopped. The queue is drained again only
                // after a signal.
                if (_autoResetEvent.WaitOne(1000 * 60))
                {
                    break;
                }
            }
        }
    }

    private bool CheckRaisedEvent(
        ServerEventHandler handler,
        RaisedEvent raisedEvent,
        out ProcessedEventInfo eventInfo)
    {
        eventInfo = null;

        // HasFlag requires every bit of the raised type to be present in the handler's type. For
        // example, a handler with Created|Changed accepts a Changed event.
        if (handler.Reference != raisedEvent.ReferenceId
            || !((ServerEventType)handler.EventType).HasFlag(raisedEvent.EventType))
        {
            return false;
        }

        // Sources other than Object and Folder skip this scoping step.
        switch ((ServerEventSource)handler.EventSource)
        {
            case ServerEventSource.Object:
            {
                if (handler.Object != raisedEvent.ObjectId)
                {
                    return false;
                }

                break;
            }
            case ServerEventSource.Folder:
            {
                // A folder handler matches the folder object itself or, through CheckParentId, any
                // object beneath it within the handler's reference.
                var match = handler.Object == raisedEvent.ObjectId
                            || _serverEventsManager.CheckParentId(raisedEvent.ObjectId, handler.Object, handler.Reference);

                if (!match)
                {
                    return false;
                }

                break;
            }
        }

        var parameters = raisedEvent.ChangedReferenceData?.Parameters;
        // An onset-date handler needs a condition with code 100 or 101. It matches only when that
        // condition's parameter is among the changed parameters. The record then carries Date =
        // DateTime.MaxValue and UpdateIfExist, and no other conditions are evaluated.
        if (((ServerEventType)handler.EventType).HasFlag(ServerEventType.OnsetDate))
        {
            var onsetDateCondition = handler.Conditions.FirstOrDefault(c => c.Condition is 101 or 100);
            if (onsetDateCondition is null)
            {
                return false;
            }

            if (parameters is not null && parameters.Select(p => p.ParameterId).Contains(onsetDateCondition.ParameterId))
            {
                eventInfo = new ProcessedEventInfo
                {
                    HandlerId = handler.Id,
                    ObjectId = raisedEvent.ObjectId,
                    Date = DateTime.MaxValue,
                    UpdateIfExist = true,
                };
                return true;
            }

            return false;
        }

        // Parameter conditions are tried before link conditions. A handler without conditions
        // matches any event that passed the scope checks.
        if (handler.Conditions is not null
            && handler.Conditions.Count > 0)
        {
            if (parameters is not null
                && parameters.Count > 0
                && CheckParametersConditions(parameters, handler))
            {
                eventInfo = new ProcessedEventInfo
                {
                    HandlerId = handler.Id,
                    ObjectId = raisedEvent.ObjectId,
                };
                return true;
            }

            // This throws inside TryExecute, so the failure surfaces in the worker's error log.
            if (raisedEvent.ChangedReferenceData is null)
            {
                throw new InvalidOperationException(nameof(raisedEvent.ChangedReferenceData));
            }

            if (CheckLinksConditions(
                    raisedEvent.ChangedReferenceData.AddedLinks,
                    raisedEvent.ChangedReferenceData.DeletedLinks,
                    handler))
            {
                // Added and removed links are merged per group id. For example, added {5: [1,2]}
                // and removed {5: [3], 7: [4]} give {5: Added [1,2], Removed [3]} and {7: Removed
                // [4]}.
                var list = new Dictionary<int, ChangedLinkInfo>();
                if (!raisedEvent.ChangedReferenceData.AddedLinks.IsNullOrEmpty())
                {
                    foreach (var groupObjects in raisedEvent.ChangedReferenceData.AddedLinks)
                    {
                        list[groupObjects.GroupId] = new ChangedLinkInfo
                        {
                            GroupId = groupObjects.GroupId,
                            Added = [..groupObjects.Objects],
                        };
                    }
                }

                if (!raisedEvent.ChangedReferenceData.DeletedLinks.IsNullOrEmpty())
                {
                    foreach (var groupObjects in raisedEvent.ChangedReferenceData.DeletedLinks)
                    {
                        if (list.TryGetValue(groupObjects.GroupId, out var changedLinkInfo))
                        {
                            changedLinkInfo.Removed = [..groupObjects.Objects];
                        }
                        else
                        {
                            list[groupObjects.GroupId] = new ChangedLinkInfo
                            {
                                GroupId = groupObjects.GroupId,
                                Removed = [..groupObjects.Objects],
                            };
                        }
                    }
                }

                eventInfo = new ProcessedEventInfo
                {
                    HandlerId = handler.Id,
                    ObjectId = raisedEvent.ObjectId,
                    ChangedLinks = list.Values.ToList(),
                };
                return true;
            }

            return false;
        }

        eventInfo = new ProcessedEventInfo
        {
            HandlerId = handler.Id,
            ObjectId = raisedEvent.ObjectId,
        };
        return true;
    }

    private bool CheckParametersConditions(List<Parameter> parameters, ServerEventHandler handler)
    {
        // Only ids that appear both in the conditions and in the changed parameters are evaluated.
        // Positive ids are resolved through GetParametersInfo, negative ids go to
        // CheckSystemParameterValue, and id 0 reaches neither loop.
        var conditionsParametersIds =
            handler.Conditions.Select(h => h.ParameterId).Intersect(parameters.Select(p => p.ParameterId)).ToArray();

        if (conditionsParametersIds.Length == 0)
        {
            return false;
        }

        var userParameters = _serverEventsManager.GetParametersInfo(conditionsParametersIds.Where(id => id > 0).ToArray());
        foreach (var parameterInfo in userParameters)
        {
            var parameterId = parameterInfo.Key.Id;
            var parameter = parameters.FirstOrDefault(p => p.ParameterId == parameterId);
            // Conditions combine as OR: the first matching condition on any parameter returns
            // true.
            if (handler.Conditions.Where(cond => cond.ParameterId == parameterId)
                .Any(c => c.IsMatch(parameterInfo, parameter.Value)))
            {
                return true;
            }
        }

        foreach (var systemParameterId in conditionsParametersIds.Where(id => id < 0))
        {
            var parameter = parameters.FirstOrDefault(p => p.ParameterId == systemParameterId);
            if (handler.Conditions.Where(cond => cond.ParameterId == systemParameterId)
                .Any(mc => CheckSystemParameterValue(mc, parameter.Value, Database)))
            {
                return true;
            }
        }

        return false;
    }

    private static bool CheckSystemParameterValue(
        ServerEventHandlerCondition condition,
        object paramValue,
        DatabaseGateway database)
    {
        // Negative condition ids are negated here. Only case 22 is handled, and every other id
        // returns false.
        var parameterId = -condition.ParameterId;
        var comparisonOperator = (ComparisonOperatorType)condition.Condition;

        switch (parameterId)
        {
            case 22:
            {
                // The Changed operator matches on any change, without looking at the value.
                if (comparisonOperator == ComparisonOperatorType.Changed)
                {
                    return true;
                }

                // The session is disposed when this block ends. The local function below uses the
                // gateway only while it is still open, because it is called within the same block.
                using var clientData = ClientSessionData.CreateAdministratorSession(database);
                var schemeStageGateway = new SchemeStageGateway(database, clientData);

                bool CheckInCollectionResult(IEnumerable<Guid> ids)
                {
                    var stagesIds = schemeStageGateway.GetStagesIds(ids);

                    // IsNotOneOf takes the All branch. With an empty id list, IsOneOf gives false
                    // and IsNotOneOf gives true.
                    return comparisonOperator == ComparisonOperatorType.IsOneOf
                        ? stagesIds.Any(x => paramValue.Equals(x))
                        : stagesIds.All(x => !paramValue.Equals(x));
                }

                switch (comparisonOperator)
                {
                    case ComparisonOperatorType.IsOneOf:
                    {
                        var ids = ServerEventHandlerConditionExt.DeserializeCollection(condition.Value, typeof(Guid)).OfType<Guid>();
                        return CheckInCollectionResult(ids);
                    }

                    case ComparisonOperatorType.IsNotOneOf:
                    {
                        var ids = ServerEventHandlerConditionExt.DeserializeCollection(condition.Value, typeof(Guid)).OfType<Guid>();
                        return CheckInCollectionResult(ids);
                    }

                    default:
                    {
                        // Guid.Parse and GetStageId run outside the try below. A malformed
                        // condition value therefore throws up to the worker's TryExecute instead
                        // of returning false.
                        var parameterValue = schemeStageGateway.GetStageId(Guid.Parse(condition.Value));
                        try
                        {
                            // Only Equal and NotEqual compare the stage ids, and any other
                            // operator yields false.
                            return comparisonOperator switch
                            {
                                ComparisonOperatorType.Equal => paramValue.Equals(parameterValue),
                                ComparisonOperatorType.NotEqual => !paramValue.Equals(parameterValue),
                                _ => false,
                            };
                        }
                        catch (Exception ex)
                        {
                            NLogHelper.Log.Error(ex);
                            return false;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only conditions with a positive LinkGroupId are considered. Added objects are passed as
    /// IsMatch's first argument and removed objects as its second, and the first match in either
    /// pass returns true.
    /// </summary>
    private static bool CheckLinksConditions(List<GroupObjects<int>> addedLinks, List<GroupObjects<int>> removedLinks, ServerEventHandler handler)
    {
        if (!addedLinks.IsNullOrEmpty())
        {
            foreach (var condition in handler.Conditions.Where(c => c.LinkGroupId > 0))
            {
                var groupObjects = addedLinks.FirstOrDefault(l => l.GroupId == condition.LinkGroupId);
                if (groupObjects is not null && condition.IsMatch(groupObjects.Objects, null))
                {
                    return true;
                }
            }
        }

        if (!removedLinks.IsNullOrEmpty())
        {
            foreach (var condition in handler.Conditions.Where(c => c.LinkGroupId > 0))
            {
                var groupObjects = removedLinks.FirstOrDefault(l => l.GroupId == condition.LinkGroupId);
                if (groupObjects is not null && condition.IsMatch(null, groupObjects.Objects))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Dispose()
    {
        // Disposal neither sets _stopped nor wakes the worker, because stopping the thread is done
        // through Stop.
        _autoResetEvent?.Dispose();
    }

    /// <summary>
    /// Carries the arguments of ServerEventRaised from the raising thread to the worker through the
    /// queue.
    /// </summary>
    private class RaisedEvent
    {
        public int ReferenceId;
        public int ObjectId;
        public ChangedReferenceData ChangedReferenceData;
        public ServerEventType EventType;
    }
}
