/*
 * Holds technological steps and chooses the object type from the class. A TechnologicalStepType
 * marked IsTypicalStep produces a TypicalTechologyStep, any other TechnologicalStepType produces a
 * plain TechnologicalStep, and a class of another type produces null. The nested Factory builds
 * the reference and its type tree.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References;

namespace SelroLia.Technology.References
{
	public class TechnologicalStepReference : SpecialReference<TechnologicalStep>
	{
		private TechnologicalStepReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		public new TechnologyStepTypeTree Classes
		{
			get { return base.Classes as TechnologyStepTypeTree; }
		}

		protected override TechnologicalStep CreateReferenceObjectForClass(ClassObject classObject)
		{
			TechnologicalStepType stepType = classObject as TechnologicalStepType;
			if (stepType == null)
				return null;
			return stepType.IsTypicalStep ? (TechnologicalStep)new TypicalTechologyStep(this) : new TechnologicalStep(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalStepReference, TechnologyStepTypeTree>
		{
			public override TechnologicalStepReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalStepReference(masterGroup);
			}

			public override TechnologyStepTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyStepTypeTree(masterGroup);
			}
		}
	}
}
