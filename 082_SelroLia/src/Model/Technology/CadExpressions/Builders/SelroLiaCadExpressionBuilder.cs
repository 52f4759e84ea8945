/*
 * Picks a concrete builder on each call from the inputs and delegates the whole expression to it.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    /// <summary>
    /// Строитель выражения для объекта чертежа
    /// </summary>
    public class SelroLiaCadExpressionBuilder
        : ICadExpressionBuilder
    {
        /// <inheritdoc />
        public string BuildExpression(
            IList<CadMeasure> values,
            IList<string> modelObjectsStrings,
            string source
        )
        {
            // With no measures there is no expression; this guard also keeps the values[0] check
            // below from throwing.
            if (values.Count == 0)
            {
                return string.Empty;
            }
            ICadExpressionBuilder builder;
            // Several model objects take the relations form. With one or none, the first measure's
            // ShowFullText picks between the two single-object headers.
            if (modelObjectsStrings.Count > 1)
            {
                builder = new SelroLiaCadObjectsRelationsExpressionBuilder();
            }
            else if (values[0].ShowFullText)
            {
                builder = new SelroLiaCadDimensionExpressionBuilder();
            }
            else
            {
                builder = new SelroLiaCadObjectExpressionBuilder();
            }
            return builder.BuildExpression(values, modelObjectsStrings, source);
        }
    }
}
