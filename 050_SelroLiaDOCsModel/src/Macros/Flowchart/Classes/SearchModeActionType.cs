/*
 * Chooses whether a flowchart search mode works on Objects (0) or Prototypes (1). The labels equal
 * the member names in both languages.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для объекта режима поиска.
	/// </summary>
	public enum SearchModeActionType
	{
		#region Objects
		[CodeDefaultInfoAttribute(Language.EN, @"Objects", Language.RU, @"Objects")]
		Objects,
		#endregion

		#region Prototypes
		[CodeDefaultInfoAttribute(Language.EN, @"Prototypes", Language.RU, @"Prototypes")]
		Prototypes,
		#endregion
	}
}
