/*
 * String keys for a condition's filter string and expression string.
 */
namespace SelroLia.DOCs.Model.References.Procedures
{
    public static class ConditionFilterKeys
    {
        public static readonly string Filter = "FilterString";
        public static readonly string Expression = "ExpressionString";
    }
}
