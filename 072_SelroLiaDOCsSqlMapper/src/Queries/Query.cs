using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.CompilerServices;

using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries;

/// <summary>
/// Представляет запрос
/// </summary>
public abstract class Query
{
    private static readonly string[] _forbiddenQueryNameStrings = new[] { "/*", "*/", "--" };

    private Dictionary<QueryParameter, object> _parameters;
    private Query _owner;

    /// <summary>
    /// Создание нового экземпляра класса
    /// </summary>
    /// <param name="database">База данных</param>
    /// <param name="owner">Владелец запроса</param>
    protected Query(Database database, Query owner = null)
    {
        Database = database ?? throw new ArgumentNullException(nameof(database));
        _owner = owner;
    }

    /// <summary>
    /// Получить базу данных
    /// </summary>
    public Database Database { get; }

    /// <summary>
    /// Получить или задать владельца запроса
    /// </summary>
    public Query Owner
    {
        get => _owner;
        internal set
        {
            // The owner can be set only once. A non-null owner passed to the constructor also
            // blocks this setter. Assigning null while unset leaves the owner unset.
            if(_owner != null)
                throw new InvalidOperationException("Owner is alreary set");
            _owner = value;
        }
    }

    /// <summary>
    /// Получить или задать использование параметров
    /// </summary>
    public bool UseParameters { get; set; } = true;

    /// <summary>
    /// Получить текст запроса без значений параметров
    /// </summary>
    public string SqlText => GetPlainSql();

    /// <summary>
    /// Получить или задать имя запроса
    /// </summary>
    public string QueryName
    {
        get => GetParameter<string>(QueryParameter.QueryName);
        // A name containing a forbidden fragment is stored as null, which clears any earlier name
        // instead of throwing. For example, "load -- x" removes the name. An empty string is kept.
        set => SetParameter(QueryParameter.QueryName, value == null || !_forbiddenQueryNameStrings.Any(value.Contains) ? value : null);
    }

    /// <summary>
    /// Получить или задать режим создания исключений при возникновении ошибки чтения объекта из <see cref="DataRow"/>
    /// </summary>
    public bool ReadRowErrors
    {
        get => GetParameter<bool>(QueryParameter.ReadRowErrors);
        set => SetParameter(QueryParameter.ReadRowErrors, value);
    }

    /// <summary>
    /// Получить описание запроса
    /// </summary>
    public abstract string Description { get; }

    /// <summary>
    /// Получает SQL-текст запроса с отображенными значениями параметров запроса
    /// </summary>
    public (string sqlText, SqlContext context) BuildSql()
    {
        var builder = CacheStringBuilder.GetBuilder();
        // This context follows UseParameters. BuildPlainSql always passes false instead.
        var context = new SqlContext(this, UseParameters);
        BuildSql(builder, context);
        return (CacheStringBuilder.GetString(builder), context);
    }

    /// <summary>
    /// Получить SQL-текст запроса 
    /// </summary>
    public override string ToString() => GetPlainSql();

    /// <summary>
    /// An absent parameter yields default(T), so a missing name reads as null and a missing
    /// ReadRowErrors reads as false. A stored value of another type makes the cast throw.
    /// </summary>
    internal T GetParameter<T>(QueryParameter parameter) => _parameters?.TryGetValue(parameter, out var value) == true ? (T)value : default;

    internal bool TryGetParameter<T>(QueryParameter parameter, out T value)
    {
        if(_parameters?.TryGetValue(parameter, out var v) == true)
        {
            value = (T)v;
            return true;
        }
        value = default;
        return false;
    }

    internal void SetParameter<T>(QueryParameter parameter, T value)
    {
        // Default values are never stored. Setting false or null removes the entry, and the
        // dictionary is dropped when it becomes empty.
        if(!object.Equals(value, default(T)))
            (_parameters ??= new())[parameter] = value;
        else if(_parameters != null)
        {
            _ = _parameters.Remove(parameter);
            if(_parameters.Count == 0)
                _parameters = null;
        }
    }

    /// <summary>
    /// Добавить имя запроса в текст запроса
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected void AppendQueryName(StringBuilder builder)
    {
        // The header is written only when a name is set and the database supports comments.
        // Otherwise it is omitted without error.
        if(TryGetParameter<string>(QueryParameter.QueryName, out var queryName) && Database.Details.SupportComments)
            _ = builder.Append("/* ").Append(queryName).Append(" */\r\n");
    }

    internal abstract void BuildSql(StringBuilder builder, SqlContext context);

    protected string BuildPlainSql()
    {
        var builder = CacheStringBuilder.GetBuilder();
        BuildSql(builder, new SqlContext(this, false));
        return CacheStringBuilder.GetString(builder);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private string GetPlainSql()
    {
        // Build failures come back as exception text, so SqlText and ToString never throw.
        try
        {
            return BuildPlainSql();
        }
        catch(Exception ex)
        {
            return ExceptionHelper.ExceptionToString(ex, null, null, true, true, true);
        }
    }
}
