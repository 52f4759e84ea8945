/*
 * Holds a named column with a float value and renders it via ParameterProcessing.ConstructFloat
 * with the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class FloatValueField : ValueField
{
    public FloatValueField(string name, float value) : base(name) => Value = value;

    public float Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructFloat(database, context, Value);
}
