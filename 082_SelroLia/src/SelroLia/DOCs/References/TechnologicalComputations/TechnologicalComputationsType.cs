/*
 * Class object of the computations class tree, tied to its owning tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.TechnologicalComputations
{
	public class TechnologicalComputationsType : ClassObject
	{
		internal TechnologicalComputationsType(TechnologicalComputationsTypes owner)
			: base(owner)
		{ }
	}
}
