/*
 * Actions on a hierarchy link in flowcharts: ParentObject (0), ChildObject (1) and Changing (2).
 * Each attribute repeats the member name as both its English and its Russian label.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для иерархической связи.
	/// </summary>
	public enum HierarchyLinkActionType
	{
		#region ParentObject
		[CodeDefaultInfoAttribute(Language.EN, @"ParentObject", Language.RU, @"ParentObject")]
		ParentObject,
		#endregion

		#region ChildObject

		[CodeDefaultInfoAttribute(Language.EN, @"ChildObject", Language.RU, @"ChildObject")]
		ChildObject,
		#endregion

		#region Changing

		[CodeDefaultInfoAttribute(Language.EN, @"Changing", Language.RU, @"Changing")]
		Changing
		#endregion
	}
}
