/*
 * Holds a named column with a nullable DateTime rendered by ConstructNullableTime. The time
 * variant comes only from this call, since the stored type matches the date and date-time fields.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableTimeValueField : ValueField
{
    public NullableTimeValueField(string name, DateTime? value) : base(name) => Value = value;

    public DateTime? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableTime(database, context, Value);
}
