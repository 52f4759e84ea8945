/*
 * Class object for working intervals; IsWorkingInterval tells whether it inherits from the class
 * keyed by WorkingIntervalTypes.Keys.WorkingInterval.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.WorkTime
{
	public class WorkingIntervalType : ClassObject
	{
		internal WorkingIntervalType(WorkingIntervalTypes owner)
			: base(owner)
		{
		}

		public WorkingIntervalTypes Classes => (WorkingIntervalTypes)base.Classes;
		public bool IsWorkingInterval => IsInherit(WorkingIntervalTypes.Keys.WorkingInterval);
	}
}
