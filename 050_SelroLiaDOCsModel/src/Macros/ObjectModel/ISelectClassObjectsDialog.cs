/*
 * Class selection dialog with settable selected and allowed classes, a caption, abstract-class and
 * checkbox options, and a Show that returns a bool.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ISelectClassObjectsDialog
	{
		#region Свойства

		ClassObject[] SelectedClassObjects { get; set; }

		ClassObject[] AllowedClassObjects { get; set; }
		
		string Caption { get; set; }

		bool SelectAbstractClasses { get; set; }

		bool CheckboxSelection { get; set; }

		bool CheckboxesAutoSelection { get; set; }

		#endregion Свойства

		#region Методы

		bool Show();

		#endregion Методы
	}
}
