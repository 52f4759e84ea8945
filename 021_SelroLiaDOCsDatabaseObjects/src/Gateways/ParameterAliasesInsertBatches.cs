/*
 * Builds the batches that persist new and edited aliases of one parameter. New aliases (Id 0) go
 * into a single multi-row insert, and edited aliases (non-zero Id) each get an update query. In
 * both paths an alias is written only when its group can be loaded by guid. The group ids gathered
 * from those aliases drive the view-rebuild batches from ParameterAliasesOptimizeQueries, which
 * are appended after the write batch. When the table supports sequenced keys, the insert path also
 * assigns generated primary keys back onto the alias objects.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System.Collections.Generic;
	using SelroLia.DOCs.Common.Extensions;
	using Database.ChangingData;
	using Data;
	using static Data.ExtendedParameters;
	using static Data.ExtendedParameters.Fields;
	using Database;
	using Reference;

	/// <summary>
	/// Батчи для добавления алиасов.
	/// </summary>
	internal static class ParameterAliasesInsertBatches
	{
		/// <summary>
		/// Добавляет в список батчей список батчей, обеспечивающий добавление алиаса параметра в базу данных.
		/// </summary>
		internal static List<Batch> BuildAddAliasesBatch(
			ExtendedParameterAliasesGateway aliasesGateway,
			ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParameterAliasesGatewayIsNull(aliasesGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			var batches = new List<Batch>(2);
			if (!parameterInfo.HasAnyAlias)
			{
				return batches;
			}

            // Key.Id == 0 проверка на то что алиас добавлен, а не изменен или иного типа.
            // Второе условие для успешного прохождения валидации на последующем шаге.
			var addingAliases = parameterInfo.Aliases.FindAll(referenceLink => referenceLink.Key.Id == 0 && !string.IsNullOrEmpty(referenceLink.Alias));
			if (addingAliases.Count == 0)
			{
				return batches;
			}

			// The batch is listed before any row is known; if no alias's group is found, it stays
			// in the list without a query.
			var aliasesInsertBatch = new Batch (aliasesGateway.Database);
			batches.Add(aliasesInsertBatch);

			var insertAliasesQuery = ParameterAliasesInsertQueries.BuildAddAliasQuery(aliasesGateway.Database);
			var extendedParameterAliasesTable = Tables.ExtendedParameterRefLinks.EnumToString();
			// This must agree with the same check in BuildAddAliasQuery. When true, the builder
			// has the PK column first and each row carries seven values; otherwise each row
			// carries six.
			var canGenerateSequence = PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(aliasesGateway.Database, extendedParameterAliasesTable);
			var editedBatchGroups = new HashSet<int>();
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(aliasesGateway);
			foreach (var item in addingAliases)
			{
				// Aliases whose group guid does not resolve to a group are skipped silently.
				var group = groupsGateway.GetParameterGroup(item.GroupKey.Guid, false, false);

				if (group == null)
				{
					continue;
				}

				// The set collapses duplicates, so each group is rebuilt once however many aliases
				// it receives.
				editedBatchGroups.Add(item.GroupId);
				if (canGenerateSequence)
				{
					// The generated key is written back into item.Key.Id, so afterwards the alias
					// no longer matches the Id == 0 filter and a repeated call would not insert it
					// again.
					item.Key.Id = PrimaryKeysGenerator.GeneratePrimaryKey(aliasesGateway.Database, extendedParameterAliasesTable);
                    insertAliasesQuery.AddRow(
                        item.Key.Id,
                        insertAliasesQuery.EscapeGuid(item.Key.Guid),
                        insertAliasesQuery.EscapeGuid(parameterInfo.Key.Guid),
                        insertAliasesQuery.EscapeGuid(item.GroupKey.Guid),
                        insertAliasesQuery.EscapeGuid(item.ClassKey.Guid),
                        insertAliasesQuery.EscapeString(item.Alias),
                        insertAliasesQuery.EscapeString(item.Comment));
				}
				else
				{
                    insertAliasesQuery.AddRow(
                        insertAliasesQuery.EscapeGuid(item.Key.Guid),
                        insertAliasesQuery.EscapeGuid(parameterInfo.Key.Guid),
                        insertAliasesQuery.EscapeGuid(item.GroupKey.Guid),
                        insertAliasesQuery.EscapeGuid(item.ClassKey.Guid),
                        insertAliasesQuery.EscapeString(item.Alias),
                        insertAliasesQuery.EscapeString(item.Comment));
				}
			}

			// The insert query is attached only when at least one row was added.
			if (editedBatchGroups.Count > 0)
			{
				aliasesInsertBatch.AddQuery(insertAliasesQuery);
			}

			// With an empty group set the rebuild helper returns no batches.
			AddRebuildGroupsViewsBatches(aliasesGateway, editedBatchGroups, batches, parameterInfo);

			return batches;
		}

		/// <summary>
		/// Добиавляет в список батчей список батчей, обеспечивающий обновление алиаса параметра в базе данных.
		/// </summary>
		internal static List<Batch> BuildUpdateAliasesBatch(
			ExtendedParameterAliasesGateway aliasesGateway,
			ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfParameterAliasesGatewayIsNull(aliasesGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			var batches = new List<Batch>(2);
			if (!parameterInfo.HasAnyAlias)
			{
				return batches;
			}

			// A non-zero Id marks an alias already stored; aliases with empty text are skipped, as
			// in the insert path.
			var editingLinks = parameterInfo.Aliases.FindAll(referenceLink => referenceLink.Key.Id != 0 && !string.IsNullOrEmpty(referenceLink.Alias));
			if (editingLinks.Count == 0)
			{
				return batches;
			}

			var aliasesUpdateBatch = new Batch(aliasesGateway.Database);
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(aliasesGateway);
			var editedBatchGroups = new HashSet<int>();
			foreach (var item in editingLinks)
			{
				var group = groupsGateway.GetParameterGroup(item.GroupKey.Guid, false, false);
				if (group != null)
				{
					editedBatchGroups.Add(group.Key.Id);
					var updateAliasQuery = ParameterAliasesUpdateQueries.BuildUpdateAliasQuery(aliasesGateway.Database, item);
					aliasesUpdateBatch.AddQuery(updateAliasQuery);
				}
			}

			// Unlike the insert path, the update batch is listed only when some alias's group was
			// found, so the result can be empty.
			if (editedBatchGroups.Count > 0)
			{
				batches.Add(aliasesUpdateBatch);
			}

			AddRebuildGroupsViewsBatches(aliasesGateway, editedBatchGroups, batches, parameterInfo);

			return batches;
		}

		/// <summary>
		/// Rebuild batches are appended after the write batch, so in the returned list they follow
		/// the alias row changes.
		/// </summary>
		private static void AddRebuildGroupsViewsBatches(
			ExtendedParameterAliasesGateway gateway,
			IReadOnlyCollection<int> groups,
			List<Batch> batches,
			ExtendedParameterInfo parameterInfo)
		{
			var groupsBatches = ParameterAliasesOptimizeQueries.BuildGroupsViewsBatches(gateway, groups, parameterInfo);
			batches.AddRange(groupsBatches);
		}
	}
}
