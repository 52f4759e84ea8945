/*
 * Gathers the distinct parent ids of the given objects by querying the gateway's group in batches
 * and merging each batch's rows into one set. The delete entry point always asks only for rows not
 * marked deleted, while the restore entry point passes the caller's flag, where null drops the
 * deleted filter.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System.Collections.Generic;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;

	internal static class ObjectsCacheReader
	{
		private static readonly string _equal = OperationType.Equal.GetOperation();

		public static HashSet<int> GetParentIdsForDelete(ReferenceGateway gateway, IEnumerable<int> objectIds)
		{
			return GetParentIds(gateway, objectIds, false);
		}

		public static HashSet<int> GetParentIdsForRestore(ReferenceGateway gateway, IEnumerable<int> objectIds, bool? isDeleted)
		{
			return GetParentIds(gateway, objectIds, isDeleted);
		}

		private static HashSet<int> GetParentIds(ReferenceGateway gateway, IEnumerable<int> objectIds, bool? isDeleted)
		{
			var database = gateway.Database;
			// SQL Server caps the id list per query by its IN-list limit; other servers get no
			// cap.
			int maxIdsCount = database.DatabaseServer == DatabaseServerType.SqlServer
				? database.Features.MaxInListItemsCount
				: int.MaxValue;

			var group = gateway.Group;
			// Complex hierarchy groups, except type 4, are replaced by their hierarchy group, a
			// lookup that may return null.
			if (group.HierarchyType == ParameterGroupHierarchyType.Complex && group.GroupType != (ParameterGroupType)4)
				group = new ParameterGroupsGateway(gateway).GetHierarchyGroup(group.Key.Id, false);

			if (group == null)
				throw new System.InvalidOperationException(nameof(group));

			// A set, so parent ids repeated across batches appear once.
			var result = new HashSet<int>();

			foreach (var ids in objectIds.SplitBySegments(maxIdsCount))
			{
				// For example, isDeleted false adds IsDeleted = 0.
				var builder = SelectQueryBuilder.Create(group, database)
					.SetQueryName("F2A6CB19-B4E3-471A-A4E1-992310039C8B")
					.Distinct()
					.AddField(SystemFields.ParentId)
					.WithOneOfTerm(SystemFields.Id, ids)
					.WithTermIf(isDeleted.HasValue, SystemFields.IsDeleted, _equal, isDeleted.HasValue && isDeleted.Value ? 1 : 0);

				builder.EncryptionSupported = gateway.EncryptionSupported;
				// In a session of its own: the check-in asks outside any session.
				var existing = builder.Get<List<int>>(true);

				// A batch returning nothing adds nothing.
				if (!existing.IsNullOrEmpty())
					result.AddRange(existing);
			}
			return result;
		}
	}
}
