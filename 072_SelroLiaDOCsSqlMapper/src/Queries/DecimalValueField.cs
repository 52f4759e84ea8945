/*
 * Holds a named column with a decimal value and renders it via
 * ParameterProcessing.ConstructDecimal with the given database and SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class DecimalValueField : ValueField
{
    public DecimalValueField(string name, decimal value) : base(name) => Value = value;

    public decimal Value { get; }

    internal override string GetEscapedString(Database database, SqlContext context) => Parameters.ParameterProcessing.ConstructDecimal(database, context, Value);
}
