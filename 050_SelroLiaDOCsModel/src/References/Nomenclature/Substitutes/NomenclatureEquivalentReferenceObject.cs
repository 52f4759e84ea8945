using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	/// <summary>
	/// Эквивалент: заменяемый объект заменяется группой объектов номенклатуры, каждый в своем количестве
	/// на единицу заменяемого.
	/// </summary>
	public class NomenclatureEquivalentReferenceObject : NomenclatureSubstituteReferenceObject
	{
		internal NomenclatureEquivalentReferenceObject(NomenclatureSubstitutesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Состав группы эквивалента.
		/// </summary>
		public IEnumerable<NomenclatureEquivalentGroupReferenceObject> EquivalentGroup
			=> Links.ToMany[NomenclatureEquivalentGroupReference.ReferenceId].Objects.OfType<NomenclatureEquivalentGroupReferenceObject>();

		public override IEnumerable<NomenclatureHierarchyLink> CreateReplacement(ReferenceObject parentObject, DoubleParameter amount)
		{
			return EquivalentGroup
				.Where(item => item.Nomenclature != null)
				.Select(item => CreateLink(item.Nomenclature, parentObject, amount.Value * item.Amount.Value))
				.ToList();
		}
	}
}
