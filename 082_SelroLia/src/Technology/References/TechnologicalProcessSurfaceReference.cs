/*
 * Specializes the generic special reference so that every object it creates is a
 * TechnologicalProcessSurface and its class tree is typed as the process surface-type tree. The
 * nested Factory builds both the reference and that tree from the same master parameter group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Technology.References
{
	public class TechnologicalProcessSurfaceReference : SpecialReference<TechnologicalProcessSurface>
	{
		private TechnologicalProcessSurfaceReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public TechnologyProcessSurfaceTypeTree Classes
		{
			// The as cast gives null rather than throwing when the base tree is of another type;
			// trees built by the nested Factory are of this type.
			get { return base.Classes as TechnologyProcessSurfaceTypeTree; }
		}

		protected override TechnologicalProcessSurface CreateReferenceObjectForClass(ClassObject classObject)
		{
			// All classes map to the same object type, so the classObject argument is not
			// consulted.
			return new TechnologicalProcessSurface(this);
		}

		internal class Factory : SpecialReferenceFactory<TechnologicalProcessSurfaceReference, TechnologyProcessSurfaceTypeTree>
		{
			public Factory()
			{}

			public override TechnologicalProcessSurfaceReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalProcessSurfaceReference(masterGroup);
			}

			public override TechnologyProcessSurfaceTypeTree CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologyProcessSurfaceTypeTree(masterGroup);
			}
		}
	}
}
