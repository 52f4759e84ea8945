/*
 * Holds a named column with a nullable int. A null is passed unchanged to ConstructNullableInt
 * together with the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableIntValueField : ValueField
{
    public NullableIntValueField(string name, int? value) : base(name) => Value = value;

    public int? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableInt(database, context, Value);
}
