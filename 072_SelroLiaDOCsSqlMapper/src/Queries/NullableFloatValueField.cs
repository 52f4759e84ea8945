/*
 * Holds a named column with a nullable float. A null is passed unchanged to ConstructNullableFloat
 * together with the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableFloatValueField : ValueField
{
    public NullableFloatValueField(string name, float? value) : base(name) => Value = value;

    public float? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableFloat(database, context, Value);
}
