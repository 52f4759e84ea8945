/*
 * Class tree for working intervals, holding one known key. CreateClassObject returns a
 * WorkingIntervalType for every Guid, and WorkingInterval looks up the keyed class through Find.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
	public class WorkingIntervalTypes : SpecialClassTree<WorkingIntervalType>
	{
		public class Keys
		{
			public static readonly Guid WorkingInterval = new("aa3496c4-fa15-49ae-ad39-4e4ffcaa9dda");
		}
		
		internal WorkingIntervalTypes(ParameterGroup group)
			: base(group)
		{
		}

		public WorkingIntervalType WorkingInterval => Find(Keys.WorkingInterval);

		protected override WorkingIntervalType CreateClassObject(Guid classGuid)
		{
			return new(this);
		}
	}
}
