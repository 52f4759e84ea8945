/*
 * Holds a named column with a nullable Guid. A null is passed unchanged to ConstructNullableGuid,
 * which receives both null and non-null values along with the database and context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableGuidValueField : ValueField
{
    public NullableGuidValueField(string name, Guid? value) : base(name) => Value = value;

    public Guid? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableGuid(database, context, Value);
}
