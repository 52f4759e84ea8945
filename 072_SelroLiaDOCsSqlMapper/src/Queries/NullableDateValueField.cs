/*
 * Holds a named column with a nullable DateTime rendered by ConstructNullableDate. The date
 * variant comes only from this call, since the stored type matches the time and date-time fields.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableDateValueField : ValueField
{
    public NullableDateValueField(string name, DateTime? value) : base(name) => Value = value;

    public DateTime? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableDate(database, context, Value);
}
