/*
 * Gives technological equipment accessors a method that returns the catalogue classifier, by
 * converting the accessor to the Russian-named Оснащение type and reading its ТипОснащенияКаталога
 * property.
 */
namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
	using SelroLia.DOCs.Model;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Macros.ObjectModel;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Schemes.Attributes;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
	using SelroLia.DOCs.Model.Permissions;
	using SelroLia.DOCs.Model.Recognition;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Categories;
	using SelroLia.DOCs.Model.References.Documents;
	using SelroLia.DOCs.Model.References.Files;
	using SelroLia.DOCs.Model.References.Fragments;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.Optimization;
	using SelroLia.DOCs.Model.References.PDM;
	using SelroLia.DOCs.Model.References.Sketches;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.References.UserTables;
	using SelroLia.DOCs.Model.References.Variants;
	using SelroLia.DOCs.Model.References.Works;
	using SelroLia.DOCs.Model.Search;

	/// <summary>
	/// Класс, расширяющий функциональность типа <see cref="Оснащение"/> дополнительными методами.
	/// </summary>
	internal static class TechnologicalEquipmentAccessorExtensions
	{
		/// <summary>
		/// Возвращает классификатор.
		/// </summary>
		/// <returns>Классификатор.</returns>
		public static ObjectAccessor GetCatalogueEquipmentClass(this TechnologicalEquipmentAccessor technologicalObject)
		{
			// AccessorManager.Culture is read at the start of the method, the same first step
			// taken by every accessor extension method in these classes.
			var context = AccessorManager.Culture;

			// The accessor passed in must be convertible to Оснащение by this explicit cast; the
			// returned ObjectAccessor is whatever ТипОснащенияКаталога holds, with no further
			// checks or wrapping.
			return ((Оснащение)technologicalObject).ТипОснащенияКаталога;
		}
	}
}
