/*
 * Builds database batches that lock or release the stored values of extended parameters for a set
 * of objects in a parameter group, for unlock, undo and check-in operations. Each method first
 * checks its arguments and that the group supports extended parameters. It then asks
 * ObjectValuedExtendedParametersReader for value rows, joined to an objects subquery that decides
 * which objects qualify. The object ids from the returned keys go to
 * LockObjectExtParametersQueryBuilder, with an extra filter on the client view column of the
 * values. The only shared inputs are what the gateway supplies: the database and the client view
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.RPC.Errors;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Holds no state; every method works only on its arguments.
	/// </summary>
	internal static class ExtendedParametersDesktopGateway
	{
		/// <summary>
		/// Covers values of the given objects that have a non-zero object state and one of the
		/// error states of ReferenceDataObject, in client views the gateway reports as available.
		/// For those objects it returns a lock batch built with 0 as the lock value. It returns
		/// null when no such value exists, so callers must check for null.
		/// </summary>
		public static Batch BuildUnlockActualValuesVersionsBatch(DesktopBaseGateway gateway, ParameterGroup parameterGroup, IEnumerable<int> objectIds)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfCollectionIsNull(objectIds, nameof(objectIds));

			// This check runs before any query is read, so an unsupported group fails with
			// NotSupportedException and no database read happens.
			if (!parameterGroup.SupportsExtendedParameters)
			{
				throw new NotSupportedException($"'{parameterGroup.Description}' not supported extended parameters");
			}

			var database = gateway.Database;
			var selClientViewIDs = gateway.GetAvailableClientViewIds();
			// The callback inner-joins the values query to the objects subquery on object id,
			// vault id and client view id. Only values rows whose object passes all the subquery
			// terms come back, so an object with no stored values yields no key even if it
			// matches.
			var checkedObjectIds = ObjectValuedExtendedParametersReader.Read(database, parameterGroup, objectIds, null,
					query =>
					{
						var objectsQuery = SelectQueryBuilder.Create(parameterGroup, database)
							.AddFields(SystemFields.Id, SystemFields.VaultId, SystemFields.ClientViewId)
							.WithTerm(query.Field(SystemFields.ObjectState), "<>", 0)
							.WithOneOfTerm(query.Field(SystemFields.ObjectErrorState), ReferenceDataObject.ErrorStates)
							.WithOneOfTerm(query.Field(SystemFields.Id), objectIds)
							.WithOneOfTerm(query.Field(SystemFields.ClientViewId), selClientViewIDs);

						var join = query.AddJoinQuery(objectsQuery, "%%AutoAlias%%", JoinType.Inner);
						join.On.AddTerm(query.Field(Values.ObjectID), "=", query.Field(SystemFields.Id));
						join.On.AddTerm(query.Field(Values.VaultId), "=", query.Field(SystemFields.VaultId));
						join.On.AddTerm(query.Field(Values.ClientViewID), "=", query.Field(SystemFields.ClientViewId));
					}).Keys.Select(key => key.ObjectId);

			// If none of the given ids, for example 5 and 7, has matching values, the builder is
			// skipped and the method returns null rather than an empty batch.
			if (checkedObjectIds.Any())
			{
				// The extra condition limits the lock change to values rows in the same available
				// client views that were used for the check above.
				return LockObjectExtParametersQueryBuilder.Build(database, parameterGroup, 0, checkedObjectIds,
					query => query.Where.AddOneOfTerm(Values.ClientViewID, selClientViewIDs));
			}

			return null;
		}

		/// <summary>
		/// Unlike the other methods, this one always returns a non-null batch, which may be empty.
		/// Objects with a non-zero state have their values locked with 0. Values of objects in
		/// state 0 are handed to the context's undo check-out builder for deletion instead of being
		/// added to the returned batch.
		/// </summary>
		public static Batch BuildUndoValuesVersionsBatch(BatchBuildersContext context, DesktopBaseGateway gateway, ParameterGroup parameterGroup, IEnumerable<int> undoObjectIds)
		{
			ArgumentsValidator.ThrowIfContextIsNull(context);
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfCollectionIsNull(undoObjectIds, nameof(undoObjectIds));

			if (!parameterGroup.SupportsExtendedParameters)
			{
				throw new NotSupportedException($"'{parameterGroup.Description}' not supported extended parameters");
			}

			var database = gateway.Database;
			var batch = new Batch(database);
			// Fetched once and used by all three queries below, so the lock and the deletion read
			// see the same set of client views.
			var selectAvailableClientViewId = gateway.GetAvailableClientViewIdWithAccessCheck();

			// Unlike the unlock method, no error state filter applies here; any non-zero state
			// qualifies.
			var checkedObjectIds = ObjectValuedExtendedParametersReader.Read(database, parameterGroup, undoObjectIds, null,
					query =>
					{
						var objectsQuery = SelectQueryBuilder.Create(parameterGroup, database)
							.AddFields(SystemFields.Id, SystemFields.VaultId, SystemFields.ClientViewId)
							.WithTerm(query.Field(SystemFields.ObjectState), "<>", 0)
							.WithOneOfTerm(query.Field(SystemFields.Id), undoObjectIds)
							.WithOneOfTerm(query.Field(SystemFields.ClientViewId), selectAvailableClientViewId);

						var join = query.AddJoinQuery(objectsQuery, "%%AutoAlias%%", JoinType.Inner);
						join.On.AddTerm(query.Field(Values.ObjectID), "=", query.Field(SystemFields.Id));
						join.On.AddTerm(query.Field(Values.VaultId), "=", query.Field(SystemFields.VaultId));
						join.On.AddTerm(query.Field(Values.ClientViewID), "=", query.Field(SystemFields.ClientViewId));
					})
					.Keys.Select(key => key.ObjectId);

			if (checkedObjectIds.Any())
			{
				var lockBatch = LockObjectExtParametersQueryBuilder.Build(database, parameterGroup, 0, checkedObjectIds,
					query => query.Where.AddOneOfTerm(Values.ClientViewID, selectAvailableClientViewId));

				batch.AddBatch(lockBatch);
			}

			// The same join with the opposite state test (= 0), so any one objects row matches at
			// most one of the two reads. The whole read result is passed on here, not only the
			// object ids.
			var deletedValues = ObjectValuedExtendedParametersReader.Read(database, parameterGroup, undoObjectIds, null,
					query =>
					{
						var objectsQuery = SelectQueryBuilder.Create(parameterGroup, database)
							.AddFields(SystemFields.Id, SystemFields.VaultId, SystemFields.ClientViewId)
							.WithTerm(query.Field(SystemFields.ObjectState), "=", 0)
							.WithOneOfTerm(query.Field(SystemFields.Id), undoObjectIds)
							.WithOneOfTerm(query.Field(SystemFields.ClientViewId), selectAvailableClientViewId);

						var join = query.AddJoinQuery(objectsQuery, "%%AutoAlias%%", JoinType.Inner);
						join.On.AddTerm(query.Field(Values.ObjectID), "=", query.Field(SystemFields.Id));
						join.On.AddTerm(query.Field(Values.VaultId), "=", query.Field(SystemFields.VaultId));
						join.On.AddTerm(query.Field(Values.ClientViewID), "=", query.Field(SystemFields.ClientViewId));
					});

			// GetOrAddQueriesBuilder may return null, and the null-conditional call then simply
			// skips the deletion. When a builder exists, the deletion is recorded in the context's
			// builder, not in the returned batch.
			var valuesCheckOutQueriesBuilder = context.GetOrAddQueriesBuilder<ExtParamValuesUndoCheckOutQueriesBuilder>(parameterGroup);
			valuesCheckOutQueriesBuilder?.DeleteObjectVersionValues(deletedValues);

			return batch;
		}

		/// <summary>
		/// Takes the database separately from the gateway. It selects values of the given objects
		/// whose client view equals the gateway's own ClientViewId, with no state filter. When
		/// keepCheckedOut is true the lock value passed is that client view id, otherwise 0; with
		/// ClientViewId 12, true passes 12 and false passes 0. Returns null when no matching value
		/// exists.
		/// </summary>
		public static Batch BuildCheckInUnlockValuesVersionsBatch(DatabaseGateway database, DesktopBaseGateway gateway, ParameterGroup parameterGroup, IEnumerable<int> checkInObjectIds, bool keepCheckedOut)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfCollectionIsNull(checkInObjectIds, nameof(checkInObjectIds));

			if (!parameterGroup.SupportsExtendedParameters)
			{
				throw new NotSupportedException($"'{parameterGroup.Description}' not supported extended parameters");
			}

			var checkedObjectIds = ObjectValuedExtendedParametersReader.Read(database, parameterGroup, checkInObjectIds, null,
					query =>
					{
						var objectsQuery = SelectQueryBuilder.Create(parameterGroup, database)
							.AddFields(SystemFields.Id, SystemFields.VaultId, SystemFields.ClientViewId)
							.WithTerm(query.Field(SystemFields.ClientViewId), "=", gateway.ClientViewId)
							.WithOneOfTerm(query.Field(SystemFields.Id), checkInObjectIds);

						var join = query.AddJoinQuery(objectsQuery, "%%AutoAlias%%", JoinType.Inner);
						join.On.AddTerm(query.Field(Values.ObjectID), "=", query.Field(SystemFields.Id));
						join.On.AddTerm(query.Field(Values.VaultId), "=", query.Field(SystemFields.VaultId));
						join.On.AddTerm(query.Field(Values.ClientViewID), "=", query.Field(SystemFields.ClientViewId));
					})
					.Keys.Select(key => key.ObjectId);

			if (checkedObjectIds.Any())
			{
				// The condition limits the change to values rows in the gateway's own client view,
				// matching the read above.
				var checkInBatch = LockObjectExtParametersQueryBuilder.Build(database, parameterGroup, keepCheckedOut ? gateway.ClientViewId : 0, checkedObjectIds,
					query => query.WithTerm(Values.ClientViewID, "=", gateway.ClientViewId));

				return checkInBatch;
			}

			return null;
		}

		/// <summary>
		/// Works like the check-in method but never keeps values checked out: it always passes 0 as
		/// the lock value. It covers only objects in the gateway's client view whose state is 0 or
		/// whose revision is non-zero. Returns null when nothing matches.
		/// </summary>
		public static Batch BuildCheckInUnlockValuesNotActualVersionsBatch(DatabaseGateway database, DesktopBaseGateway gateway, ParameterGroup parameterGroup, IEnumerable<int> checkInObjectIds)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfCollectionIsNull(checkInObjectIds, nameof(checkInObjectIds));

			if (!parameterGroup.SupportsExtendedParameters)
			{
				throw new NotSupportedException($"'{parameterGroup.Description}' not supported extended parameters");
			}

			var checkedObjectIds = ObjectValuedExtendedParametersReader.Read(database, parameterGroup, checkInObjectIds, null,
					query =>
					{
						var objectsQuery = SelectQueryBuilder.Create(parameterGroup, database)
							.AddFields(SystemFields.Id, SystemFields.VaultId, SystemFields.ClientViewId)
							.WithTerm(query.Field(SystemFields.ClientViewId), "=", gateway.ClientViewId);

						// The OR block groups the two state tests so that either one is enough,
						// while the client view and id terms must still hold. An object with state
						// 3 and revision 2 qualifies; one with state 3 and revision 0 does not.
						var stateBlock = objectsQuery.Where.AddBlock(LogicalOperatorType.Or);
						stateBlock.AddTerm(query.Field(SystemFields.ObjectState), "=", 0);
						stateBlock.AddTerm(query.Field(SystemFields.Revision), "<>", 0);

						objectsQuery.WithOneOfTerm(query.Field(SystemFields.Id), checkInObjectIds);

						var join = query.AddJoinQuery(objectsQuery, "%%AutoAlias%%", JoinType.Inner);
						join.On.AddTerm(query.Field(Values.ObjectID), "=", query.Field(SystemFields.Id));
						join.On.AddTerm(query.Field(Values.VaultId), "=", query.Field(SystemFields.VaultId));
						join.On.AddTerm(query.Field(Values.ClientViewID), "=", query.Field(SystemFields.ClientViewId));
					})
					.Keys.Select(key => key.ObjectId);

			// As in the other check-in method, an empty result returns null instead of an empty
			// batch.
			if (checkedObjectIds.Any())
			{
				var checkInBatch = LockObjectExtParametersQueryBuilder.Build(database, parameterGroup, 0, checkedObjectIds,
					query => query.WithTerm(Values.ClientViewID, "=", gateway.ClientViewId));

				return checkInBatch;
			}

			return null;
		}
	}
}
