/*
 * Builds an expression string from a variable name and a source.
 */
namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    public interface ICadVariableExpressionBuilder
    {
        string BuildExpression(
            string variableName,
            string source
        );
    }
}
