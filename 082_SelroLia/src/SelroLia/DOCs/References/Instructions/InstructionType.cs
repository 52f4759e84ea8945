/*
 * Class object of the instructions tree, built with its owning tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Instructions
{
	public class InstructionType : ClassObject
	{
		internal InstructionType(InstructionTypes owner)
			: base(owner)
		{ }
	}
}
