/*
 * Builds a relation expression over several model objects. It writes the header, then, inside
 * brackets, the escaped object strings joined by "$", followed by the first measure's name and the
 * source, each quoted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
    internal class SelroLiaCadObjectsRelationsExpressionBuilder : SelroLiaCadObjectExpressionBuilderBase
    {
        protected override string ExpressionHeader => Texts.TechnologyMeasureExpressionHeader;

        public override string BuildExpression(
            IList<CadMeasure> values,
            IList<string> modelObjectsStrings,
            string source
        )
        {
            StringBuilder sb = new StringBuilder();
            string delimiter = "$";
            sb.AppendFormat(
                "{0}[\"",
                ExpressionHeader
            );
            for (int i = 0; i < modelObjectsStrings.Count; ++i)
            {
                // The delimiter is cleared before the last object so none trails; objects A and B,
                // measure D and source S give H["A$B","D","S"].
                if (i == modelObjectsStrings.Count - 1)
                {
                    delimiter = string.Empty;
                }
                string rightString = NormalizeModelName(modelObjectsStrings[i]);
                sb.AppendFormat(
                    "{0}{1}",
                    rightString,
                    delimiter
                );
            }
            // Unlike the single-object form, the measure name goes inside the brackets rather than
            // after them.
            sb.AppendFormat(
                "\",\"{0}\"",
                values.First().Name
            );
            sb.AppendFormat(
                ",\"{0}\"]",
                source
            );

            return sb.ToString();
        }
    }
}
