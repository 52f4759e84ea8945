/*
 * Holds a named column with an int value and renders it via ParameterProcessing.ConstructInt with
 * the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class IntValueField : ValueField
{
    public IntValueField(string name, int value) : base(name) => Value = value;

    public int Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructInt(database, context, Value);
}
