/*
 * Reference that holds step-level surface parameters. Its Factory builds the reference and its
 * class tree for a master parameter group, and every object it creates is a
 * TechnologicalStepSurfaceParameter.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
	public class TechnologicalStepSurfaceParametersReference : BaseTechnologicalSurfaceParametersReference<TechnologicalStepSurfaceParametersReference, TechnologicalStepSurfaceParameter>
	{
		#region SpecialReferenceFactory
		internal class Factory : SpecialReferenceFactory<TechnologicalStepSurfaceParametersReference, TechnologyStepSurfaceParametersTypeTree>
		{
			public override TechnologicalStepSurfaceParametersReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalStepSurfaceParametersReference(masterGroup);
			}

			public override TechnologyStepSurfaceParametersTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyStepSurfaceParametersTypeTree(masterGroup);
			}
		}
		#endregion

		#region Classes

		public new TechnologyStepSurfaceParametersTypeTree Classes
		{
			// Yields null instead of throwing when the base tree is not a
			// TechnologyStepSurfaceParametersTypeTree, because the conversion uses as.
			get { return base.Classes as TechnologyStepSurfaceParametersTypeTree; }
		}
		#endregion

		public TechnologicalStepSurfaceParametersReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override TechnologicalStepSurfaceParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The class object is not consulted: every class gets the same parameter type, bound
			// to this reference.
			return new TechnologicalStepSurfaceParameter(this);
		}
	}
}
