/*
 * Provides the reference that owns step instruction objects, with a factory that creates the
 * reference and its typed class tree from a master parameter group. Every object it creates is a
 * TechnologicalStepInstruction, whatever its class.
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
	public class TechnologicalStepInstructionReference : DOCs.Model.References.SpecialReference<TechnologicalStepInstruction>
	{
		/// <summary>
		/// Private, so the nested Factory builds instances.
		/// </summary>
		private TechnologicalStepInstructionReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public new TechnologyStepInstructionTypeTree Classes
		{
			get
			{
				// Hides the base Classes with the typed tree; null if the base tree is another
				// type.
				return base.Classes as TechnologyStepInstructionTypeTree;
			}
		}

		protected override TechnologicalStepInstruction CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The class object is ignored, so every class gives the same object type.
			return new TechnologicalStepInstruction(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalStepInstructionReference, TechnologyStepInstructionTypeTree>
		{
			public Factory() : base()
			{
			}

			public override TechnologicalStepInstructionReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalStepInstructionReference(masterGroup);
			}

			public override TechnologyStepInstructionTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyStepInstructionTypeTree(masterGroup);
			}
		}
	}
}
