using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Instructions
{
	/// <summary>
	/// Инструкция.
	/// </summary>
	public class Instruction : SpecialReferenceObject<InstructionReference>
	{
		internal Instruction(InstructionReference reference)
			: base(reference)
		{ }
	}
}
