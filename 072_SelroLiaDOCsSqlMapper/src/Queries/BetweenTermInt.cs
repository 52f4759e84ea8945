namespace SelroLia.DOCs.SqlMapper.Queries;

using SelroLia.DOCs.SqlMapper.Databases;

/// <summary>
/// Both bounds go through ConstructInt separately. Their order is not checked, so BeginValue
/// greater than EndValue is passed through unchanged.
/// </summary>
internal sealed class BetweenTermInt : BetweenTerm
{
    public BetweenTermInt(Query owner, string field, int beginValue, int endValue) : base(owner, field)
    {
        BeginValue = beginValue;
        EndValue = endValue;
    }

    public int BeginValue { get; }
    public int EndValue { get; }

    protected override string GetBeginValue(SqlContext context) => Parameters.ParameterProcessing.ConstructInt(Database, context, BeginValue);
    protected override string GetEndValue(SqlContext context) => Parameters.ParameterProcessing.ConstructInt(Database, context, EndValue);
}
