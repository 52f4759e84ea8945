/*
 * Stores the aliases of extended parameters and keeps the parameter cache in step with the
 * database. New aliases (key Id of 0) are inserted in batches. Their keys are then reloaded, and
 * the cache's alias data and parameter groups are refreshed. An update first deletes stored
 * aliases that are no longer listed, then runs the update batches and re-adds the kept aliases to
 * their cached group. A delete either removes values too, or first moves the aliases to another
 * parameter id, and then evicts each alias id from its group and from the cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class ExtendedParameterAliasesGateway : Gateway
	{
		public ExtendedParameterAliasesGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{

		}

		public ExtendedParameterAliasesGateway(Gateway gateway) : base(gateway)
		{

		}

		internal void SaveParameterNewAliases(ExtendedParameterInfo parameterInfo, Boolean addToCachedParameterGroup)
		{
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(parameterInfo);

			// Unsaved aliases are recognised by a key Id of 0. They are gathered into an array now
			// so the set stays fixed after the key reload below, which a deferred Where would
			// re-evaluate.
			ExtendedParameterReferenceLink[] addedAliases = parameterInfo.Aliases
				.Where(x => x.Key.Id == 0)
				.TakeArray();

			if (addedAliases.Length == 0)
			{
				return;
			}

			List<Batch> insertBatches = ParameterAliasesInsertBatches.BuildAddAliasesBatch(this, parameterInfo);
			insertBatches.Execute();

			// Keys are reloaded right after the insert, so the links get their database keys
			// before the cache refresh and before the aliased infos below are built from them.
			ParametersAliasesReader.ReloadReferenceLinkKeys(Database, parameterInfo);

			ParameterInfoCache.LoadAliases();

			if (addToCachedParameterGroup == false)
			{
				return;
			}

			foreach (ExtendedParameterReferenceLink aliasReferenceLink in addedAliases)
			{
				AliasedParameterInfo aliasedParameterInfo = AliasedParameterInfo.Create(parameterInfo, aliasReferenceLink);

				ParameterInfoCache.AddToCachedParameterGroup(aliasedParameterInfo);
			}
		}

		internal void UpdateParameterAliases(ExtendedParameterInfo extendedParameterInfo)
		{
			List<Int32> existingAliasesIds = ParametersAliasesReader.ReadParameterAliasesPk(Database, extendedParameterInfo.Key.Guid);
			// Only stored aliases (nonzero Id) with non-empty text are kept. Example: stored ids
			// {5,7,9} and aliases {5:"a", 7:"", 0:"b"} give kept {5} and delete {7,9}. A cleared
			// alias text therefore means deletion.
			IEnumerable<ExtendedParameterReferenceLink> updatedAliases = extendedParameterInfo.Aliases
				.Where(x => x.Key.Id != 0 && !String.IsNullOrEmpty(x.Alias));

			IEnumerable<Int32> aliasesToDeleteIds = existingAliasesIds.Except(updatedAliases.Select(x => x.Key.Id));

			// deleteValues is false here, so the deleted aliases' values are not removed. Both
			// sequences are lazy and are evaluated again wherever they are enumerated.
			DeleteParameterAliases(extendedParameterInfo, aliasesToDeleteIds, false);
			UpdateParameterExistingAliases(extendedParameterInfo, updatedAliases);
		}

		private void UpdateParameterExistingAliases(ExtendedParameterInfo parameterInfo, IEnumerable<ExtendedParameterReferenceLink> aliasesToUpdate)
		{
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(parameterInfo);

			// The update batches are built from the whole parameterInfo, not from aliasesToUpdate.
			// That list only drives the cache re-adds.
			if (!parameterInfo.HasAnyAlias)
			{
				return;
			}

			List<Batch> updateBatches = ParameterAliasesInsertBatches.BuildUpdateAliasesBatch(this, parameterInfo);
			updateBatches.Execute();

			foreach (ExtendedParameterReferenceLink aliasReferenceLink in aliasesToUpdate)
			{
				AliasedParameterInfo aliasedParameterInfo = AliasedParameterInfo.Create(parameterInfo, aliasReferenceLink);

				ParameterInfoCache.AddToCachedParameterGroup(aliasedParameterInfo);
			}
		}

		internal void DeleteParameterAlias(AliasedParameterInfo aliasedParameterInfo, Boolean deleteValues)
		{
			ArgumentsValidator.ThrowIfParameterIsNull(aliasedParameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(aliasedParameterInfo);

			// The owning parameter is looked up in the cache by the alias's MasterAttributeKey Id.
			// A miss, or a result that is not an ExtendedParameterInfo, throws on the next check.
			ExtendedParameterInfo parameterInfo = ParameterInfoCache.Find(aliasedParameterInfo.MasterAttributeKey.Id) as ExtendedParameterInfo;

			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(parameterInfo);

			Int32[] aliasesToDeleteIds = new[] { aliasedParameterInfo.Key.Id };

			DeleteParameterAliases(parameterInfo, aliasesToDeleteIds, deleteValues);
		}

		private void DeleteParameterAliases(ExtendedParameterInfo parameterInfo, IEnumerable<Int32> aliasesToDeleteIds, bool deleteValues)
		{
			// Null or empty id lists return before any validation or database work.
			if (aliasesToDeleteIds.IsNullOrEmpty())
			{
				return;
			}

			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(parameterInfo);

			List<Batch> deleteBatches = ParameterAliasesDeleteBatches.BuildDeleteAliasesBatch(this, parameterInfo, aliasesToDeleteIds, deleteValues);
			// When values are kept, the batch that changes the aliases' parameter id is inserted
			// at index 0, so it runs before every delete batch.
			if (!deleteValues)
			{
				Batch changeAliasesParameterIdBatch = ParameterAliasesUpdateBatches.BuildChangeAliasesParameterIdBatch(Database, parameterInfo, aliasesToDeleteIds);
				deleteBatches.Insert(0, changeAliasesParameterIdBatch);
			}

			deleteBatches.Execute();

			// Each id is removed from the master's group via GroupId, and then all ids are removed
			// from the cache in one call.
			foreach (Int32 aliasId in aliasesToDeleteIds)
			{
				ParameterInfoCache.RemoveFromCachedParameterGroup(parameterInfo.GroupId, aliasId);
			}

			ParameterInfoCache.Remove(aliasesToDeleteIds);
		}

		internal Int32 UpdateAliasedParameter(AliasedParameterInfo aliasedParameterInfo, AliasedParameterInfo existingAliasedParameterInfo)
		{
			ExtendedParameterInfoValidator.ThrowIfNotAliasedParameter(aliasedParameterInfo);
			ExtendedParameterInfoValidator.ThrowIfParameterDeleted(aliasedParameterInfo);

			if (aliasedParameterInfo.Alias is null)
			{
				throw new ArgumentNullException(nameof(aliasedParameterInfo.Alias));
			}

			ParameterInfoValidator.FixErrors(aliasedParameterInfo);

			// A supplied existing alias takes precedence; otherwise the cache is searched by Guid.
			// Finding nothing, or an empty key, throws because this path only updates and never
			// creates.
			ExtendedParameterInfo existingParameterInfo = existingAliasedParameterInfo ?? ParameterInfoCache.Find(aliasedParameterInfo.Key.Guid) as ExtendedParameterInfo;

			if (existingParameterInfo is null || aliasedParameterInfo.Key.IsEmpty)
			{
				throw new InvalidOperationException("'UpdateAliasedParameter' is not suitable for creating aliases");
			}

			// The query is built from the alias alone, and the key Id returned is the one passed
			// in.
			Query aliasUpdateQuery = ParameterAliasesUpdateQueries.BuildUpdateAliasQuery(Database, aliasedParameterInfo.Alias);
			aliasUpdateQuery.ExecuteNonQuery();

			return aliasedParameterInfo.Key.Id;
		}

		public static AliasedParameterInfo GetAliasedParameterInfo(Int32 aliasedParameterId)
		{
			// Cached extended parameters are checked first, then the general cache. The result is
			// null when neither holds an AliasedParameterInfo for the id.
			AliasedParameterInfo aliasedParameterInfo = ParameterInfoCache.FindCachedExtendedParameter(aliasedParameterId) as AliasedParameterInfo;
			if (aliasedParameterInfo is not null)
			{
				return aliasedParameterInfo;
			}

			aliasedParameterInfo = ParameterInfoCache.Find(aliasedParameterId) as AliasedParameterInfo;
			return aliasedParameterInfo;
		}
	}
}
