/*
 * Holds a named column with a double value and renders it via ParameterProcessing.ConstructDouble
 * with the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class DoubleValueField : ValueField
{
    public DoubleValueField(string name, double value) : base(name) => Value = value;

    public double Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructDouble(database, context, Value);
}
