/*
 * Stores parameter definitions in the Parameters system table and deletes them, together with
 * their table column, index links and range rows. SaveNewParameterInfo builds an insert that
 * returns the identity and fills the key columns. It then hands the remaining columns to
 * SetQueryValues, which accepts any FieldValuesQueryBuilder. Optional columns are written only
 * when the shared column-exists cache reports them in the target table. DeleteParameterInfo queues
 * every statement in one Batch inside a DatabaseSession and runs them all at the end.
 */
using System;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class ParametersWriter
	{
		#region Static fields

		/// <summary>
		/// Shared singleton cache that SetQueryValues and DeleteParameterInfo consult, so columns
		/// missing from an older schema are skipped instead of written.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		#endregion

		#region Methods

		#region SaveNewParameterInfo

		internal static void SaveNewParameterInfo(IParametersGateway parametersGateway, ParameterInfo parameterInfo)
		{
			DatabaseGateway database = parametersGateway.Database;

			InsertQueryBuilder query = InsertQueryBuilder.Create(SystemTables.Parameters, database);
			query.ReturnIdentity = true;

			// When a sequenced key can be generated, its value goes into Key.Id before the insert.
			// SetQueryValues then sees that id when it looks up the stored parameter.
			if (PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(database, SystemTables.Parameters))
			{
				parameterInfo.Key.Id = QueryFieldValuesManager.CreatePrimaryKeyValue<SystemTables, Fields.Parameters>(query, SystemTables.Parameters, Fields.Parameters.PK);
			}

			query
				.SetFieldValue(Fields.Parameters.FieldName, query.Escape(parameterInfo.FieldName))
				.SetFieldValue(Fields.Parameters.GroupID, parameterInfo.GroupId)
				.SetFieldValue(Fields.Parameters.Guid, query.Escape(parameterInfo.Key.Guid));
			// Passing true makes SetQueryValues set ActivityStatus to 1 and fill PreviousState,
			// but only if the PreviousState column exists.
			SetQueryValues(query, parameterInfo, true);
			// The returned identity overwrites any sequenced id stored earlier.
			parameterInfo.Key.Id = query.ExecuteInt();
			// An identity below 1 counts as failure. The SQL text is logged and a DatabaseError
			// fault is thrown, and Key.Id keeps the bad value.
			if (parameterInfo.Key.Id < 1)
			{
				NLogHelper.Log.Error(query.ToString());
				throw Fault.Build(FaultType.DatabaseError);
			}
		}

		/// <summary>
		/// Writes every non-key column. Caption, Format and DefaultValue are escaped with a 255
		/// limit, while Comment and UserControl get no limit argument.
		/// </summary>
		internal static void SetQueryValues(FieldValuesQueryBuilder query, ParameterInfo parameterInfo, bool needRegenerate)
		{
			DatabaseGateway database = query.Database;

			bool FieldExists(Fields.Parameters fieldName) => _columnsCache.CheckColumnExists(database, query.TableName, fieldName, true);

			// This literal is written wherever a column must become NULL: an empty certificate
			// guid, an empty normalized name, or PreviousState when no regeneration is asked for.
			string nullValueString = database.ValuesManager.NullValueString;

			query
				.SetFieldValue(Fields.Parameters.Type, (int)parameterInfo.ParameterType)
				.SetFieldValue(Fields.Parameters.Caption, query.Escape(parameterInfo.Caption, 255))
				.SetFieldValue(Fields.Parameters.Comment, query.Escape(parameterInfo.Comment))
				.SetFieldValue(Fields.Parameters.Format, query.Escape(parameterInfo.Format, 255))
				.SetFieldValue(Fields.Parameters.DefaultValue, query.Escape(parameterInfo.DefaultValue, 255))
				.SetFieldValue(Fields.Parameters.Length, parameterInfo.Length);

			if (FieldExists(Fields.Parameters.UnitGuid))
			{
				// Для обратной совместимости
				if ((parameterInfo.UnitGuid == Guid.Empty) && (parameterInfo.UnitId > 0))
				{
					// A parameter that carries only a numeric unit id gets its guid from the Units
					// table. For example, UnitGuid empty and UnitId 5 selects Guid where PK = 5.
					Guid unitGuid = SelectQueryBuilder.Create(database.Naming.GetTableName("Units"), database)
						.AddField(SystemFields.Guid)
						.WithTerm(SystemFields.PK, OperationType.Equal, parameterInfo.UnitId)
						.ExecuteScalar<Guid>();

					query.SetFieldValue(Fields.Parameters.UnitGuid, query.Escape(unitGuid));
				}
				else
				{
					query.SetFieldValue(Fields.Parameters.UnitGuid, query.Escape(parameterInfo.UnitGuid));
				}
			}

			query
				.SetFieldValue(Fields.Parameters.ListType, (int)parameterInfo.ListType)
				.SetFieldValue(Fields.Parameters.Editable, (int)parameterInfo.EditType)
				.SetFieldValue(Fields.Parameters.SystemType, (int)parameterInfo.SystemType)
				.SetFieldValue(Fields.Parameters.CalculationType, (int)parameterInfo.CalculationType)
				.SetFieldValue(Fields.Parameters.State, (int)parameterInfo.State)
				.SetFieldValue(Fields.Parameters.UserControl, query.Escape(parameterInfo.UserControl));

			// ActivityStatus is also gated by this check, so it is never set on schemas without
			// PreviousState.
			if (FieldExists(Fields.Parameters.PreviousState))
			{
				if (needRegenerate)
				{
					query.SetFieldValue(Fields.Parameters.ActivityStatus, 1);

					// The stored row is read past the cache by the current Key.Id. When nothing is
					// found, the in-memory parameter itself stands in.
					ParameterInfo notCachedParameterInfo = ParametersReader.GetNotCachedParameter(new ParametersGateway(database, null), parameterInfo.Key.Id) ?? parameterInfo;

					// An explicit PreviousState wins. Otherwise the current state of the stored
					// version is saved as the previous one.
					EscapedValue previousState = !string.IsNullOrEmpty(parameterInfo.PreviousState)
					                             	? query.Escape(parameterInfo.PreviousState, ParameterTypeId.NVarChar)
					                             	: query.Escape(notCachedParameterInfo.GetCurrentState(), ParameterTypeId.NVarChar);
					query.SetFieldValue(Fields.Parameters.PreviousState, previousState);
				}
				else
				{
					query.SetFieldValue(Fields.Parameters.PreviousState, nullValueString);
				}
			}

			query
				.SetFieldValue(Fields.Parameters.Visible, parameterInfo.IsVisible ? 1 : 0)
				.SetFieldValue(Fields.Parameters.Nullable, parameterInfo.Nullable ? 1 : 0)
				.SetFieldValue(Fields.Parameters.Indexed, parameterInfo.IsIndexed ? 1 : 0)
				.SetFieldValue(Fields.Parameters.Required, parameterInfo.IsRequired ? 1 : 0);

			if (FieldExists(Fields.Parameters.CertificateGuid))
			{
				Guid certificateGuid = parameterInfo.CertificateGuid;
				// An empty certificate guid is stored as NULL rather than as an escaped all-zero
				// guid.
				query.SetFieldValue(Fields.Parameters.CertificateGuid, certificateGuid.Equals(Guid.Empty) ? nullValueString : query.Escape(certificateGuid));
			}

			if (FieldExists(Fields.Parameters.FullTextSearch))
			{
				query.SetFieldValue(Fields.Parameters.FullTextSearch, parameterInfo.IsFullTextSearchEnabled ? 1 : 0);
			}

			if (FieldExists(Fields.Parameters.NormalizedFieldName))
			{
				string normalizedName = parameterInfo.NormalizedFieldName;
				query.SetFieldValue(Fields.Parameters.NormalizedFieldName, string.IsNullOrEmpty(normalizedName) ? nullValueString : query.Escape(normalizedName));
			}

			// Without a RangeInfo the RangeID column is left out of the query entirely, so an
			// update keeps its old value.
			if (FieldExists(Fields.Parameters.RangeID) && parameterInfo.RangeInfo != null)
			{
				query.SetFieldValue(Fields.Parameters.RangeID, query.Escape(parameterInfo.RangeInfo.Key.Id));
			}
		}

		#endregion

		#region DeleteParameterInfo

		/// <summary>
		/// Removes the parameter in a single batch that runs inside one DatabaseSession. Queries
		/// are added in execution order, and the batch runs only after all of them are queued.
		/// </summary>
		internal static void DeleteParameterInfo(IParametersGateway parametersGateway, ParameterGroup group, ParameterInfo parameterInfo)
		{
			int id = parameterInfo.Key.Id;
			DatabaseGateway database = parametersGateway.Database;
			Gateway gateway = parametersGateway.Gateway;

			Batch batch = new Batch(database);

			using (new DatabaseSession(database))
			{
				// Денормализуем параметр, если возможно 
				NormalizedParametersGateway normalizedParametersGateway = new NormalizedParametersGateway(gateway);
				// Denormalization is queued first, so it runs before the parameter's column is
				// dropped.
				if (normalizedParametersGateway.CanDenormalizeParameter(group.Key.Id, id, false))
				{
					batch.AddBatch(normalizedParametersGateway.BuildDenormalizeParameterBatch(group.Key.Id, id, null));
				}

				// Column objects and the column itself are dropped only when the field still
				// exists in the group's table.
				if (_columnsCache.CheckColumnExists(database, group.TableName, parameterInfo.FieldName))
				{
					var query = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, database);
					query.SetParameters(
						query.Escape(group.TableName),
						query.Escape(parameterInfo.FieldName));

					// On Firebird the DropColumnObjects procedure is skipped, but the column drop
					// below is still queued.
					if (database.DatabaseServer != DatabaseServerType.Firebird)
					{
						batch.AddQuery(query);
					}

					batch.AddQuery(new DropFieldQueryBuilder(gateway.Table(group), gateway.Field(parameterInfo), database));
				}

				batch.AddQuery(DeleteQueryBuilder.Create(SystemTables.Parameters, database)
					.WithTerm(Fields.Parameters.PK, OperationType.Equal, id));

				// Index links must be deleted before the next statement. Indexes that referenced
				// only this parameter then have no rows left here and are removed.
				batch.AddQuery(DeleteQueryBuilder.Create(SystemTables.IndexParameters, database)
					.WithTerm(Fields.IndexParameters.ParameterID, OperationType.Equal, id));

				SelectQueryBuilder indexWithParameterQuery = SelectQueryBuilder.Create(SystemTables.IndexParameters, database)
					.AddField(Fields.IndexParameters.IndexID);

				batch.AddQuery(DeleteQueryBuilder.Create(SystemTables.Indexes, database)
					.WithNotOneOfTerm(Fields.Indexes.PK, indexWithParameterQuery));

				// The group's default parameter is reset to 0 only when it pointed at this
				// parameter. The group is matched by parameterInfo.GroupId.
				ChangingDataQueryBuilder deleteParameterFromGroup = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, database)
					.SetFieldValue(Fields.ParameterGroups.DefaultParameterID, 0)
					.WithTerm(Fields.ParameterGroups.PK, OperationType.Equal, parameterInfo.GroupId)
					.WithTerm(Fields.ParameterGroups.DefaultParameterID, OperationType.Equal, id);
				batch.AddQuery(deleteParameterFromGroup);

				if ((parameterInfo.RangeInfo != null) && (parameterInfo.RangeInfo.Key.Id != 0))
				{
					// Each range end that refers to this parameter is cleared. For example, Min =
					// this id and Max = another id clears only Min, and the range survives.
					foreach (Fields.ParameterRanges field in new[] { Fields.ParameterRanges.MinParameterId, Fields.ParameterRanges.MaxParameterId })
					{
						var queryInner = UpdateQueryBuilder.Create(SystemTables.ParameterRanges, database)
							.SetFieldValue(field, 0)
							.WithTerm(field, OperationType.Equal, parameterInfo.Key.Id)
							.WithTerm(Fields.ParameterRanges.PK, OperationType.Equal, parameterInfo.RangeId);

						batch.AddQuery(queryInner);
					}

					// Selects the range only when both ends are now 0. That row and every
					// parameter pointing to it are deleted by the next two queries.
					SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ParameterRanges, database)
						.AddField(Fields.ParameterRanges.PK)
						.WithTerm(Fields.ParameterRanges.PK, OperationType.Equal, parameterInfo.RangeId)
						.WithTerm(Fields.ParameterRanges.MinParameterId, OperationType.Equal, 0)
						.WithTerm(Fields.ParameterRanges.MaxParameterId, OperationType.Equal, 0);

					DeleteQueryBuilder parameterQuery = DeleteQueryBuilder.Create(SystemTables.Parameters, database)
						.WithOneOfTerm(Fields.Parameters.RangeID, query);
					batch.AddQuery(parameterQuery);

					DeleteQueryBuilder rangeQuery = DeleteQueryBuilder.Create(SystemTables.ParameterRanges, database)
						.WithTerm(Fields.ParameterRanges.PK, OperationType.Equal, parameterInfo.RangeId)
						.WithTerm(Fields.ParameterRanges.MinParameterId, OperationType.Equal, 0)
						.WithTerm(Fields.ParameterRanges.MaxParameterId, OperationType.Equal, 0);
					batch.AddQuery(rangeQuery);
				}

				// The method name labels the batch run.
				batch.Execute(nameof(DeleteParameterInfo));
			}
		}

		#endregion

		#endregion
	}
}
