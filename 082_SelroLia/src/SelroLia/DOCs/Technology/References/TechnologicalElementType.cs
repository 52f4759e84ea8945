/*
 * Class object of the technological elements tree, tied to its owning tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalElementType : ClassObject
	{
		internal TechnologicalElementType(TechnologicalElementTypes owner)
			: base(owner)
		{ }
	}
}
