/*
 * Loads the current Version of each link's parent from the master group and returns the links
 * whose parent was found, in input order. Distinct parent ids are queried in batches no larger
 * than the database's IN-list limit, each batch in its own session, and fill one
 * parentId-to-version map that the links are then matched against. Without an import context a
 * missing parent throws; with one, the link is dropped.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class LinksVersionReader
	{
		public static List<HierarchyLinkData> LoadLinksVersion(
			ComplexHierarchyReferenceGateway gateway,
			List<HierarchyLinkData> links,
			ImportContext importContext)
		{
			var parentIdsSet = links.Select(l => l.ParentId).ToHashSet();

			var linksVersionMap = new Dictionary<int, int>(links.Count);
			var linksWithVersion = new List<HierarchyLinkData>(links.Count);

			var throwIfNotFoundParentVersion = importContext == null;
			// When the import sends its own versions, links keep the Version they arrived with and
			// are only filtered by parent existence.
			var useMappedLinksVersion = importContext?.SendVersionAndDates == true;

			foreach (var parentIds in parentIdsSet.SplitBy(gateway.Database.Features.MaxInListItemsCount))
			{
				var query = BuildLinksVersionQuery(gateway, parentIds);

				using (new DatabaseSession(gateway.Database))
				{
					using (var reader = query.ExecuteReader())
					{
						// The query's two fields, in the order it adds them (the parent's id, Version).
						var objectIdIndex = 0;
						var versionIndex = 1;

						while (reader.Read())
							linksVersionMap[reader.GetInt32(objectIdIndex)] = reader.GetInt32(versionIndex);
					}
				}
			}

			foreach (var link in links)
			{
				if (linksVersionMap.TryGetValue(link.ParentId, out var parentVersion))
				{
					if (!useMappedLinksVersion)
						link.Version = parentVersion;

					linksWithVersion.Add(link);
				}
				else
				{
					if (throwIfNotFoundParentVersion)
						throw Fault.Build(FaultType.ObjectNotFound, $"'{gateway.MasterGroup.Caption}':'{link.ParentId}'", new[] { gateway.MasterGroup.Caption, link.ParentId.ToString() });
				}
			}

			return linksWithVersion;
		}

		/// <summary>
		/// Selects Id and Version for one batch of parent ids. For desktop-capable groups with a
		/// client view, a row qualifies when it is undeleted and either has alternative-repository
		/// flag 1 and was not last saved by that view, or has flag 0 and was last saved by it. For
		/// example, with ClientViewId 7, a flag-0 row with LastSavedVersion 7 qualifies, but a
		/// flag-1 row with 7 does not. Without a client view, only flag-1 rows count.
		/// </summary>
		private static SelectQueryBuilder BuildLinksVersionQuery(
			ComplexHierarchyReferenceGateway gateway,
			ICollection<int> parentIds)
		{
			var query = SelectQueryBuilder.Create(
					gateway.MasterGroup,
					gateway.Database)
				.SetQueryName("E1097663-C919-46BF-93C3-BA61E09724DB")
				.AddFields(
					SystemFields.Id,
					SystemFields.Version)
				.WithOneOfTerm(SystemFields.Id, parentIds);

			query.EncryptionSupported = gateway.EncryptionSupported;

			if (gateway.MasterGroup.SupportsDesktop)
			{
				if (gateway.ClientViewId > 0)
				{
					var logicalBlock = query.Where.AddBlock(LogicalOperatorType.Or);
					var systemVersionsBlock = logicalBlock.AddBlock(LogicalOperatorType.And);
					var clientVersionsBlock = logicalBlock.AddBlock(LogicalOperatorType.And);

					systemVersionsBlock.AddTerm(SystemFields.SaveToAlternativeRepository, "=", 1);
					systemVersionsBlock.AddTerm(SystemFields.LastSavedVersion, "<>", gateway.ClientViewId);
					systemVersionsBlock.AddTerm(SystemFields.Deleted, "=", 0);

					clientVersionsBlock.AddTerm(SystemFields.SaveToAlternativeRepository, "=", 0);
					clientVersionsBlock.AddTerm(SystemFields.LastSavedVersion, "=", gateway.ClientViewId);
					clientVersionsBlock.AddTerm(SystemFields.Deleted, "=", 0);
				}
				else
				{
					query.Where.AddTerm(SystemFields.SaveToAlternativeRepository, "=", 1);
				}
			}

			return query;
		}
	}
}
