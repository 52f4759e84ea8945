/*
 * Exposes one shared naming whose parameter names run :p1, :p2 and so on.
 */
namespace SelroLia.DOCs.SqlMapper.Parameters
{
    internal static class ColonParameterNaming
    {
        public static ParameterNaming Instance { get; } = new ParameterNaming(":p");
    }
}
