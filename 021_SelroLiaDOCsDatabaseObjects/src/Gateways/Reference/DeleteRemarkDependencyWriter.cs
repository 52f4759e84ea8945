/*
 * Removes the dependency records attached to remark objects when remarks are deleted. It acts only
 * for a gateway on the remark reference and only when both the dependency and link-to-remark
 * groups exist. A join over the link table finds non-deleted dependency rows whose links point at
 * the given remarks. The ids found are passed to DeleteRecordsWriter through a gateway on the
 * dependency group.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	public static class DeleteRemarkDependencyWriter
	{
		/// <summary>
		/// These short aliases name the dependency and link tables in the joined select, so the
		/// join and where terms can tell their fields apart.
		/// </summary>
		private static readonly string _dependencyRemarkAlias = "dr";
		private static readonly string _linkToRemarkAlias = "lr";

		public static void Delete(ReferenceGateway gateway, IReadOnlyList<int> remarkObjects)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(remarkObjects, nameof(remarkObjects));

			// Only deletions from the remark reference have dependencies to clear; any other group
			// returns at once.
			if (gateway.Group.Key.Guid != Remarks.RemarkReferenceGuids.RemarkReference)
				return;

			var parameterGroupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(Remarks.RemarkReferenceGuids.DependencyReference,
				true, true, true, true);
			if (parameterGroup == null)
				return;

			var linkToRemarkParameterGroup = parameterGroupsGateway.GetParameterGroup(
				Remarks.RemarkReferenceGuids.LinkToRemark, true, true, true, true);
			if (linkToRemarkParameterGroup == null)
				return;

			// Matching ids are collected first, and the delete runs only when at least one is
			// found.
			var dependencyIds = GetDependencyObjects(gateway, linkToRemarkParameterGroup, parameterGroup, remarkObjects);
			if (dependencyIds.Count > 0)
			{
				var dependencyReference = new ReferenceGateway(gateway, parameterGroup);
				DeleteRecordsWriter.DeleteRecords(dependencyReference, dependencyIds, false, true);
			}
		}

		/// <summary>
		/// Selects the MasterID of each link whose SlaveID is one of the remark ids and whose
		/// master dependency row is not marked deleted.
		/// </summary>
		public static IReadOnlyList<int> GetDependencyObjects(ReferenceGateway gateway,
			ParameterGroup linkToRemarkParameterGroup, ParameterGroup dependencyParameterGroup, IReadOnlyList<int> remarkObjects)
		{
			var builder = SelectQueryBuilder.Create(linkToRemarkParameterGroup, _linkToRemarkAlias, gateway.Database)
				.AddField(_linkToRemarkAlias, LinkSystemFields.MasterID);
			builder.AddJoin(dependencyParameterGroup, _dependencyRemarkAlias)
				.On
				.AddTerm(_linkToRemarkAlias, LinkSystemFields.MasterID, "=", _dependencyRemarkAlias, SystemFields.Id);
			builder.Where
				.AddOneOfTerm(_linkToRemarkAlias, LinkSystemFields.SlaveID.EnumToString(), (System.Collections.IEnumerable)remarkObjects, ParameterTypeId.Int);
			// Dependency rows with a nonzero Deleted flag are left out, so records already removed
			// are not deleted again.
			builder.Where
				.AddTerm(_dependencyRemarkAlias, SystemFields.Deleted, "=", 0);


			return builder.ExecuteList<int>();
		}
	}
}
