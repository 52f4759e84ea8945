/*
 * Turns CAD measures, model object strings and a source string into one expression string.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Model.Technology.CadExpressions.Builders
{
	public interface ICadExpressionBuilder
	{
		string BuildExpression(
			IList<CadMeasure> parameters,
			IList<string> modelObjectsStrings,
			string source
		);
	}
}
