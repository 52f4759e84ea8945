/*
 * Holds a named column with a Guid value and renders it via ParameterProcessing.ConstructGuid with
 * the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class GuidValueField : ValueField
{
    public GuidValueField(string name, Guid value) : base(name) => Value = value;

    public Guid Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructGuid(database, context, Value);
}
