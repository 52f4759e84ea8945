/*
 * Parameter record with no fields of its own; its internal constructor ties it to the parameters
 * reference that creates it.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Параметр технологического элемента.
	/// </summary>
	public class TechnologicalElementParameter : SpecialReferenceObject<TechnologicalElementParametersReference>
	{
		internal TechnologicalElementParameter(TechnologicalElementParametersReference reference)
			: base(reference)
		{ }
	}
}
