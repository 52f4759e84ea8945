using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	/// <summary>
	/// Заменитель объекта номенклатуры: аналог или эквивалент. Создает подключения, которыми заменяется подключение
	/// заменяемого объекта.
	/// </summary>
	public abstract class NomenclatureSubstituteReferenceObject : SpecialReferenceObject<NomenclatureSubstitutesReference>
	{
		internal NomenclatureSubstituteReferenceObject(NomenclatureSubstitutesReference reference)
			: base(reference)
		{
		}

		public new NomenclatureSubstitutesType Class => (NomenclatureSubstitutesType)base.Class;

		/// <summary>
		/// Создает (не сохраняя) подключения заменителя к родительскому объекту.
		/// </summary>
		/// <param name="parentObject">Родительский объект заменяемого подключения.</param>
		/// <param name="amount">Количество в заменяемом подключении.</param>
		public abstract IEnumerable<NomenclatureHierarchyLink> CreateReplacement(ReferenceObject parentObject, DoubleParameter amount);

		/// <summary>
		/// Подключение объекта номенклатуры к родителю с заданным количеством, в режиме изменения.
		/// </summary>
		protected static NomenclatureHierarchyLink CreateLink(ReferenceObject nomenclatureObject, ReferenceObject parentObject, double amount)
		{
			var link = (NomenclatureHierarchyLink)nomenclatureObject.CreateParentLink(parentObject);
			link.Amount.Value = amount;
			return link;
		}
	}
}
