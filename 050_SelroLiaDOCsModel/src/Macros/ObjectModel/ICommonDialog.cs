/*
 * Base contract for macro file and folder dialogs: caption, initial directory, and a Show that
 * returns a bool.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ICommonDialog
	{
		#region Свойства
		string Caption { get; set; }

		string InitialDirectory { get; set; }
		#endregion Свойства

		#region Методы
		bool Show();
		#endregion Методы
	}
}
