using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
	internal abstract class SelroLiaCadObjectExpressionBuilderBase : ICadExpressionBuilder
	{
		protected abstract string ExpressionHeader { get; }

		public virtual string BuildExpression(
			IList<CadMeasure> values,
			IList<string> modelObjectsStrings,
			string source
		)
		{
			// Only the first measure and first model object are used; both lists must be
			// non-empty.
			var value = values.First();
			var modelObjectString = modelObjectsStrings.First();
			modelObjectString = NormalizeModelName(modelObjectString);
			// For header H, object a\b, source S and measure L the result is H["a\\b","S"].L.
			return $"{ExpressionHeader}[\"{modelObjectString}\",\"{source}\"].{value.Name}";
		}

		/// <summary>
		/// Doubles each lone backslash and copies doubled ones unchanged, so a\b becomes a\\b while
		/// a\\b stays a\\b.
		/// </summary>
		protected string NormalizeModelName(string modelObjectString)
		{
			StringBuilder modelNameBuilder = new StringBuilder();
			for (int i = 0; i < modelObjectString.Length; ++i)
			{
				if (modelObjectString[i] != '\\')
				{
					modelNameBuilder.Append(modelObjectString[i]);
				}
				else if (i > 0)
				{
					// Only the first backslash of a run writes a pair and the rest are skipped,
					// so a pair stays a pair; a run of three also becomes two.
					if (modelObjectString[i - 1] != '\\')
					{
						modelNameBuilder.Append("\\\\");
					}
				}
				else if (i == 0)
				{
					modelNameBuilder.Append("\\\\");
				}
			}
			return modelNameBuilder.ToString();
		}
	}
}
