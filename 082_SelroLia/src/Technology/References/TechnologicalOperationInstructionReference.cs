/*
 * Provides the reference that owns operation instruction objects, with a factory that builds both
 * the reference and its typed class tree from a master parameter group. Every object it creates is
 * a TechnologicalOperationInstruction, whatever its class.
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
	public class TechnologicalOperationInstructionReference : DOCs.Model.References.SpecialReference<TechnologicalOperationInstruction>
	{
		/// <summary>
		/// Private, so instances come from the nested Factory.
		/// </summary>
		private TechnologicalOperationInstructionReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public new TechnologyOperationInstructionTypeTree Classes
		{
			get
			{
				// Hides the base Classes with the typed tree; the as cast gives null if the base
				// tree is of another type.
				return base.Classes as TechnologyOperationInstructionTypeTree;
			}
		}

		protected override TechnologicalOperationInstruction CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The class object is ignored, so every class maps to the same object type.
			return new TechnologicalOperationInstruction(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalOperationInstructionReference, TechnologyOperationInstructionTypeTree>
		{
			public Factory() : base()
			{
			}

			public override TechnologicalOperationInstructionReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalOperationInstructionReference(masterGroup);
			}

			public override TechnologyOperationInstructionTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyOperationInstructionTypeTree(masterGroup);
			}
		}
	}
}
