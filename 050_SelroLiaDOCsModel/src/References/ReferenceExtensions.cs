using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Методы расширения справочника.
	/// </summary>
	public static partial class ReferenceExtensions
	{
		/// <summary>
		/// Возвращает справочник "Номенклатура" подключения справочника: сам справочник, если он и есть номенклатура,
		/// иначе новый экземпляр с теми же настройками конфигурации.
		/// </summary>
		/// <returns>Справочник номенклатуры или <c>null</c>, если его нет в каталоге подключения.</returns>
		[Obsolete("Use direct link to reference if exists")]
		public static NomenclatureReference GetNomenclatureReference(this Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			if (reference is NomenclatureReference nomenclatureReference)
				return nomenclatureReference;

			nomenclatureReference = reference.Connection.ReferenceCatalog.Find(SystemParameterGroups.Nomenclature)?.CreateReference() as NomenclatureReference;
			if (nomenclatureReference != null)
				nomenclatureReference.ConfigurationSettings = reference.ConfigurationSettings;

			return nomenclatureReference;
		}
	}
}
