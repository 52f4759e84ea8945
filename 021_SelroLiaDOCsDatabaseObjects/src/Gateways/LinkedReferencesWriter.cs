/*
 * Saves a parameter's links to reference groups and their aliases inside one database session.
 * Stale group and link rows are deleted, links without ids are inserted and the other current
 * links are updated. Stored values tied to removed links are then deleted. All of these queries go
 * into one batch, which runs before the group views are dropped, rebuilt and optimized. The
 * session is committed only after the views are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	#region LinkedReferencesWriter

	/// <summary>
	/// Stateless helper with a single entry point, so every caller shares the same ordering of
	/// deletes, inserts, updates and view rebuilds.
	/// </summary>
	static class LinkedReferencesWriter
	{
		#region Public Methods

		/// <summary>
		/// Сохраняет ссылки параметра на группы справочников, очищая устаревшую информацию.
		/// </summary>
		/// <param name="parametersGateway"><see cref="IParametersGateway"/>, к которым привязан параметр.</param>
		/// <param name="parameterInfo">Параметр.</param>
		/// <param name="existingParameter">Ранее сохранённый параметр.</param>
		/// <param name="detachedReferenceLinks">Открепившиеся ссылки.</param>
		internal static void SaveReferenceLinks(
			IParametersGateway parametersGateway, ExtendedParameterInfo parameterInfo, ExtendedParameterInfo existingParameter, ExtendedParameterReferenceLink[] detachedReferenceLinks = null)
		{
			// Both arguments are checked before any database read.
			ArgumentsValidator.ThrowIfParametersGatewayIsNull(parametersGateway);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			// Ids of references linked to the parameter are read before anything changes. After
			// the group-linked ones are removed, the remaining ids decide which group views are
			// dropped and rebuilt at the end.
			List<int> linkedReferencesIds = ParametersAliasesReader.ReadParameterReferencesIds(
				parametersGateway.Database, parameterInfo.Key.Guid);

			// Удаляем справочники, с группами которых связан параметр.
			linkedReferencesIds.RemoveAll(referenceId => parameterInfo.IsLinkedToGroup(referenceId));

			// Explicit detached links win. Otherwise the removed links are the old aliases minus
			// the current ones, compared by the element type's equality. A null existing parameter
			// or a null alias list yields an empty sequence.
			IEnumerable<ExtendedParameterReferenceLink> removedReferenceLinks = detachedReferenceLinks ??
			                                                                    existingParameter?.Aliases?.Except(parameterInfo.Aliases) ??
			                                                                    Array.Empty<ExtendedParameterReferenceLink>();

			bool hasAnyNotAnAlias = removedReferenceLinks.Any(referenceLink => string.IsNullOrEmpty(referenceLink.Alias));
			// If any removed link has an empty alias, the parameter's own id is passed to the view
			// rebuild, otherwise 0. The same flag gates the deletion of values stored without
			// links.
			int initialRowId = hasAnyNotAnAlias ? parameterInfo.Key.Id : 0;

			// Queries are only collected here. Nothing reaches the database until the execute call
			// further down. If an exception is thrown before the commit, the session is disposed
			// without committing.
			Batch batch = new Batch(parametersGateway.Database);
			using (DatabaseSession session = new DatabaseSession(parametersGateway.Database))
			{
				// Удаляем ссылки на группы, указанные на параметре.
				List<Guid> linkedGroupsGuids = parameterInfo.Aliases
					.Where(linkedReference => string.IsNullOrEmpty(linkedReference.Alias))
					.Select(linkedReference => linkedReference.GroupKey.Guid)
					.ToList();
				// Only current aliases with an empty alias text contribute their group guids to
				// this delete.
				DeleteQueryBuilder deleteGroupsReferenceLinksQuery = ParameterAliasesDeleteQueries.BuildDeleteGroupsReferenceLinksQuery(
					parametersGateway.Database, parameterInfo, linkedGroupsGuids, notForGroups: false);
				batch.AddQuery(deleteGroupsReferenceLinksQuery);

				List<Guid> notSavedReferenceLinksGuids = parameterInfo.Aliases.Select(linkedReference => linkedReference.Key.Guid).ToList();
				// The second delete is built from the guids of all current aliases. It is skipped
				// when the parameter has no aliases.
				if (notSavedReferenceLinksGuids.Count > 0)
				{
					deleteGroupsReferenceLinksQuery = ParameterAliasesDeleteQueries.BuildDeleteReferenceLinksQuery(
						parametersGateway.Database, parameterInfo, notSavedReferenceLinksGuids);
					batch.AddQuery(deleteGroupsReferenceLinksQuery);
				}

				// Создаём синонимы, которые не имеют идентификаторов.
				IEnumerable<ExtendedParameterReferenceLink> referenceLinksToCreate = parameterInfo.Aliases.Where(
					linkedReference => linkedReference.Key.Id == 0 && string.IsNullOrEmpty(linkedReference.Alias));
				if (referenceLinksToCreate.Any())
				{
					string aliasesTableName = Tables.ExtendedParameterRefLinks.EnumToString();
					// When the links table supports sequenced keys, ids are generated here and
					// written as the first column. Otherwise each row has one column fewer and the
					// id is left to the database.
					bool canGenerateId = PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(
						parametersGateway.Database, aliasesTableName);

					InsertMultipleRowsQueryBuilder insertQuery = ParameterAliasesInsertQueries.BuildAddAliasQuery(parametersGateway.Database);
					foreach (ExtendedParameterReferenceLink referenceLink in referenceLinksToCreate)
					{
						// A missing guid is replaced in place, so the caller's link object also
						// receives it.
						if (referenceLink.Key.Guid == Guid.Empty)
							referenceLink.Key.Guid = Guid.NewGuid();

						if (canGenerateId)
						{
							// The generated id is stored on the link object itself as well as in
							// the inserted row.
							referenceLink.Key.Id = PrimaryKeysGenerator.GeneratePrimaryKey(parametersGateway.Database, aliasesTableName);
							insertQuery.AddRow(
								referenceLink.Key.Id,
								insertQuery.EscapeGuid(referenceLink.Key.Guid),
								insertQuery.EscapeGuid(parameterInfo.Key.Guid),
								insertQuery.EscapeGuid(referenceLink.GroupKey.Guid),
								insertQuery.EscapeGuid(referenceLink.ClassKey.Guid),
								insertQuery.EscapeString(referenceLink.Alias),
								insertQuery.EscapeString(referenceLink.Comment));
						}
						else
						{
							insertQuery.AddRow(
								insertQuery.EscapeGuid(referenceLink.Key.Guid),
								insertQuery.EscapeGuid(parameterInfo.Key.Guid),
								insertQuery.EscapeGuid(referenceLink.GroupKey.Guid),
								insertQuery.EscapeGuid(referenceLink.ClassKey.Guid),
								insertQuery.EscapeString(referenceLink.Alias),
								insertQuery.EscapeString(referenceLink.Comment));
						}
					}
					// All new links go into a single multi-row insert.
					batch.AddQuery(insertQuery);
				}

				// Обновляем остальные синонимы.
				IEnumerable<ExtendedParameterReferenceLink> referenceLinksToUpdate = parameterInfo.Aliases.Except(referenceLinksToCreate);
				if (referenceLinksToUpdate.Any())
				{
					foreach (ExtendedParameterReferenceLink referenceLink in referenceLinksToUpdate)
					{
						// Each remaining link gets its own update query.
						UpdateQueryBuilder updateAliasesQuery = ParameterAliasesUpdateQueries.BuildUpdateAliasQuery(
							parametersGateway.Database, referenceLink);
						batch.AddQuery(updateAliasesQuery);
					}
				}

				// Удаляем записи о сохранённых значениях параметра.
				IEnumerable<IGrouping<int, ExtendedParameterReferenceLink>> removedReferenceLinkGroups =
					removedReferenceLinks.GroupBy(referenceLink => referenceLink.GroupId);
				foreach (IGrouping<int, ExtendedParameterReferenceLink> removedReferenceLinkGroup in removedReferenceLinkGroups)
				{
					// Each group id is wrapped as a one-element list, because the delete builders
					// take a list of groups.
					List<int> groupKeyArray = new List<int>(1) { removedReferenceLinkGroup.Key };
					foreach (ExtendedParameterReferenceLink referenceLink in removedReferenceLinkGroup)
					{
						// Values are deleted through the parameter found in the cache under the
						// link's id. A link whose id is not cached is skipped and none of its
						// values are deleted.
						ExtendedParameterInfo referenceSourceParameter = ParameterInfoCache.FindCachedExtendedParameter(referenceLink.Key.Id);
						if (referenceSourceParameter == null)
							continue;
						Batch deleteValuesBatch = ExtendedParameterValuesDeleteQueries.BuildDeleteParameterValuesBatch(
							parametersGateway.Database, referenceSourceParameter, groupKeyArray);
						batch.AddBatch(deleteValuesBatch);
					}

					// Удаляем записи о значениях параметра, которые были добавлены без ссылок.
					if (hasAnyNotAnAlias && !parameterInfo.Aliases.Any(a => a.ClassId == 0 && a.GroupId == removedReferenceLinkGroup.Key))
					{
						// Runs only when a removed link had no alias and no current alias with
						// class id 0 still points to this group.
						Batch deleteValuesBatch = ExtendedParameterValuesDeleteQueries.BuildDeleteParameterValuesBatch(
							parametersGateway.Database, parameterInfo, groupKeyArray);
						batch.AddBatch(deleteValuesBatch);
					}
				}

				// The batch runs first, so the views are rebuilt from the updated link rows.
				batch.Execute();

				// Пересоздаём представления групп.
				ParameterAliasesOptimizeQueries.BuildDropGroupsViewBatches(parametersGateway.Gateway, linkedReferencesIds, parameterInfo).Execute();
				// Views are dropped before they are built again, and both steps use the same
				// reference ids.
				ParameterAliasesOptimizeQueries.BuildGroupsViewsBatches(parametersGateway.Gateway, linkedReferencesIds, parameterInfo, initialRowId).Execute();

				// Optimization runs last, over the freshly built views.
				ParameterAliasesOptimizeQueries.BuildOptimizeViewsBatches(parametersGateway.Gateway, parameterInfo).Execute();

				// Without this commit the session discards every change made above.
				session.Commit();
			}
		}

		#endregion
	}

	#endregion
}
