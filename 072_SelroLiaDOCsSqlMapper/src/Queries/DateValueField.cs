/*
 * Holds a named column with a DateTime value rendered by ConstructDate, so its SQL text comes from
 * the date variant rather than the date-time one.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class DateValueField : ValueField
{
    public DateValueField(string name, DateTime value) : base(name) => Value = value;

    public DateTime Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructDate(database, context, Value);
}
