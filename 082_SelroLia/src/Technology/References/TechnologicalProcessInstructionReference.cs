/*
 * Provides the reference that owns process instruction objects, with a factory that creates the
 * reference and its typed class tree from a master parameter group. Every object it creates is a
 * TechnologicalProcessInstruction, whatever its class.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Lifecycles;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology;

namespace SelroLia.Technology.References
{
	public class TechnologicalProcessInstructionReference : DOCs.Model.References.SpecialReference<TechnologicalProcessInstruction>
	{
		/// <summary>
		/// Private, so instances are built by the nested Factory.
		/// </summary>
		private TechnologicalProcessInstructionReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public new TechnologyProcessInstructionTypeTree Classes
		{
			get
			{
				// Hides the base Classes with the typed tree; gives null if the base tree is
				// another type.
				return base.Classes as TechnologyProcessInstructionTypeTree;
			}
		}

		protected override TechnologicalProcessInstruction CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The class object is not used, so all classes give the same object type.
			return new TechnologicalProcessInstruction(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalProcessInstructionReference, TechnologyProcessInstructionTypeTree>
		{
			public Factory() : base()
			{
			}

			public override TechnologicalProcessInstructionReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalProcessInstructionReference(masterGroup);
			}

			public override TechnologyProcessInstructionTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyProcessInstructionTypeTree(masterGroup);
			}
		}
	}
}
