/*
 * Holds a named column with a nullable DateTime. A null is passed unchanged to
 * ConstructNullableDateTime, which receives both null and non-null values along with the database
 * and context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableDateTimeValueField : ValueField
{
    public NullableDateTimeValueField(string name, DateTime? value) : base(name) => Value = value;

    public DateTime? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableDateTime(database, context, Value);
}
