/*
 * Holds a named column with a nullable decimal. A null is passed unchanged to
 * ConstructNullableDecimal, which receives both null and non-null values along with the database
 * and context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableDecimalValueField : ValueField
{
    public NullableDecimalValueField(string name, decimal? value) : base(name) => Value = value;

    public decimal? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableDecimal(database, context, Value);
}
