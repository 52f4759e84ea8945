/*
 * Computation record with no fields of its own; its internal constructor ties it to the
 * computations reference that creates it.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.TechnologicalComputations
{
	/// <summary>
	/// Технологический расчёт технологического элемента.
	/// </summary>
	public class TechnologicalComputation : SpecialReferenceObject<TechnologicalComputationsReference>
	{
		internal TechnologicalComputation(TechnologicalComputationsReference reference)
			: base(reference)
		{ }
	}
}
