using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Instructions
{
	/// <summary>
	/// Инструкция.
	/// </summary>
	public class Instruction : SpecialReferenceObject<InstructionReference>
	{
		/// <summary>
		/// Поля инструкции; ids of this build's own (the version 5 UUID, URL namespace, of the
		/// member's full name).
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Code = new Guid("fe60dcbb-f98a-58c3-84c6-3eda6f52adfc");
		}

		internal Instruction(InstructionReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// Код инструкции.
		/// </summary>
		public StringParameter Code => (StringParameter)this[FieldKeys.Code];
	}
}
