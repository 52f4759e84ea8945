/*
 * Decides, for an object inside a procedure, whether its collections may change and whether a
 * local cache is used. Both checks walk up MasterObject links to the nearest matching ancestor and
 * return that ancestor's Changing flag.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcedureExtendedDataManager : ExtendedDataManager
	{
		internal ProcedureExtendedDataManager(ServerConnection connection, int version, System.DateTime editDate) : base(connection, version, editDate) { }

		protected override bool CanChangeCollections(ReferenceObject @object)
		{
			while (@object != null && !(@object is ProcedureReferenceObject))
			{
				@object = @object.MasterObject;
			}

			if (@object == null)
			{
				// With no procedure ancestor the walk ends on null, and the base rule decides with
				// that null.
				return base.CanChangeCollections(@object);
			}

			return @object.Changing;
		}

		protected override bool UseLocalCache(ReferenceObject @object)
		{
			while (@object != null && !(@object is StateObject || @object is BranchObject))
			{
				@object = @object.MasterObject;
			}

			if (@object == null)
			{
				// An object with no state or branch ancestor never uses the local cache.
				return false;
			}

			return @object.Changing;
		}
	}
}
