/*
 * Deletes the applicability-interval records that belong to deleted objects or links. Each public
 * overload validates its arguments, stops early when the relevant group does not support
 * applicability, and reduces its input to GUIDs. The private overload then selects the matching
 * records in the system applicability-in-products group and deletes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference {
	internal static class DeleteApplicabilityIntervalsWriter {
		public static void Delete(Gateway gateway, ParameterGroup parameterGroup, IEnumerable<int> deletedObjects) {
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			// Returning here happens before deletedObjects is checked, so a null collection passes
			// silently for groups without applicability.
			if (!parameterGroup.SupportsApplicability) {
				return;
			}
			Delete(new ReferenceGateway(gateway, parameterGroup), deletedObjects);
		}

		public static void Delete(ReferenceGateway gateway, IEnumerable<int> deletedObjects) {
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(deletedObjects, nameof(deletedObjects));
			if (!gateway.Group.SupportsApplicability) {
				return;
			}
			// Ids are turned into a list once, and only the values of the resulting map go on.
			var guids = gateway.GetObjectGuids(deletedObjects.ToList(), null);
			Delete(gateway.Database, gateway.Session, guids.Values);
		}

		/// <summary>
		/// Links are already GUIDs, so no lookup is needed, and the master group decides support.
		/// </summary>
		public static void Delete(ComplexHierarchyReferenceGateway gateway, IEnumerable<Guid> deletedLinks) {
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(deletedLinks, nameof(deletedLinks));
			if (!gateway.MasterGroup.SupportsApplicability) {
				return;
			}
			Delete(gateway.Database, gateway.Session, deletedLinks);
		}

		private static void Delete(DatabaseGateway database, ClientSessionData session, IEnumerable<Guid> deletedObjects) {
			ParameterGroupsGateway pgg = new ParameterGroupsGateway(database, session);
			ParameterGroup applInProductsPg = pgg.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts);
			// If the system group is missing, nothing is deleted and no error is raised.
			if (applInProductsPg == null) {
				return;
			}
			// One query matches every GUID at once on ObjectGuid and returns only ids.
			List<int> applIntervalIds = SelectQueryBuilder.Create(applInProductsPg, database)
				.SetQueryName("934F1327-B7B9-4BD5-9333-6A27FF8A1E71")
				.AddField(SystemFields.Id)
				.WithOneOfTerm("ObjectGuid", deletedObjects)
				.Get<List<int>>();
			// This gateway is bound to the applicability group, not the caller's group.
			ReferenceGateway applInProductsRg = new ReferenceGateway(database, session, applInProductsPg.Key.Id);
			applInProductsRg.DeleteRecords(applIntervalIds);
		}
	}
}
