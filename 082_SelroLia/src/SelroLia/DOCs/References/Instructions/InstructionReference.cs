using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Instructions
{
	/// <summary>
	/// Справочник "Инструкции": инструкции, на которые ссылаются процессы, операции и переходы.
	/// Its id is this build's own (the version 5 UUID, URL namespace, of the member's full name).
	/// </summary>
	public class InstructionReference : SpecialReference<Instruction>
	{
		public static readonly Guid ReferenceId = new Guid("6db39c1b-7f8d-54c8-8683-1e73f9449836");

		public InstructionReference(ServerConnection connection)
			: base(connection, InstructionReference.ReferenceId)
		{ }

		private InstructionReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public InstructionTypes Classes
		{
			get { return (InstructionTypes)base.Classes; }
		}

		protected override Instruction CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is InstructionType))
				return null;

			return new Instruction(this);
		}

		public class Factory : SpecialReferenceFactory<InstructionReference, InstructionTypes>
		{
			public override InstructionReference CreateReference(ParameterGroup masterGroup)
			{
				return new InstructionReference(masterGroup);
			}

			public override InstructionTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new InstructionTypes(masterGroup);
			}
		}
	}
}
