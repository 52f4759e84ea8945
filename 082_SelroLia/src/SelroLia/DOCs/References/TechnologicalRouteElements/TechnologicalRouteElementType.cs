/*
 * Class object of the route elements class tree, tied to its owning tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.TechnologicalRouteElements
{
	public class TechnologicalRouteElementType : ClassObject
	{
		internal TechnologicalRouteElementType(TechnologicalRouteElementTypes owner)
			: base(owner)
		{ }
	}
}
