/*
 * Holds a named column with a DateTime value. Calling ConstructDateTime is what sets it apart from
 * the date-only and time-only fields, which store the same type.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class DateTimeValueField : ValueField
{
    public DateTimeValueField(string name, DateTime value) : base(name) => Value = value;

    public DateTime Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructDateTime(database, context, Value);
}
