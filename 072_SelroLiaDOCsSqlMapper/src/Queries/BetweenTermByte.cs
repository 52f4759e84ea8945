/*
 * Byte-valued BETWEEN term that keeps both bounds as bytes and hands their SQL text to the
 * BetweenTerm base through two overrides. Each override renders its bound with
 * ParameterProcessing.ConstructByte, using the term's database and the current SQL context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

internal sealed class BetweenTermByte : BetweenTerm
{
    public BetweenTermByte(Query owner, string field, byte beginValue, byte endValue) : base(owner, field)
    {
        BeginValue = beginValue;
        EndValue = endValue;
    }

    public byte BeginValue { get; }
    public byte EndValue { get; }

    protected override string GetBeginValue(SqlContext context) => Parameters.ParameterProcessing.ConstructByte(Database, context, BeginValue);
    protected override string GetEndValue(SqlContext context) => Parameters.ParameterProcessing.ConstructByte(Database, context, EndValue);
}
