/*
 * Renumbers the Order column of one parameter's list values so they run consecutively from 0 while
 * keeping their current relative order, with ties broken by Name and then Value. The table name is
 * passed in, so the same query works on any table with the ParameterListValues columns. Every
 * dialect ranks the rows with ROW_NUMBER in a subquery limited to the parameter, matches rows back
 * by Guid and stores the rank minus one. Example: orders 5, 5, 9 with names B, A, C become A=0,
 * B=1, C=2.
 */
using System.Text;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Queries.ParameterListValues
{
    internal class NormalizeListValueOrdersQuery : Query
    {
        private readonly string _table;

        public NormalizeListValueOrdersQuery(string table, int parameterId, DatabaseGateway database) : base(database)
        {
            ParameterId = parameterId;
            _table = table;
        }

        /// <summary>
        /// The id is written into the SQL text as a number rather than bound as a parameter.
        /// </summary>
        public int ParameterId { get; set; }

        public override string ShortDescription => $"NORMALIZE LIST VALUE ORDERS (ParameterID = {ParameterId})";

        public override void GetSqlText(StringBuilder builder)
        {
            // In the SQL Server form, the derived table val holds each row's Guid and rank, and
            // UPDATE ... FROM joins it back to the target table by Guid.
            builder.AppendFormat(
                @"UPDATE {0} SET {1} = [val].[RowNumber] - 1
	FROM (
		SELECT {2}, ROW_NUMBER() OVER (ORDER BY {1} ASC, {5} ASC, {6} ASC) AS [RowNumber] 
		FROM {0} WHERE {3} = {4}
	) AS [val]
WHERE {0}.{2} = val.{2}",
                Table(_table),
                Field(Fields.ParameterListValues.Order),
                Field(Fields.ParameterListValues.Guid),
                Field(Fields.ParameterListValues.ParameterID),
                ParameterId,
                Field(Fields.ParameterListValues.Name),
                Field(Fields.ParameterListValues.Value));
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendFormat(
                @"UPDATE {0} SET {1} = val.RowNumber - 1
                   FROM (SELECT {2}, 
                                ROW_NUMBER() OVER (ORDER BY {1} ASC, {5} ASC, {6} ASC) AS RowNumber
                          FROM {0} WHERE {3} = {4}) AS val
                   WHERE {0}.{2} = val.{2}",
                Table(_table),
                Field(Fields.ParameterListValues.Order),
                Field(Fields.ParameterListValues.Guid),
                Field(Fields.ParameterListValues.ParameterID),
                ParameterId,
                Field(Fields.ParameterListValues.Name),
                Field(Fields.ParameterListValues.Value));
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // The Oracle form uses a correlated subquery per row, and the outer WHERE limits the
            // update to the parameter's rows so other parameters keep their order. Value is
            // converted from BLOB to text so it can take part in the ORDER BY.
            builder.AppendFormat(
                @"UPDATE {0} plv SET {1} = (
    SELECT ""ROWNUMBER""
    FROM
    (SELECT ROW_NUMBER() OVER (ORDER BY {1} ASC, {5} ASC, {6} ASC) AS ""ROWNUMBER"", {2}
    FROM {0}
    WHERE {3} = {4}) val
    WHERE plv.{2} = val.{2}) - 1
    WHERE plv.{3} = {4}",
                Table(_table),
                Field(Fields.ParameterListValues.Order),
                Field(Fields.ParameterListValues.Guid),
                Field(Fields.ParameterListValues.ParameterID),
                ParameterId,
                Field(Fields.ParameterListValues.Name),
                SysFunc.GetTextFromBlob(Field(Fields.ParameterListValues.Value)));
        }
    }
}
