/*
 * Specializes the generic special reference for step surfaces. Every object it creates is a
 * TechnologicalStepSurface, and its class tree is exposed as the step surface-type tree. The
 * nested Factory builds the reference and the tree from one master parameter group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Technology.References
{
	public class TechnologicalStepSurfaceReference : SelroLia.DOCs.Model.References.SpecialReference<TechnologicalStepSurface>
	{
		private TechnologicalStepSurfaceReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public TechnologyStepSurfaceTypeTree Classes
		{
			// Gives null if the base tree is of another type; the nested Factory creates trees of
			// this type.
			get { return base.Classes as TechnologyStepSurfaceTypeTree; }
		}

		protected override TechnologicalStepSurface CreateReferenceObjectForClass(ClassObject classObject)
		{
			// One object type serves every class; classObject is ignored.
			return new TechnologicalStepSurface(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalStepSurfaceReference, TechnologyStepSurfaceTypeTree>
		{
			public Factory()
			{}

			public override TechnologicalStepSurfaceReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalStepSurfaceReference(masterGroup);
			}

			public override TechnologyStepSurfaceTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyStepSurfaceTypeTree(masterGroup);
			}
		}
	}
}
