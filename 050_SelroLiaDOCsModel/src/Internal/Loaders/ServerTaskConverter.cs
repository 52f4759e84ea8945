/*
 * Builds ServerTask objects from rows of a DynamicDataTable. The converter creates one
 * ServerTaskMapping per table and hands each row index, together with the mapping and the
 * connection, to the ServerTask constructor. ServerTaskMapping looks up fourteen named columns
 * once, freezes them, and exposes a typed getter per column that takes a row index. As a result,
 * ServerTask reads each field by row without repeating column name lookups.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed class ServerTaskConverter : DataTableConverter<ServerTask, ServerTaskMapping>
{
    public ServerTaskConverter(ServerConnection connection, CancellationToken token = default)
        : base(connection, token)
    {
    }

    /// <summary>
    /// Builds the column mapping for a table; the mapping is then shared by every row converted
    /// from that table.
    /// </summary>
    protected override ServerTaskMapping CreateMapping(DynamicDataTable table)
    {
        return new ServerTaskMapping(table);
    }

    /// <summary>
    /// The task receives the mapping and row instead of copied values, so its fields are read
    /// through the mapping's getters.
    /// </summary>
    protected override ServerTask CreateObject(ServerTaskMapping mappingTable, int row)
    {
        return new ServerTask(Connection, mappingTable, row);
    }
}

internal sealed class ServerTaskMapping
{
    private readonly FrozenDynamicDataColumn<int> _idColumn;
    private readonly FrozenDynamicDataColumn<Guid> _guidColumn;
    private readonly FrozenDynamicDataColumn<string> _nameColumn;
    private readonly FrozenDynamicDataColumn<string> _commentColumn;
    private readonly FrozenDynamicDataColumn<bool> _enabledColumn;
    private readonly FrozenDynamicDataColumn<int> _userIdColumn;
    private readonly FrozenDynamicDataColumn<string> _triggerTypeColumn;
    private readonly FrozenDynamicDataColumn<string> _triggerXmlColumn;
    private readonly FrozenDynamicDataColumn<string> _actionTypeColumn;
    private readonly FrozenDynamicDataColumn<string> _actionXmlColumn;
    private readonly FrozenDynamicDataColumn<DateTime?> _lastSuccessExecuteTimeColumn;
    private readonly FrozenDynamicDataColumn<DateTime?> _lastExecuteTimeColumn;
    private readonly FrozenDynamicDataColumn<string> _lastExecuteResultColumn;
    private readonly FrozenDynamicDataColumn<int> _executeCountColumn;

    /// <summary>
    /// Every column is found by name here, once per table. The names and the generic types must
    /// match the columns the server returns; for example, the nullable DateTime columns are read as
    /// DateTime?.
    /// </summary>
    public ServerTaskMapping(DynamicDataTable table)
    {
        _idColumn = table.Find<int>("PK").ToFrozen();
        _guidColumn = table.Find<Guid>("Guid").ToFrozen();
        _nameColumn = table.Find<string>("Name").ToFrozen();
        _commentColumn = table.Find<string>("Comment").ToFrozen();
        _enabledColumn = table.Find<bool>("Enabled").ToFrozen();
        _userIdColumn = table.Find<int>("UserID").ToFrozen();
        _triggerTypeColumn = table.Find<string>("TriggerType").ToFrozen();
        _triggerXmlColumn = table.Find<string>("TriggerXml").ToFrozen();
        _actionTypeColumn = table.Find<string>("ActionType").ToFrozen();
        _actionXmlColumn = table.Find<string>("ActionXml").ToFrozen();
        _lastSuccessExecuteTimeColumn = table.Find<DateTime?>("LastSuccessExecuteTime").ToFrozen();
        _lastExecuteTimeColumn = table.Find<DateTime?>("LastExecuteTime").ToFrozen();
        _lastExecuteResultColumn = table.Find<string>("LastExecuteResult").ToFrozen();
        _executeCountColumn = table.Find<int>("ExecuteCount").ToFrozen();
    }

    public int GetId(int row)
    {
        return _idColumn.GetValue(ref row);
    }

    public Guid GetGuid(int row)
    {
        return _guidColumn.GetValue(ref row);
    }

    public string? GetName(int row)
    {
        return _nameColumn.GetValue(ref row);
    }

    public string? GetComment(int row)
    {
        return _commentColumn.GetValue(ref row);
    }

    public bool GetEnabled(int row)
    {
        return _enabledColumn.GetValue(ref row);
    }

    public int GetUserId(int row)
    {
        return _userIdColumn.GetValue(ref row);
    }
        
    public string GetTriggerType(int row)
    {
        return _triggerTypeColumn.GetValue(ref row);
    }

    public string? GetTriggerXml(int row)
    {
        return _triggerXmlColumn.GetValue(ref row);
    }

    public string GetActionType(int row)
    {
        return _actionTypeColumn.GetValue(ref row);
    }

    public string? GetActionXml(int row)
    {
        return _actionXmlColumn.GetValue(ref row);
    }

    /// <summary>
    /// A null cell becomes DateTime.MinValue, so callers see MinValue rather than null and must
    /// test for it.
    /// </summary>
    public DateTime GetLastSuccessExecuteTime(int row)
    {
        var value = _lastSuccessExecuteTimeColumn.GetValue(ref row);
        return value ?? DateTime.MinValue;
    }

    /// <summary>
    /// Same null rule as the last successful execution time: a null cell returns DateTime.MinValue.
    /// </summary>
    public DateTime GetLastExecuteTime(int row)
    {
        var value = _lastExecuteTimeColumn.GetValue(ref row);
        return value ?? DateTime.MinValue;
    }

    public string? GetLastExecuteResult(int row)
    {
        return _lastExecuteResultColumn.GetValue(ref row);
    }

    /// <summary>
    /// Read as a plain int with no null handling, unlike the two time columns.
    /// </summary>
    public int GetExecuteCount(int row)
    {
        return _executeCountColumn.GetValue(ref row);
    }
}
