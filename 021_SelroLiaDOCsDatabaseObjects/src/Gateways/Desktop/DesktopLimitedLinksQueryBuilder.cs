/*
 * Builds update queries over the link table of one link parameter group and adds them to a
 * caller's batch. One method clears the view-level deletion mark on links, and the other marks
 * links as deleted by a changelist. Each method adds a query filtered on MasterID when the group
 * is link-from-one, and one filtered on SlaveID when it is link-to-one. If both flags are set it
 * adds two queries, and if neither is set it adds none. linkAsIs decides which side is matched
 * directly against the given ids and which against a subquery.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Desktop
{
	internal class DesktopLimitedLinksQueryBuilder
	{
		private readonly DesktopBaseGateway _desktopGateway;
		private readonly ParameterGroup _linkGroup;

		/// <summary>
		/// Read through the gateway on every access, so it always follows the gateway's current
		/// database.
		/// </summary>
		private DatabaseGateway Database => _desktopGateway.Database;

		/// <summary>
		/// Operator strings are computed once and shared by all instances.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();
		private static readonly string _notEqual = OperationType.NotEqual.GetOperation();

		public DesktopLimitedLinksQueryBuilder(DesktopBaseGateway desktopGateway, ParameterGroup linkGroup)
		{
			_desktopGateway = desktopGateway;
			_linkGroup = linkGroup;
		}

		public void BuildRestoreMarkedAsDeletedLimitedLinkQuery(
			Batch undoCheckOutLinksBatch,
			bool linkAsIs,
			ICollection<int> undoCheckingOutObjectIds)
		{
			// A local factory is used because each branch needs its own query with the same base
			// terms. It matches links deleted in a client view the caller may access, not added in
			// any view and not deleted by a changelist, and it resets DeletedClientViewID to 0.
			UpdateQueryBuilder CreateQuery() => UpdateQueryBuilder.Create(_linkGroup, Database)
				.SetQueryName(nameof(BuildRestoreMarkedAsDeletedLimitedLinkQuery))
				.WithSetFieldValue(LinkSystemFields.DeletedClientViewID, 0)
				.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.DeletedClientViewID, _desktopGateway.GetAvailableClientViewIdWithAccessCheck())
				.WithTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.AddedClientViewID, _equal, 0)
				.WithTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.DeletedChangelistID, _equal, 0);

			// Example: with linkAsIs true and ids {5}, the subquery selects MasterID of links
			// whose SlaveID is in (5). With linkAsIs false, the two sides swap.
			var froFromObjectId = linkAsIs
				? LinkSystemFields.MasterID
				: LinkSystemFields.SlaveID;
			var froToObjectId = froFromObjectId == LinkSystemFields.MasterID
				? LinkSystemFields.SlaveID
				: LinkSystemFields.MasterID;

			var undoCheckingOutKeepFrozenIdsQuery = SelectQueryBuilder.Create(_linkGroup, Database)
				.AddField(froFromObjectId)
				.WithOneOfTerm<SelectQueryBuilder, LinkSystemFields>(froToObjectId, undoCheckingOutObjectIds);

			// On the master side, linkAsIs matches masters found through the subquery, otherwise
			// the given ids directly.
			if (_linkGroup.IsLinkFromOne)
			{
				var restoreMarkedAsDeletedFrozenLinksQueryBuilder = CreateQuery();

				if (linkAsIs)
				{
					restoreMarkedAsDeletedFrozenLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.MasterID, undoCheckingOutKeepFrozenIdsQuery);
				}
				else
				{
					restoreMarkedAsDeletedFrozenLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.MasterID, undoCheckingOutObjectIds);
				}

				undoCheckOutLinksBatch.AddQuery(restoreMarkedAsDeletedFrozenLinksQueryBuilder);
			}

			// Mirrors the master-side block on SlaveID, with the roles of the id list and the
			// subquery swapped.
			if (_linkGroup.IsLinkToOne)
			{
				var restoreMarkedAsDeletedFrozenLinksQueryBuilder = CreateQuery();

				if (linkAsIs)
				{
					restoreMarkedAsDeletedFrozenLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.SlaveID, undoCheckingOutObjectIds);
				}
				else
				{
					restoreMarkedAsDeletedFrozenLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.SlaveID, undoCheckingOutKeepFrozenIdsQuery);
				}

				undoCheckOutLinksBatch.AddQuery(restoreMarkedAsDeletedFrozenLinksQueryBuilder);
			}
		}

		public void BuildMakeDeletedExistentLimitedLinkQuery(
			int changelistId,
			Batch checkInLinksBatch,
			bool linkAsIs,
			ICollection<int> checkingInObjectIds,
			SelectQueryBuilder checkedInByLinkObjectIdsQuery,
			bool needCheckCreatedChangelist = false)
		{
			// Marks links deleted by changelistId and clears any view-level deletion. It affects
			// only links not added in a view and not already deleted by a changelist. When
			// needCheckCreatedChangelist is set, it also skips links created by the same
			// changelist.
			UpdateQueryBuilder CreateQuery() => UpdateQueryBuilder.Create(_linkGroup, Database)
				.SetQueryName(nameof(BuildMakeDeletedExistentLimitedLinkQuery))
				.WithSetFieldValue(LinkSystemFields.DeletedClientViewID, 0)
				.WithSetFieldValue(LinkSystemFields.DeletedChangelistID, changelistId)
				.WithTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.AddedClientViewID, _equal, 0)
				.WithTermIf<UpdateQueryBuilder, LinkSystemFields>(needCheckCreatedChangelist, LinkSystemFields.CreatedChangelistID, _notEqual, changelistId)
				.WithTerm<UpdateQueryBuilder, LinkSystemFields>(LinkSystemFields.DeletedChangelistID, _equal, 0);

			// linkAsIs picks the caller's subquery for MasterID and the plain id list for SlaveID,
			// and the reverse when false.
			if (_linkGroup.IsLinkFromOne)
			{
				var checkInFromOneLinksQueryBuilder = CreateQuery();

				if (linkAsIs)
				{
					checkInFromOneLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(
						LinkSystemFields.MasterID,
						checkedInByLinkObjectIdsQuery);
				}
				else
				{
					checkInFromOneLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(
						LinkSystemFields.MasterID,
						checkingInObjectIds);
				}

				checkInLinksBatch.AddQuery(checkInFromOneLinksQueryBuilder);
			}

			if (_linkGroup.IsLinkToOne)
			{
				var checkInToOneLinksQueryBuilder = CreateQuery();

				if (linkAsIs)
				{
					checkInToOneLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(
						LinkSystemFields.SlaveID,
						checkingInObjectIds);
				}
				else
				{
					checkInToOneLinksQueryBuilder.WithOneOfTerm<UpdateQueryBuilder, LinkSystemFields>(
						LinkSystemFields.SlaveID,
						checkedInByLinkObjectIdsQuery);
				}

				checkInLinksBatch.AddQuery(checkInToOneLinksQueryBuilder);
			}
		}
	}
}
