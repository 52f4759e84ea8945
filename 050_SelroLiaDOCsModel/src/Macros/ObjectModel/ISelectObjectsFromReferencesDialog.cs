/*
 * Base selection dialog with settable selected objects, read-only selected hierarchy links, a
 * caption, and a Show that returns a bool.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ISelectObjectsFromReferencesDialog
	{
		#region Свойства
		ReferenceObject[] SelectedObjects { get; set; }

		ComplexHierarchyLink[] SelectedHierarchyLinks { get; }

		string Caption { get; set; }

		#endregion Свойства

		#region Методы
		bool Show();
		#endregion Методы
	}
}
