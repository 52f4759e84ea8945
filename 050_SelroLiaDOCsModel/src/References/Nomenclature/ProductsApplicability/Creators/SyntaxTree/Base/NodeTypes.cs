/*
 * Node kinds of a boolean syntax tree: Or, And, Not and variable leaves.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base
{
    internal enum NodeTypes
    {
        Or, 
        And, 
        Not, 
        Variable
    }
}
