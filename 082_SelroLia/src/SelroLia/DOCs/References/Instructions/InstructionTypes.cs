using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Instructions
{
	public class InstructionTypes : SpecialClassTree<InstructionType>
	{
		/// <summary>
		/// Class ids of this build's own (version 5 UUIDs, URL namespace, of the member's full name).
		/// </summary>
		public class Keys
		{
			public static readonly Guid Instruction = new Guid("4e618ca0-16c2-55c1-9108-4a6a117b410e");
		}

		internal InstructionTypes(ParameterGroup group)
			: base(group)
		{ }

		protected override InstructionType CreateClassObject(Guid classGuid)
		{
			return new InstructionType(this);
		}
	}
}
