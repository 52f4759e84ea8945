/*
 * An object expression builder with the TechnologyDynamicObjectExpressionHeader text, chosen when
 * the first measure does not show full text.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    internal class SelroLiaCadObjectExpressionBuilder : SelroLiaCadObjectExpressionBuilderBase
    {
        protected override string ExpressionHeader => Texts.TechnologyDynamicObjectExpressionHeader;
    }
}
