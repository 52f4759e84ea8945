/*
 * Three string constants whose values equal their member names: Classes, Parameters and
 * ParameterValues.
 */
namespace SelroLia.DOCs.Data.Structure
{
    public static class SystemSequences
    {
        public const string Classes = "Classes";
        public const string Parameters = "Parameters";
        public const string ParameterValues = "ParameterValues";
    }
}
