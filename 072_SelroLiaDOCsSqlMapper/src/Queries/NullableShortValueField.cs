/*
 * Holds a named column with a nullable short. A null is passed unchanged to ConstructNullableShort
 * together with the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableShortValueField : ValueField
{
    public NullableShortValueField(string name, short? value) : base(name) => Value = value;

    public short? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableShort(database, context, Value);
}
