/*
 * Holds a named column with a nullable long. A null is passed unchanged to ConstructNullableLong
 * together with the database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class NullableLongValueField : ValueField
{
    public NullableLongValueField(string name, long? value) : base(name) => Value = value;

    public long? Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructNullableLong(database, context, Value);
}
