/*
 * Supplies the Russian keywords for the current object, a linked object and a parameter in the
 * model formula language.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class ModelRuCodeLanguage : ModelCodeLanguage
	{
		public override Language Language { get { return Language.RU; } }

		public override string CurrentObject => "ТекущийОбъект";

		public override string LinkedObject => "СвязанныйОбъект";

		public override string Parameter => "Параметр";

	}
}
