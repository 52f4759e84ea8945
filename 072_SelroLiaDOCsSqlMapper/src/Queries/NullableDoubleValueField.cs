/*
 * Holds a named column with a nullable double. A null is passed unchanged to
 * ConstructNullableDouble together with the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableDoubleValueField : ValueField
{
    public NullableDoubleValueField(string name, double? value) : base(name) => Value = value;

    public double? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableDouble(database, context, Value);
}
