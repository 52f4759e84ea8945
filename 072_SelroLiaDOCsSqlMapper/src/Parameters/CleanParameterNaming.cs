/*
 * Names parameters p1, p2 and so on, but writes every one of them into the query text as a bare
 * question mark.
 */
namespace SelroLia.DOCs.SqlMapper.Parameters
{
    internal sealed class CleanParameterNaming : ParameterNaming
    {
        public CleanParameterNaming(string prefix) : base(prefix)
        {
        }

        /// <summary>
        /// Ignores the name, so placeholders in the query text are matched by position, not by
        /// name.
        /// </summary>
        public override string GetNameForQuery(string name)
        {
            return "?";
        }

        public static ParameterNaming Instance { get; } = new CleanParameterNaming("p");
    }
}
