/*
 * Supplies the English keywords CurrentObject, LinkedObject and Parameter for the model formula
 * language.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class ModelEnCodeLanguage : ModelCodeLanguage
	{
		public override Language Language { get { return Language.EN; } }

		public override string CurrentObject => "CurrentObject";

		public override string LinkedObject => "LinkedObject";

		public override string Parameter => "Parameter";

	}
}
