/*
 * Turns a general ObjectAccessor into the Russian-named Параметр type, which the CreateParameter
 * methods for technological processes and steps pass as the prototype to СоздатьПараметр.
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
	/// Класс, расширяющий функциональность типа <see cref="Параметр"/> дополнительными методами.
	/// </summary>
	internal static class TechnologicalParameterAccessorExtensions
	{
		/// <summary>
		/// Tries two routes in order: the object as it stands if it already is a Параметр, then an
		/// explicit conversion through Объект; anything else, including null, gives null.
		/// </summary>
		public static Параметр CastToRu(SelroLia.DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject)
		{
			var parameter = referenceObject as Параметр;
			if (parameter != null)
				return parameter;

			if (referenceObject as SelroLia.DOCs.Model.Macros.ObjectModel.Объект != null)
				return (Параметр)(SelroLia.DOCs.Model.Macros.ObjectModel.Объект)referenceObject;

			// Reached for null input and for objects that are neither Параметр nor Объект, so
			// СоздатьПараметр can be handed a null prototype.
			return null;
		}
	}
}
