/*
 * Selects objects from one reference, given as ReferenceInfo or Reference; both are read-only
 * here. Options cover multiple or checkbox selection, the toolbar, filter, focused and root
 * object, view, catalog and folder names, and prototype mode.
 */
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public interface ISelectObjectDialog : ISelectObjectsFromReferencesDialog
    {
        #region Свойства
        ReferenceInfo ReferenceInfo { get; }

		Reference Reference { get; }

		bool MultipleSelect { get; set; }

		bool ShowToolbar { get; set; }

		Filter Filter { get; set; }

		ReferenceObject FocusedObject { get; set; }

		bool CheckboxSelection { get; set; }

		bool CheckboxesAutoSelection { get; set; }

		ReferenceObject RootObject { get; set; }

		string View { get; set; }

		string Catalog { get; set; }

		string CatalogFolder { get; set; }

		bool PrototypeMode { get; set; }

		#endregion Свойства
	}
}
