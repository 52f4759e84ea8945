/*
 * Holds a named column with a byte array value and renders it through
 * ParameterProcessing.ConstructByteArray, passing the target database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class ByteArrayValueField : ValueField
{
    public ByteArrayValueField(string name, byte[] value) : base(name) => Value = value;

    public byte[] Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructByteArray(database, context, Value);
}
