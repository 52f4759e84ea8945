/*
 * Deletes the remark records linked to a set of objects in a reference. Delete looks up the
 * dependency, link-to-remark and remark parameter groups, reads the links to remarks in one
 * session, then deletes the linked remark objects in a second session that it commits. The two
 * other public methods first narrow the given ids, to objects marked deleted in one session or to
 * objects with no actual version, and then call Delete on a ReferenceGateway built for their
 * table. Delete does nothing when the gateway's own group is a remark or dependency reference,
 * when any of the three groups is not found, or when no links exist.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class DeleteRemarksOfObjectsWriter
	{
		public static void Delete(ReferenceGateway gateway, IReadOnlyList<int> referenceObjects, bool forceDelete)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(referenceObjects, nameof(referenceObjects));

			var remarkGuids = new[]
			{
				Remarks.RemarkReferenceGuids.RemarkReference, Remarks.RemarkReferenceGuids.DependencyReference
			};

			// The remark and dependency references hold remark data themselves, so their objects
			// are not searched for remarks.
			if (gateway.Group.Key.Guid.OneOf(remarkGuids))
				return;

			var database = gateway.Database;
			var parameterGroupsGateway = new ParameterGroupsGateway(database, gateway.Session);
			var dependencyParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.DependencyReference, true, true, true, true);
			if (dependencyParameterGroup == null)
				return;

			var linkToRemarkParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.LinkToRemark, true, true, true, true);
			if (linkToRemarkParameterGroup == null)
				return;

			var remarkParameterGroup = parameterGroupsGateway
				.GetParameterGroup(Remarks.RemarkReferenceGuids.RemarkReference, true, true, true, true);
			if (remarkParameterGroup == null)
				return;

			List<LinkToRemark> linkToRemarks;
			// The links are read in a session that is disposed without a commit, so the read stays
			// apart from the delete session below.
			using (new DatabaseSession(database))
			{
				linkToRemarks = Remarks.RemarksOfObjectReader
					.GetObjectLinksToRemarks(gateway.Group, database, dependencyParameterGroup, linkToRemarkParameterGroup,
						referenceObjects);
			}

			if (linkToRemarks.Count == 0)
				return;

			// The using declaration keeps this session open until the method returns, so if the
			// delete throws, Commit is never reached.
			using var session = new DatabaseSession(database);
			DeleteFromRemarkReference(gateway, remarkParameterGroup, linkToRemarks, forceDelete);
			session.Commit();
		}

		private static void DeleteFromRemarkReference(ReferenceGateway gateway,
			ParameterGroup remarkParameterGroup, List<LinkToRemark> linkToRemarks, bool forceDelete)
		{
			// Each link gives one id, so if two links point to the same remark, its id appears
			// twice in the list passed on.
			var remarkObjectIds = linkToRemarks
				.Select(r => r.RemarkObjectId)
				.ToList();

			// The new gateway is built from the caller's gateway but targets the remark parameter
			// group, so the records deleted are remarks, not the reference objects.
			var remarkReference = new ReferenceGateway(gateway, remarkParameterGroup);
			DeleteRecordsWriter.DeleteRecords(remarkReference, remarkObjectIds, forceDelete, false);
		}

		/// <summary>
		/// The operator strings are computed once and shared by both queries below.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();
		private static readonly string _notEqual = OperationType.NotEqual.GetOperation();

		public static void DeleteForObjectsWithSupportsDesktop(Gateway gateway, ParameterGroup parameterGroup,
			DatabaseGateway database, int clientViewId, IReadOnlyList<int> referenceObjects)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfCollectionIsNull(referenceObjects, nameof(referenceObjects));

			// Both queries select table fields such as Id, so a group that is not a table is
			// rejected before any query runs.
			if (parameterGroup.IsTable == false)
				throw new System.InvalidOperationException("parameterGroup is not table");

			var objectIds = GetObjectsMarkedAsDeleted(parameterGroup, database, clientViewId, referenceObjects);
			if (objectIds.Count == 0)
				return;

			var reference = new ReferenceGateway(gateway, parameterGroup);
			Delete(reference, objectIds, false);
		}

		private static IReadOnlyList<int> GetObjectsMarkedAsDeleted(ParameterGroup parameterGroup,
			DatabaseGateway database, int clientViewId, IReadOnlyList<int> objectIds)
		{
			// Selects the ids from the given list whose Deleted flag is not zero and whose
			// SessionId equals clientViewId.
			var builder = SelectQueryBuilder.Create(parameterGroup, database)
				.AddField(SystemFields.Id)
				.WithTerm(SystemFields.Deleted, _notEqual, 0)
				.WithTerm(SystemFields.SessionId, _equal, clientViewId)
				.WithOneOfTerm(SystemFields.Id, objectIds);
			return builder.ExecuteList<int>();
		}

		public static void DeleteIfThereIsNoActualVersionOfObject(Gateway gateway, ParameterGroup parameterGroup,
			DatabaseGateway database, IReadOnlyList<int> undoObjectIds)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfCollectionIsNull(undoObjectIds, nameof(undoObjectIds));

			if (parameterGroup.IsTable == false)
				throw new System.InvalidOperationException("parameterGroup is not table");

			var objectIds = GetObjectsWithoutActualVersion(parameterGroup, database, undoObjectIds);
			if (objectIds.Count == 0)
				return;

			var reference = new ReferenceGateway(gateway, parameterGroup);
			// Unlike the session path above, this path passes forceDelete as true to the remark
			// deletion.
			Delete(reference, objectIds, true);
		}

		private static IReadOnlyList<int> GetObjectsWithoutActualVersion(ParameterGroup parameterGroup, DatabaseGateway database,
			IReadOnlyList<int> undoObjectIds)
		{
			var builder = SelectQueryBuilder.Create(parameterGroup, database)
				.AddField(SystemFields.Id)
				.WithTerm(SystemFields.IsActualVersion, _equal, 1)
				.WithOneOfTerm(SystemFields.Id, undoObjectIds);

			// The query runs in its own session. Except keeps the ids with no actual version and
			// drops duplicates. For undo ids [5, 7, 7, 9] and actual ids [7], the result is [5,
			// 9].
			var actualObjectIds = builder.ExecuteList<int>(inSeparateSession: true);
			return undoObjectIds.Except(actualObjectIds)
				.ToArray();
		}
	}
}
