/*
 * Holds a named column with a short value and renders it via ParameterProcessing.ConstructShort
 * with the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class ShortValueField : ValueField
{
    public ShortValueField(string name, short value) : base(name) => Value = value;

    public short Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructShort(database, context, Value);
}
