/*
 * Supplies the PostgreSQL-specific value handling for the shared DatabaseValuesManager base:
 * literal strings, the minimum date, type names, sizes, escaping and parameter creation. Most of
 * it forwards to PostgreSqlExtensions. The class handles table-valued parameters itself: it reads
 * the first column of each row as an Int32, renders the list with PostgreSqlExtensions as an int
 * array or table, and substitutes that text, wrapped in parentheses, for the parameter name in the
 * query text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.PostgreSql;

namespace SelroLia.DOCs.Database.PostgreSQL;

internal sealed class PostgreSqlValuesManager : DatabaseValuesManager
{
    public const String PostgreSqlFalseString = "false";
    public const String PostgreSqlTrueString = "true";

    public PostgreSqlValuesManager(DatabaseGateway databaseGateway) : base(databaseGateway)
    {
    }

    public override DateTime MinDateTimeValue => PostgreSqlExtensions.MinDateTimeValue;

    public override String FalseValueString => PostgreSqlFalseString;

    public override String TrueValueString => PostgreSqlTrueString;

    public override String DbParameterNamePrefix => "@p";

    public override String ConvertDefaultValue(ParameterTypeId type, String defaultValue)
    {
        // Converts the default from its SQL Server form first, so the base conversion always
        // receives the PostgreSQL form.
        defaultValue = PostgreSqlExtensions.ConvertFromSqlServerDefaultValue(DatabaseGateway, type, defaultValue);

        return base.ConvertDefaultValue(type, defaultValue);
    }

    protected internal override DbParameter CreateParameter(String parameterName, ParameterTypeId type, Int32 maxSize, Object value, Boolean nullable, ParameterTypeId realType, Boolean encrypted, String typeName = "")
    {
        return PostgreSqlExtensions.CreateParameter(parameterName, type, maxSize, value, nullable, realType, encrypted);
    }

    public override EscapedValue Escape(Object value)
    {
        return PostgreSqlExtensions.Escape(value);
    }

    public override String GetDbType(ParameterTypeId type, Int32 size)
    {
        return PostgreSqlExtensions.GetDbType(type, size);
    }

    public override Int32 GetMaxSize(ParameterTypeId type)
    {
        return PostgreSqlExtensions.GetMaxSize(type);
    }

    public override ParameterTypeId GetValueParameterTypeID(Object value)
    {
        return PostgreSqlExtensions.GetValueParameterTypeID(value);
    }

    public override Boolean IsParameterRequired(ParameterTypeId type)
    {
        return PostgreSqlExtensions.IsParameterRequired(type);
    }

    /// <summary>
    /// asSelect picks the table rendering instead of the array rendering, and any parameter that is
    /// not table-valued yields an empty string.
    /// </summary>
    internal override String GetTableParameterAsString(DbParameter par, Boolean asSelect = false)
    {
        if (DbParameterHelper.IsTableParameter(par))
        {
            // The cast relies on the IsTableParameter check above. Only column 0 of each row is
            // read, as an Int32, so rows 3 and 5 give the list [3, 5].
            var dataTable = (DataTable)par.Value;
            var parameters = new List<Int32>(dataTable.Rows.Count);
            // An empty table skips the loop, and the empty list still goes to the formatter.
            if (dataTable.Rows.Count > 0)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                    parameters.Add(dataRow.GetInt32Value(0));
            }

            return !asSelect ? PostgreSqlExtensions.GetAsArray(parameters, "int") : PostgreSqlExtensions.GetAsTable(parameters, "int");
        }

        return String.Empty;
    }

    internal override String ObjectParameterToString(String query, DbParameter par, DbParameter cachedPar)
    {
        if (DbParameterHelper.IsTableParameter(par))
        {
            // The cached parameter's rows win over the current ones. Only whole occurrences of the
            // name are replaced, so "@p1" is not matched inside "@p10".
            var parametersString = String.Format("({0})", GetTableParameterAsString(cachedPar ?? par));

            // Regex.Escape keeps characters in the parameter name from acting as regex syntax.
            // Returning the text from a lambda inserts it literally, so a '$' in it is never read
            // as a group reference. For example, "id in @p1" becomes "id in (" plus the rendered
            // list plus ")".
            return Regex.Replace(query, Regex.Escape(par.ParameterName) + @"(?!\w)", m => parametersString);
        }

        // Parameters that are not table-valued leave the query text unchanged.
        return query;
    }
}
