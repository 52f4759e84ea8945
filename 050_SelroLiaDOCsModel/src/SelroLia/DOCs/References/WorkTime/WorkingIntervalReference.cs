/*
 * Builds working-interval objects for the reference. The nested factory creates the reference and
 * its class tree from a master parameter group. CreateReferenceObjectForClass returns a
 * WorkingInterval only for classes of type WorkingIntervalType and null for any other class.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
	public class WorkingIntervalReference : SpecialReference<WorkingInterval>
	{
		public class Factory : SpecialReferenceFactory<WorkingIntervalReference, WorkingIntervalTypes>
		{
			internal Factory()
			{
			}

			public override WorkingIntervalReference CreateReference(ParameterGroup masterGroup)
			{
				return new WorkingIntervalReference(masterGroup);
			}
			
			public override WorkingIntervalTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new WorkingIntervalTypes(masterGroup);
			}
		}
		
		private WorkingIntervalReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public WorkingIntervalTypes Classes => (WorkingIntervalTypes)base.Classes;

		protected override WorkingInterval? CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is not WorkingIntervalType type)
				return null;

			return new WorkingInterval(this);
		}
	}
}
