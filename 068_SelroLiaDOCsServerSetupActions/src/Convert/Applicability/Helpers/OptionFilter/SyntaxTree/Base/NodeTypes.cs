/*
 * Lists the four kinds of node in an option-filter syntax tree: Or, And, Not and Variable.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Helpers.OptionFilter.SyntaxTree.Base
{
    internal enum NodeTypes
    {
        Or,
        And,
        Not,
        Variable
    }
}
