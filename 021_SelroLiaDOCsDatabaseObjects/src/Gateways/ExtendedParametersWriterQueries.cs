/*
 * Builds the insert, update and delete statements for extended parameter definitions and hands
 * them back as query builders or batches for the caller to execute. Insert and update share
 * SetQueryValues, which fills every column from the parameter info. It reads a unit key from the
 * Units table when only a numeric unit id is known, and either raises the regeneration flag with a
 * previous-state snapshot or clears the previous state. Deleting one parameter composes a batch in
 * a fixed order: reset group defaults, delete its values, delete its group links, then delete its
 * row. The plural batch methods loop over parameters and nest the single-parameter batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Stateless helpers whose queries all target the extended parameters table or the rows that
	/// refer to it.
	/// </summary>
	internal static class ExtendedParametersWriterQueries
	{
		#region Методы BuildQuery

		/// <summary>
		/// The parameter's guid is written as its Key, and SetQueryValues is told to regenerate, so
		/// a new parameter always gets NeedToRegenerateAllValues = 1 and a non-null PreviousState.
		/// </summary>
		internal static InsertQueryBuilder BuildInsertParameterInfoQuery(IParametersGateway parametersGateway, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			var query = InsertQueryBuilder.Create(Tables.ExtendedParameters, parametersGateway.Database);

			query.SetFieldValue(Fields.ExtendedParameters.Key, query.EscapeGuid(parameterInfo.Key.Guid));

			SetQueryValues(parametersGateway, query, parameterInfo, true);

			// The Id value is generated into the query only when the database supports sequenced
			// keys for this table; otherwise no Id is set here.
			if (PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(parametersGateway.Database, Tables.ExtendedParameters))
				QueryFieldValuesManager.CreatePrimaryKeyValue(query, Tables.ExtendedParameters, Fields.ExtendedParameters.Id);

			// Asks the builder to return the identity of the inserted row, so the caller can learn
			// the new parameter's id.
			query.ReturnIdentity = true;

			return query;
		}

		/// <summary>
		/// Matches the row by the parameter's numeric Id, so Key.Id must already be set.
		/// existingParameter is not validated and may be null.
		/// </summary>
		internal static UpdateQueryBuilder BuildUpdateParameterInfoQuery(IParametersGateway parametersGateway, ExtendedParameterInfo parameterInfo, ExtendedParameterInfo existingParameter)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			var query = UpdateQueryBuilder.Create(Tables.ExtendedParameters, parametersGateway.Database)
				.WithTerm(Fields.ExtendedParameters.Id, OperationType.Equal, parameterInfo.Key.Id);

			// With no existing parameter to compare against, regeneration is forced. Otherwise
			// NeedRegenerateField decides whether the change requires all values to be
			// regenerated.
			SetQueryValues(parametersGateway,
				query,
				parameterInfo,
				existingParameter != null
					? ParameterInfoValidator.NeedRegenerateField(existingParameter, parameterInfo)
					: true);

			return query;
		}

		/// <summary>
		/// Steps are added in execution order: clear group defaults that point at this parameter,
		/// remove its values and links from the given groups, and only then delete the parameter
		/// row itself.
		/// </summary>
		internal static Batch BuildDeleteParameterInfoBatch(IParametersGateway parametersGateway, List<ParameterGroup> groups, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(groups, nameof(groups));
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			Int32 parameterId = parameterInfo.Key.Id;
			DatabaseGateway database = parametersGateway.Database;
			Batch deleteParameterBatch = new Batch(database);

			// Groups whose default parameter is this one are reset first, so no group keeps the id
			// of the deleted parameter as its default.
			UpdateQueryBuilder resetDefaultParameterValueQuery = BuildResetDefaultGroupParameterQuery(database, parameterId);
			deleteParameterBatch.AddQuery(resetDefaultParameterValueQuery);

			// Values are removed by numeric group id, while links are removed by group guid, so
			// the same groups are projected twice.
			var batch = BuildDeleteParameterValuesFromGroupsBatch(
				parametersGateway,
				groups.Select(group => group.Key.Id).ToList(),
				parameterInfo);

			var secondBatch = BuildDeleteParameterLinksFromGroupsBatch(
				parametersGateway,
				groups.Select(group => group.Key.Guid).ToList(),
				parameterInfo);

			// The values batch is added before the links batch, and both come before the final row
			// delete.
			deleteParameterBatch.AddBatches(batch, secondBatch);

			var deleteParameterQuery = BuildDeleteParameterQuery(database, parameterId);
			deleteParameterBatch.AddQuery(deleteParameterQuery);

			return deleteParameterBatch;
		}

		/// <summary>
		/// Wraps the single group id in a one-element list and reuses the shared values-delete
		/// builder. A zero group id is rejected.
		/// </summary>
		internal static Batch BuildDeleteParameterValuesFromGroupBatch(IParametersGateway parametersGateway, Int32 groupId, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);

			Batch batch = new Batch(parametersGateway.Database);

			Batch subBatch = ExtendedParameterValuesDeleteQueries.BuildDeleteParameterValuesBatch(
				parametersGateway.Database,
				parameterInfo,
				new List<Int32> { groupId });

			batch.AddBatch(subBatch);

			return batch;
		}

		/// <summary>
		/// Only a null collection is rejected. An empty one is passed through unchanged to the
		/// values-delete builder.
		/// </summary>
		internal static Batch BuildDeleteParameterValuesFromGroupsBatch(IParametersGateway parametersGateway, IReadOnlyCollection<Int32> groupIds, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfCollectionIsNull(groupIds, nameof(groupIds));

			Batch batch = new Batch(parametersGateway.Database);

			Batch subBatch = ExtendedParameterValuesDeleteQueries.BuildDeleteParameterValuesBatch(
				parametersGateway.Database,
				parameterInfo,
				groupIds);

			batch.AddBatch(subBatch);

			return batch;
		}

		/// <summary>
		/// Single-guid form of the link delete. An empty guid is rejected before the guid is
		/// wrapped in a one-element list.
		/// </summary>
		internal static Batch BuildDeleteParameterLinkFromGroupBatch(IParametersGateway parametersGateway, Guid groupGuid, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfGroupGuidIsEmpty(groupGuid);

			Batch batch = new Batch(parametersGateway.Database);

			DeleteQueryBuilder subQuery = ParameterAliasesDeleteQueries.BuildDeleteGroupsReferenceLinksQuery(
				parametersGateway.Database,
				parameterInfo,
				new List<Guid> { groupGuid },
				false);

			batch.AddQuery(subQuery);

			return batch;
		}

		/// <summary>
		/// Uses the same link-delete query as the single-group form, but with the whole guid
		/// collection in one query.
		/// </summary>
		internal static Batch BuildDeleteParameterLinksFromGroupsBatch(IParametersGateway parametersGateway, IReadOnlyCollection<Guid> groupGuids, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfCollectionIsNull(groupGuids, nameof(groupGuids));

			Batch batch = new Batch(parametersGateway.Database);

			DeleteQueryBuilder subQuery = ParameterAliasesDeleteQueries.BuildDeleteGroupsReferenceLinksQuery(
				parametersGateway.Database,
				parameterInfo,
				groupGuids,
				false);

			batch.AddQuery(subQuery);

			return batch;
		}

		#endregion

		#region Методы BuildBatch

		/// <summary>
		/// Each parameter contributes its own nested batch, so an empty parameter collection yields
		/// an empty batch.
		/// </summary>
		internal static Batch BuildDeleteParametersValuesFromGroupBatch(
			IParametersGateway parametersGateway,
			Int32 groupId,
			IReadOnlyCollection<ExtendedParameterInfo> parametersInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfGroupIdIsZero(groupId);
			ArgumentsValidator.ThrowIfCollectionIsNull(parametersInfo, nameof(parametersInfo));

			Batch batch = new Batch(parametersGateway.Database);

			foreach (var parameterInfo in parametersInfo)
				batch.AddBatch(BuildDeleteParameterValuesFromGroupBatch(parametersGateway, groupId, parameterInfo));

			return batch;
		}

		/// <summary>
		/// The group ids are validated once here and again inside each per-parameter call.
		/// </summary>
		internal static Batch BuildDeleteParametersValuesFromGroupsBatch(
			IParametersGateway parametersGateway,
			IReadOnlyCollection<Int32> groupIds,
			List<ExtendedParameterInfo> parametersInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(groupIds, nameof(groupIds));
			ArgumentsValidator.ThrowIfCollectionIsNull(parametersInfo, nameof(parametersInfo));

			Batch batch = new Batch(parametersGateway.Database);

			foreach (var parameterInfo in parametersInfo)
				batch.AddBatch(BuildDeleteParameterValuesFromGroupsBatch(parametersGateway, groupIds, parameterInfo));

			return batch;
		}

		/// <summary>
		/// One link-delete batch is nested per parameter, each scoped to the same group guid.
		/// </summary>
		internal static Batch BuildDeleteParametersLinksFromGroupBatch(
			IParametersGateway parametersGateway,
			Guid groupGuid,
			IReadOnlyCollection<ExtendedParameterInfo> parametersInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfGroupGuidIsEmpty(groupGuid);
			ArgumentsValidator.ThrowIfCollectionIsNull(parametersInfo, nameof(parametersInfo));

			Batch batch = new Batch(parametersGateway.Database);

			foreach (var parameterInfo in parametersInfo)
				batch.AddBatch(BuildDeleteParameterLinkFromGroupBatch(parametersGateway, groupGuid, parameterInfo));

			return batch;
		}

		/// <summary>
		/// Builds one link-delete query per parameter, each covering the whole guid collection.
		/// </summary>
		internal static Batch BuildDeleteParametersLinksFromGroupsBatch(
			IParametersGateway parametersGateway,
			IReadOnlyCollection<Guid> groupGuids,
			IReadOnlyCollection<ExtendedParameterInfo> parametersInfo)
		{
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfCollectionIsNull(groupGuids, nameof(groupGuids));
			ArgumentsValidator.ThrowIfCollectionIsNull(parametersInfo, nameof(parametersInfo));

			Batch batch = new Batch(parametersGateway.Database);

			foreach (var parameterInfo in parametersInfo)
				batch.AddBatch(BuildDeleteParameterLinksFromGroupsBatch(parametersGateway, groupGuids, parameterInfo));

			return batch;
		}

		#endregion

		#region Методы BuildSubQueries

		/// <summary>
		/// Deletes exactly the row whose Id equals parameterId. A zero id is rejected before any
		/// query is built.
		/// </summary>
		internal static DeleteQueryBuilder BuildDeleteParameterQuery(DatabaseGateway database, Int32 parameterId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(Tables.ExtendedParameters, database);

			query.Where.AddTerm(Fields.ExtendedParameters.Id,
				OperationType.Equal,
				parameterId);

			return query;
		}

		/// <summary>
		/// Sets DefaultParameterID to 0 in every parameter group whose default is this parameter.
		/// For example, with parameterId 42, all groups holding 42 become 0, and groups with other
		/// defaults are untouched.
		/// </summary>
		internal static UpdateQueryBuilder BuildResetDefaultGroupParameterQuery(DatabaseGateway database, Int32 parameterId)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, database);

			query.SetFieldValue(Fields.ParameterGroups.DefaultParameterID, 0);

			query.Where.AddTerm(Fields.ParameterGroups.DefaultParameterID,
				OperationType.Equal,
				parameterId);

			return query;
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// Shared column filler for insert and update, which is why it takes the common
		/// FieldValuesQueryBuilder base. Enum properties are stored as their Int32 values.
		/// </summary>
		private static void SetQueryValues(IParametersGateway parametersGateway, FieldValuesQueryBuilder query, ExtendedParameterInfo parameterInfo, Boolean needRegenerate)
		{
			query.SetFieldValue(Fields.ExtendedParameters.Type, (Int32)parameterInfo.ParameterType);
			query.SetFieldValue(Fields.ExtendedParameters.Length, parameterInfo.Length);
			// Caption, Format and DefaultValue are escaped with a 255 length argument, while
			// Description and UserControl are escaped without one.
			query.SetFieldValue(Fields.ExtendedParameters.UserCaption, query.EscapeString(parameterInfo.Caption, 255));
			query.SetFieldValue(Fields.ExtendedParameters.Description, query.EscapeString(parameterInfo.Comment));
			query.SetFieldValue(Fields.ExtendedParameters.Format, query.EscapeString(parameterInfo.Format, 255));
			query.SetFieldValue(Fields.ExtendedParameters.DefaultValue, query.EscapeString(parameterInfo.DefaultValue, 255));

			// A parameter may carry only a numeric unit id. In that case the unit's Key is read
			// from the Units table by ID.
			if ((parameterInfo.UnitGuid == Guid.Empty) && (parameterInfo.UnitId > 0))
			{
				var units = SelectQueryBuilder.Create("Units", "u", parametersGateway.Database);

				units.AddField(SystemFields.Key);

				units.Where.AddTerm(SystemFields.ID,
					OperationType.Equal,
					parameterInfo.UnitId);

				// The select runs immediately, while the query is still being built, so building
				// an insert or update can touch the database.
				Guid unitGuid = units.ExecuteScalar<Guid>();

				query.SetFieldValue(Fields.ExtendedParameters.Unit, query.EscapeGuid(unitGuid));
			}
			else
			{
				// Taken when a guid is present or the id is not positive. An empty guid with id 0
				// is written as an empty guid.
				query.SetFieldValue(Fields.ExtendedParameters.Unit, query.EscapeGuid(parameterInfo.UnitGuid));
			}

			query.SetFieldValue(Fields.ExtendedParameters.ListType, (Int32)parameterInfo.ListType);
			query.SetFieldValue(Fields.ExtendedParameters.EditType, (Int32)parameterInfo.EditType);
			query.SetFieldValue(Fields.ExtendedParameters.SystemType, (Int32)parameterInfo.SystemType);
			query.SetFieldValue(Fields.ExtendedParameters.CalculationType, (Int32)parameterInfo.CalculationType);
			query.SetFieldValue(Fields.ExtendedParameters.ParameterState, (Int32)parameterInfo.State);
			query.SetFieldValue(Fields.ExtendedParameters.UserControl, query.EscapeString(parameterInfo.UserControl));
			query.SetFieldValue(Fields.ExtendedParameters.ExtendedOptions, (Int32)parameterInfo.ExtendedOptions);

			// When regenerating, the previous state is the one supplied on the parameter if it is
			// non-empty, else a snapshot from GetCurrentState.
			if (needRegenerate)
			{
				query.SetFieldValue(Fields.ExtendedParameters.NeedToRegenerateAllValues, 1);

				EscapedValue prevState = !String.IsNullOrEmpty(parameterInfo.PreviousState)
					? query.EscapeString(parameterInfo.PreviousState)
					: query.EscapeString(parameterInfo.GetCurrentState());

				query.SetFieldValue(Fields.ExtendedParameters.PreviousState, prevState);
				// Returning here keeps the PreviousState set just above from being overwritten
				// with DbNull below.
				return;
			}

			// Without regeneration, PreviousState is cleared and NeedToRegenerateAllValues is not
			// set, so an update leaves that flag column as it was.
			query.SetFieldValue(Fields.ExtendedParameters.PreviousState, EscapedValue.DbNull);
		}

		#endregion
	}
}
