/*
 * Builds the ordered batch list that removes a parameter's aliases by id. The first batch
 * optionally deletes the aliases' stored values and then deletes their ExtendedParameterRefLinks
 * rows. The view-rebuild batches from ParameterAliasesOptimizeQueries follow it, computed for the
 * parameter as it will look without those aliases.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;

	internal static class ParameterAliasesDeleteBatches
	{
		internal static List<Batch> BuildDeleteAliasesBatch(
			ExtendedParameterAliasesGateway aliasesGateway,
			ExtendedParameterInfo parameterInfo,
			IEnumerable<int> aliasesToDeleteIds,
			bool deleteValues)
		{
            ArgumentsValidator.ThrowIfParameterAliasesGatewayIsNull(aliasesGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ArgumentsValidator.ThrowIfCollectionIsNull(aliasesToDeleteIds, nameof(aliasesToDeleteIds));
			
			var result = new List<Batch>();
			// An empty id set returns an empty list, so no delete query with an empty id filter is
			// ever built.
			var aliasesIdsCount = aliasesToDeleteIds.Count();
			if (aliasesIdsCount == 0)
			{
				return result;
			}

			var aliasesDeleteBatch = InternalBuildDeleteAliasesBatch(aliasesGateway, parameterInfo, aliasesToDeleteIds, deleteValues);
			result.Add(aliasesDeleteBatch);

			// The rebuild works on a new ExtendedParameterInfo whose Aliases lack the deleted ids.
			// When IsLinkedToAnyGroup is true, BuildOptimizeViewsBatches takes distinct group ids
			// from these remaining aliases, so a group whose only alias was deleted gets no
			// rebuild batch here.
			var linkedObjectAfterDelete = new ExtendedParameterInfo(parameterInfo);
			if (linkedObjectAfterDelete.HasAnyAlias)
			{
				linkedObjectAfterDelete.Aliases.RemoveAll(referenceLink => aliasesToDeleteIds.Contains(referenceLink.Key.Id));
			}
			var optimizeAfterDeleteBatches = ParameterAliasesOptimizeQueries.BuildOptimizeViewsBatches(aliasesGateway, linkedObjectAfterDelete);
			result.AddRange(optimizeAfterDeleteBatches);
			return result;
		}

		private static Batch InternalBuildDeleteAliasesBatch(
			ExtendedParameterAliasesGateway gateway,
			ExtendedParameterInfo parameterInfo,
			IEnumerable<int> aliasesToDeleteIds,
			bool deleteValues)
		{
			var batch = new Batch(gateway.Database);
			// Value deletes are placed ahead of the ref-link delete inside the same batch.
			if (deleteValues)
			{
				var deleteValueBatch = InternalBuildDeleteAliasesValuesBatch(gateway, parameterInfo, aliasesToDeleteIds);
				batch.AddBatch(deleteValueBatch);
			}

			var deleteRefLinkQuery = ParameterAliasesDeleteQueries.BuildDeleteAliasesQuery(gateway, aliasesToDeleteIds);
			batch.AddQuery(deleteRefLinkQuery);

			return batch;
		}

		private static Batch InternalBuildDeleteAliasesValuesBatch(
			ExtendedParameterAliasesGateway gateway,
			ExtendedParameterInfo parameterInfo,
			IEnumerable<int> aliasesToDeleteIds)
		{
			var valuesDeleteBatch = new Batch(gateway.Database);
			// One delete query is built per value storage id known to the cache, each filtered by
			// the alias ids and the parameter's Table. With no storage ids the nested batch is
			// empty but still added.
			var valuesStorageIds = Cache.ParameterInfoCache.GetValueStoragesIds();
			foreach (var valueStorageId in valuesStorageIds)
			{
				var deleteValuesQuery = ExtendedParameterValuesDeleteQueries.BuildDeleteParameterValuesQuery(
					gateway.Database,
					aliasesToDeleteIds,
					parameterInfo.Table,
					valueStorageId);
				valuesDeleteBatch.AddQuery(deleteValuesQuery);
			}
			return valuesDeleteBatch;
		}
	}
}
