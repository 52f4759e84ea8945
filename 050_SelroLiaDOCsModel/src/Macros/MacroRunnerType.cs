/*
 * Internal runner kinds: Text is 0 and Flowchart is 1.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros
{
	enum MacroRunnerType
	{
		Text,
		Flowchart
	}
}
