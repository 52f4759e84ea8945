/*
 * Watches created and changed events of the project management parameter group and runs the
 * supplied callback when the event's parameters show autorun switched on, a zero or absent state,
 * and a start date that is absent or no more than an hour ahead. The constructor resolves the
 * group id and the ids of the three parameters once, through an administrator session. If the
 * group is not found, the manager stays uninitialized and both public methods reject every event.
 * ContainsHandler lets the caller filter events before passing them to ServerEventRaised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents.Managers;

internal class ProjectManagementManager
{
    /// <summary>
    ///     Автозапуск графика
    /// </summary>
    private static readonly Guid Autorun = new("1a44f616-a5fe-471c-aca3-d3875f124b54");

    private static readonly Guid StartDate = new("4fd8d58a-04ba-4e80-a240-12691e460b83");
    private static readonly Guid State = new("59dc0609-e4a8-4a40-8502-b03b94cc51b0");
    /// <summary>
    /// Set only when the group was found. Any of the three parameter ids stays -1 if GetParameters
    /// does not return that parameter, and lookups then compare against -1.
    /// </summary>
    private bool _initialized;

    private int _referenceId = -1;
    private int _autorunId = -1;
    private int _startDateId = -1;
    private int _stateId = -1;
    private Action _updateAction;
    private ServerEventsManager _serverEventsManager;

    public ProjectManagementManager(ServerEventsManager serverEventsManager, Action updateAction)
    {
        _serverEventsManager = serverEventsManager;
        _updateAction = updateAction;
        Initialize();
    }

    private void Initialize()
    {
        // The administrator session lives only for the duration of Initialize and is disposed on
        // return.
        using var clientData = ClientSessionData.CreateAdministratorSession(_serverEventsManager.Database);

        // получить группу Управление проектом
        var parameterGroupsGateway = new ParameterGroupsGateway(_serverEventsManager.Database, clientData);
        var reference = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ProjectManagement, true);
        if (reference is null)
        {
            // Nothing here retries the lookup, so an instance that returns at this point ignores
            // every event.
            return;
        }

        _referenceId = reference.Key.Id;

        var parameters = new ParametersGateway(_serverEventsManager.Database, clientData);
        // All three parameters are fetched in one call and mapped by Guid below, so the order of
        // the returned list does not matter.
        var list = parameters.GetParameters([Autorun, StartDate, State]);

        foreach (var parameter in list)
        {
            var guid = parameter.Key.Guid;
            if (guid == Autorun)
            {
                _autorunId = parameter.Key.Id;
            }
            else if (guid == StartDate)
            {
                _startDateId = parameter.Key.Id;
            }
            else if (guid == State)
            {
                _stateId = parameter.Key.Id;
            }
        }

        _initialized = true;
    }

    public bool ContainsHandler(int referenceId, ServerEventType eventType)
    {
        // HasFlag accepts a combined event type that carries either the Changed bit or the Created
        // bit.
        return _initialized
               && referenceId == _referenceId
               && (eventType.HasFlag(ServerEventType.Changed) || eventType.HasFlag(ServerEventType.Created));
    }

    public void ServerEventRaised(
        int referenceId,
        List<Parameter> parameters,
        ServerEventType serverEventType)
    {
        // Only an exact Deleted value is rejected here. A null parameter list is also treated as
        // nothing to do.
        if (!_initialized
            || referenceId != _referenceId
            || serverEventType == ServerEventType.Deleted
            || parameters is null)
        {
            return;
        }

        // Проверка "Автозапуск графика"
        var autoRunParameter = parameters.FirstOrDefault(p => p.ParameterId == _autorunId);
        // A missing or zero autorun value stops processing for both created and changed events.
        if (autoRunParameter is null
            || (int)autoRunParameter.Value == 0)
        {
            return;
        }

        // Состояние
        var stateParameter = parameters.FirstOrDefault(p => p.ParameterId == _stateId);
        // A nonzero state blocks the callback, but a state parameter absent from the event does
        // not. The cast requires Value to box an int, otherwise it throws InvalidCastException.
        if (stateParameter is not null
            && (int)stateParameter.Value != 0)
        {
            return;
        }

        // Дата - начало работ
        var startDateParameter = parameters.FirstOrDefault(p => p.ParameterId == _startDateId);
        // Example: at 10:00 a start of 11:30 returns here, while a start of 10:45 or any past date
        // proceeds. An absent start date also proceeds.
        if (startDateParameter is not null
            && (DateTime)startDateParameter.Value > DateTime.Now.AddHours(1))
        {
            return;
        }

        // The callback runs synchronously on the thread that raised the event.
        _updateAction.Invoke();
    }
}
