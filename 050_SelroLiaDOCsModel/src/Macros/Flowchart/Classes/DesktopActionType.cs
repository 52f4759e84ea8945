/*
 * Actions a flowchart can apply to a reference object's check-out state, restore, or recycle bin.
 * Every member's attribute gives the member name as both its English and its Russian label.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для объекта справочника.
	/// </summary>
	public enum DesktopActionType
	{
		#region CheckOut
		/// <summary>
		/// Values are implicit from zero, CheckOut 0 through ClearRecycleBin 4, so inserting a
		/// member renumbers the members after it.
		/// </summary>
		[CodeDefaultInfoAttribute(Language.EN, @"CheckOut", Language.RU, @"CheckOut")]
		CheckOut,
		#endregion

		#region CheckIn
		[CodeDefaultInfoAttribute(Language.EN, @"CheckIn", Language.RU, @"CheckIn")]
		CheckIn,
		#endregion

		#region UndoCheckOut
		[CodeDefaultInfoAttribute(Language.EN, @"UndoCheckOut", Language.RU, @"UndoCheckOut")]
		UndoCheckOut,
		#endregion

		#region Restore
		[CodeDefaultInfoAttribute(Language.EN, @"Restore", Language.RU, @"Restore")]
		Restore,
		#endregion

		#region ClearRecycleBin
		[CodeDefaultInfoAttribute(Language.EN, @"ClearRecycleBin", Language.RU, @"ClearRecycleBin")]
		ClearRecycleBin
		#endregion
	}
}
