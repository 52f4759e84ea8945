/*
 * Builds a batch that repoints stored values from removed alias ids to the owning parameter's id,
 * with one update per values table. It reads the storage list at once but returns the updates
 * unexecuted, for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using StorageTables = SelroLia.DOCs.Data.ExtendedParameters.StorageTables;
using Fields_Values = SelroLia.DOCs.Data.ExtendedParameters.Fields.Values;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParametersStorages;
	internal static class ParameterAliasesUpdateBatches
	{
		internal static Batch BuildChangeAliasesParameterIdBatch(DatabaseGateway database, ExtendedParameterInfo parameterInfo, IEnumerable<int> removedAliasesIds)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfCollectionIsNull(removedAliasesIds, nameof(removedAliasesIds));

			Batch batch = new Batch(database);

			// With nothing to repoint, the empty batch is returned before the id check, so a
			// parameter whose id is still 0 is accepted here.
			if (!removedAliasesIds.Any())
				return batch;

			if (parameterInfo.Key.Id == 0)
				throw new InvalidOperationException("parameterInfo.Key.Id = 0");

			var selectValueTablesQuery = SelectQueryBuilder.Create(StorageTables.ExtendedParametersStorages, database)
				.AddField(Fields.PK);

			var valueTablesIds = selectValueTablesQuery.ExecuteList<int>(0, false);
			// Each storage row has its own values table. For example, removed ids {7, 9} and
			// storages {1, 2} give two updates, each setting ParameterID to the parameter's id
			// where it is 7 or 9.
			foreach (var valueTableId in valueTablesIds)
			{
				var updateQuery = UpdateQueryBuilder.Create(ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(parameterInfo.Table, valueTableId), database);
				updateQuery.Where.AddOneOfTerm(Fields_Values.ParameterID, removedAliasesIds);
				updateQuery.SetFieldValue(Fields_Values.ParameterID, parameterInfo.Key.Id);

				batch.AddQuery(updateQuery);
			}

			return batch;
		}
	}
}
