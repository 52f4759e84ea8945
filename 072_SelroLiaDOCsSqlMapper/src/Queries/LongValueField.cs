/*
 * Holds a named column with a long value and renders it via ParameterProcessing.ConstructLong with
 * the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class LongValueField : ValueField
{
    public LongValueField(string name, long value) : base(name) => Value = value;

    public long Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructLong(database, context, Value);
}
