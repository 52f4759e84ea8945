/*
 * Reference that holds process-level surface parameters. Its Factory builds the reference and its
 * class tree for a master parameter group, and every object it creates is a
 * TechnologicalProcessSurfaceParameter.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
	public class TechnologicalProcessSurfaceParametersReference : BaseTechnologicalSurfaceParametersReference<TechnologicalProcessSurfaceParametersReference, TechnologicalProcessSurfaceParameter>
	{
		#region SpecialReferenceFactory

		internal class Factory : SpecialReferenceFactory<TechnologicalProcessSurfaceParametersReference, TechnologyProcessSurfaceParametersTypeTree>
		{
			public override TechnologicalProcessSurfaceParametersReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalProcessSurfaceParametersReference(masterGroup);
			}

			public override TechnologyProcessSurfaceParametersTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyProcessSurfaceParametersTypeTree(masterGroup);
			}
		}
		#endregion

		#region Classes

		public new TechnologyProcessSurfaceParametersTypeTree Classes
		{
			// Yields null instead of throwing when the base tree is not a
			// TechnologyProcessSurfaceParametersTypeTree, because the conversion uses as.
			get { return base.Classes as TechnologyProcessSurfaceParametersTypeTree; }
		}
		#endregion

		public TechnologicalProcessSurfaceParametersReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		protected override TechnologicalProcessSurfaceParameter CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The class object is not consulted: every class gets the same parameter type, bound
			// to this reference.
			return new TechnologicalProcessSurfaceParameter(this);
		}
	}
}
