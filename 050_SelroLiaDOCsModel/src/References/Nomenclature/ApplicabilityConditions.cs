/*
 * Conditions reference object: an interval reference object that adds no members of its own.
 */
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Объект справочника "Условия".
	/// </summary>
	public class ApplicabilityConditions : IntervalReferenceObject
	{
		/// <summary>
		/// Internal, so only this assembly creates instances; the owning applicability reference
		/// goes straight to the base.
		/// </summary>
		internal ApplicabilityConditions(ProductsApplicabilityReference reference) : base(reference)
		{
		}
	}
}
