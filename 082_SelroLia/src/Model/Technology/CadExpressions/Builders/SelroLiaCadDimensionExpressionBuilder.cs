/*
 * An object expression builder with the TechnologyObjectExpressionHeader text; the base class
 * assembles the expression itself.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    internal class SelroLiaCadDimensionExpressionBuilder : SelroLiaCadObjectExpressionBuilderBase
    {
        protected override string ExpressionHeader => Texts.TechnologyObjectExpressionHeader;
    }
}
