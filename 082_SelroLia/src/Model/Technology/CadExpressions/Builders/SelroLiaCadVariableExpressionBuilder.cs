/*
 * Formats a variable reference as Key["name","source"], or returns an empty string when either
 * part is null or empty.
 */
namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    public class SelroLiaCadVariableExpressionBuilder : ICadVariableExpressionBuilder
    {
        private const string Key = "Перем";

        public string BuildExpression(string variableName, string source)
        {
            // For example, ("x","") returns an empty string.
            if (string.IsNullOrEmpty(variableName) || string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            return $"{Key}[\"{variableName}\",\"{source}\"]";
        }
    }
}
