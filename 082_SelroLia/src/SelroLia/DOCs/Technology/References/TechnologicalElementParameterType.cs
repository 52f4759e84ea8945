/*
 * Class object of the element parameters class tree, tied to its owning tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalElementParameterType : ClassObject
	{
		internal TechnologicalElementParameterType(TechnologicalElementParameterTypes owner)
			: base(owner)
		{ }
	}
}
