/*
 * Migrates a database to per-link structure types in three steps, and stops early when the
 * structure-types group or either of its two required parameters is missing. First, every
 * non-default structure-type record gets its parent set to the default record's guid. Next, each
 * nomenclature hierarchy link is split so that every row carries exactly one structure type: the
 * first type stays on the existing row and each further type gets a copied row. Where design
 * contexts are supported, originals and their substitutes are converted together, so that each
 * substitute points at the original-side row with the same type. Finally, the default value of the
 * structure-type configuration criterion is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Parameters;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Setup action run through the SetupAction base. All of its state lives in locals and in the
	/// two guid fields at the end of the class.
	/// </summary>
	internal sealed class UpdateStructureTypesAction : SetupAction
	{
		#region Public properties

		public override bool Visible => true;

		public override string ActionComment => ServerResources.Strings.Texts.UpdateStructureTypesAction;

		#endregion

		#region Methods

		/// <summary>
		/// The order matters. Link conversion and the configurator update run only after
		/// TryUpdateStructureTypesReference succeeds, so a database without the structure-types
		/// group or its two parameters is left untouched.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(database, DefaultSession);
			ParameterGroup structureTypesGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true, true, true, true);

			// у нас еще нет группы Типы Структур, значит нет и параметра с кол-вом структур в ней
			if (structureTypesGroup == null)
			{
				return;
			}

			// Returns false only when the IsDefault or ParentStructureGuid parameter is absent. In
			// that case neither links nor configurator data are touched.
			if (!TryUpdateStructureTypesReference(parameterGroupsGateway, structureTypesGroup))
			{
				return;
			}

			// Links are converted before the configurator dataset. A missing configurator item
			// throws there, which ends the action after the links are written.
			CreateStructureTypesHierarchyLinksInNomenclature(database, parameterGroupsGateway);
			UpdateConfiguratorDataset(database, parameterGroupsGateway);
		}

		/// <summary>
		/// Reloads every non-deleted structure-type record with just its two relevant values and
		/// points each non-default record at the default one. For example, with records A
		/// (default), B and C, both B and C get ParentStructureGuid = A.Guid and A keeps its own
		/// value. All records are then written back in one UpdateRecords call.
		/// </summary>
		private static bool TryUpdateStructureTypesReference(ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroup structureTypesGroup)
		{
			var structureTypesGateway = new ReferenceGateway(parameterGroupsGateway, structureTypesGroup);

			var isDefaultParameter =
				structureTypesGroup.Parameters.FirstOrDefault(
					x => x.Key.Guid == SystemStructureTypesReferenceFields.IsDefault);
			if (isDefaultParameter == null)
			{
				return false;
			}

			var parentStructureGuidParameter =
				structureTypesGateway.Group.Parameters.FirstOrDefault(
					x => x.Key.Guid == SystemStructureTypesReferenceFields.ParentStructureGuid);
			if (parentStructureGuidParameter == null)
			{
				return false;
			}

			// Deleted records are skipped, and only the two parameter ids added below are loaded.
			// The ParameterId lookups that follow depend on exactly those values being present.
			var loadSettings = new DataLoadSettings
			{
				LoadChildrenCount = true,
				Deleted = DeletedLoadSettings.NotLoad,
			};

			loadSettings.LoadParameters.Parameters.AddRange(
				new[]
				{
					isDefaultParameter.Key.Id, parentStructureGuidParameter.Key.Id,
				});

			var allData = ReferenceDataReader.GetReferenceData(
				structureTypesGateway, loadSettings, 0, 0, false);

			// The default is the first record whose IsDefault value is a boxed bool equal to true.
			// A null, missing or non-bool value counts as not default.
			var defaultStructure = allData.FirstOrDefault(
				x => x.Parameters.FirstOrDefault(y => y.ParameterId == isDefaultParameter.Key.Id)?.Value is bool b && b);

			foreach (var data in allData)
			{
				if (data.Key == defaultStructure.Key)
				{
					continue;
				}

				var parentStructureGuidParameterValue =
					data.Parameters.FirstOrDefault(y => y.ParameterId == parentStructureGuidParameter.Key.Id);

				// Records that have no loaded ParentStructureGuid value are left as they are, but
				// they are still passed to UpdateRecords.
				if (parentStructureGuidParameterValue != null)
				{
					parentStructureGuidParameterValue.Value = defaultStructure.Key.Guid;
				}
			}

			structureTypesGateway.UpdateRecords(allData, true, null, null);
			return true;
		}

		/// <remarks>
		/// Создает копии всех линков с типами структур = 0 для каждого типа структуры
		/// </remarks>
		private void CreateStructureTypesHierarchyLinksInNomenclature(
			DatabaseGateway database, ParameterGroupsGateway parameterGroupsGateway)
		{
			// Alias for the UsingInStructures table, which holds one row per link id and structure
			// type id pair read below.
			var structureTypesQueryAlias = AliasBuilder.BuildForEnumTable(SystemTables.UsingInStructures);
			// This call may switch on SupportsStructureTypes and add the ObjectType column before
			// any link is read. A null result means there is no nomenclature group, so nothing is
			// converted.
			ParameterGroup nomenclatureReference = GetPreparedNomenclatureReference(database, parameterGroupsGateway);
			if (nomenclatureReference == null)
			{
				return;
			}

			var hierarchyGateway = new ComplexHierarchyReferenceGateway(nomenclatureReference, database, DefaultSession);
			var hierarchyLinksGroup = hierarchyGateway.HierarchyGroup;
			var hierarchyJoinAlias = AliasBuilder.BuildForGroup(hierarchyLinksGroup);
			// A separate alias for the EXISTS subquery lets its term compare the inner hierarchy
			// row with the outer joined row instead of itself.
			var innerHierarchyAlias = "Inner_" + hierarchyJoinAlias;

			// Segment size for conversion: plain links go in segments of 200000, and originals
			// with their substitutes in segments of 100000.
			const int max = 200000;

			hierarchyLinksGroup.SupportsStructureTypes = true;

			var supportsDesignContexts = hierarchyGateway.MasterGroup.SupportsDesignContexts;
			// Selects the link id and structure type id, and SubstitutedLink from the hierarchy
			// alias only when design contexts are supported. That join is added by
			// AddOriginalsTerms, so without design contexts the query reads just the two
			// UsingInStructures columns.
			SelectQueryBuilder BuildMainQuery() =>
              SelectQueryBuilder.Create(
                  SystemTables.UsingInStructures, structureTypesQueryAlias,
                  database)
                  .AddField(structureTypesQueryAlias, UsingInStructures.NomenclatureLinkId)
                  .AddField(structureTypesQueryAlias, UsingInStructures.StructureTypeId)
                  .AddFieldIf(supportsDesignContexts, hierarchyJoinAlias, SystemFields.SubstitutedLink);

			// Left-joins the hierarchy row by link id and adds a constant HasSubstitutes column (1
			// or 0). It keeps only rows for which some hierarchy link does, or does not, have
			// SubstitutedLink equal to this row's link id. An original whose SubstitutedLink
			// equals its own id therefore falls in the true case.
			void AddOriginalsTerms(SelectQueryBuilder query, bool forTrueCase)
			{
				const string trueFalseFieldAlias = "HasSubstitutes";

				var hasLinksQuery =
					SelectQueryBuilder.Create(hierarchyLinksGroup, innerHierarchyAlias, database)
									  .AddValueField(1)
									  .WithTerm(
										  innerHierarchyAlias, SystemFields.SubstitutedLink, OperationType.Equal,
										  hierarchyJoinAlias,
										  SystemFields.LinkId);

				// The constant comes after SubstitutedLink, so the reader finds the flag at the
				// fourth column.
				query.AddValueField(forTrueCase ? 1 : 0, trueFalseFieldAlias);

				query.AddJoin(hierarchyLinksGroup, hierarchyJoinAlias, JoinType.LeftOuter)
					 .On.AddTerm(
						 structureTypesQueryAlias, UsingInStructures.NomenclatureLinkId, OperationType.Equal, hierarchyJoinAlias,
						 SystemFields.LinkId);

				if (forTrueCase)
				{
					query.Where.AddOneOfExistsTerm(hasLinksQuery);
				}
				else
				{
					query.Where.AddOneOfNotExistsTerm(hasLinksQuery);
				}
			}

			// noOriginalLinks maps a link id to its structure type ids. originalLinks maps an
			// original link id to its own types plus the types of each substitute, keyed by the
			// substitute's id.
			var noOriginalLinks = new Dictionary<int, List<int>>();
			var originalLinks = new Dictionary<int, OriginalLinkData>();
			var queryToReadLinks = BuildMainQuery();

			// The flagged half (1) and the complementary half (0) are combined into one result
			// set, so one pass of the reader sees both kinds of row.
			if (supportsDesignContexts)
			{

				AddOriginalsTerms(queryToReadLinks, true);

				var queryByTrueCase = BuildMainQuery();
				AddOriginalsTerms(queryByTrueCase, false);

				var union = queryToReadLinks.AddUnion(true);
				queryToReadLinks.All = true;
				union.AddSelectQuery(queryByTrueCase, true);
			}

			using (new DatabaseSession(database))
			{
				using (var reader = queryToReadLinks.ExecuteReader())
				{
					while (reader.Read())
					{
						// Column order: link id, structure type id, then, with design contexts,
						// SubstitutedLink (null read as 0) and the flag.
						var i = 0;
						var objectId = reader.GetInt32(i++);
						var linkStructureTypeId = reader.GetInt32(i++);
						if (supportsDesignContexts)
						{
							var linkOriginalId = reader.GetInt32NullableAsZero(i++);
							var isOriginalLink = reader.GetInt32(i++) == 1;

							// A link that some row substitutes collects its own types under its
							// own id.
							if (isOriginalLink)
							{
								originalLinks.GetOrAdd(objectId, () => new OriginalLinkData()).LinkData.StructureTypesIds.Add(linkStructureTypeId);
								continue;
							}

							// An unflagged link with a positive SubstitutedLink is a substitute.
							// Its types are stored under its original's entry, so both are
							// converted in the same segment.
							if (linkOriginalId > 0)
							{
								originalLinks.GetOrAdd(linkOriginalId, () => new OriginalLinkData()).SubstitutesData.GetOrAdd(objectId, () => new HierarchyLinkReadedData()).StructureTypesIds.Add(linkStructureTypeId);
								continue;
							}
						}

						// All remaining rows, and every row when design contexts are off, go here.
						// For example, rows (7,1) and (7,2) give noOriginalLinks[7] = [1,2].
						noOriginalLinks.GetOrAdd(objectId, () => new List<int>()).Add(linkStructureTypeId);
					}
				}
			}

			if (supportsDesignContexts)
			{
				// Originals and their substitutes are converted before plain links. Each segment
				// is read and written on its own.
				foreach (var split in originalLinks.SplitBySegments(max / 2))
				{
					var originalLinkDictionary = split.ToDictionary(x => x.Key, x => x.Value);
					ConvertHierarchyLinksPart(hierarchyGateway, database, originalLinkDictionary);
				}
			}

			foreach (var split in noOriginalLinks.SplitBySegments(max))
			{
				var noOriginalLinkDictionary = split.ToDictionary(x => x.Key, x => x.Value);
				ConvertHierarchyLinksPart(parameterGroupsGateway, hierarchyGateway, database, noOriginalLinkDictionary);
			}
		}

		/// <summary>
		/// Plain conversion: the first structure type of each link overwrites the existing row's
		/// ObjectType and every further type becomes a copy. For example, link PK 50 with guid G
		/// and types [3,5,8] keeps type 3, and two copies get types 5 and 8 with new guids and link
		/// ids. links[G] then lists both new guids, which drives the copying of applicability
		/// records.
		/// </summary>
		private static void ConvertHierarchyLinksPart(ParameterGroupsGateway parameterGroupsGateway,
			ComplexHierarchyReferenceGateway hierarchyGateway, DatabaseGateway database,
			Dictionary<int, List<int>> hierarchyLinkStructureTypesDictionary)
		{
			var hierarchyLinksGroup = hierarchyGateway.HierarchyGroup;
			// The query filters on the given link ids and appends ActualVersion last, which is why
			// it is read at FieldCount - 1.
			var queryToRead = BuildGetLinksQuery(hierarchyGateway, database, hierarchyLinkStructureTypesDictionary.Keys);

			var hierarchyLinkReadedDataDictionary = new Dictionary<int, HierarchyLinkReadedData>();

			using (new DatabaseSession(database))
			{
				using (var reader = queryToRead.ExecuteReader())
				{
					while (reader.Read())
					{
						var hierarchyLinkData = LinksReader.CreateLink(hierarchyGateway, reader);
						if (hierarchyLinkData != null)
						{
							var setActualVersion = reader.GetInt32(reader.FieldCount - 1);
							// Entries are keyed by PK, while the type list is looked up by link
							// Id. That Id is present because the query filtered on exactly these
							// keys.
							hierarchyLinkReadedDataDictionary.Add(hierarchyLinkData.PK,
								new HierarchyLinkReadedData
									{
										HierarchyLinkData = hierarchyLinkData,
										ActualVersion = setActualVersion,
										StructureTypesIds = hierarchyLinkStructureTypesDictionary[hierarchyLinkData.Id].ToList()
									});
						}
					}
				}
			}

			var links = new Dictionary<Guid, List<Guid>>();
			var hierarchyLinksToCreateDictionary = new List<HierarchyLinkCreationData>();
			var linksPKToUpdate = new Dictionary<int, CommonLinkUpdateData>();

			foreach (var item in hierarchyLinkReadedDataDictionary)
			{
				var linkPk = item.Key;
				var link = item.Value;
				var hierarchyLinkData = link.HierarchyLinkData;
				var pkLinkGuid = hierarchyLinkData.Guid;

				// первый обновим существующий
				var modifying = link.StructureTypesIds[0];
				link.StructureTypesIds.Remove(modifying);
				linksPKToUpdate.Add(linkPk, new CommonLinkUpdateData { StructureTypeId = modifying });
				// The original guid is saved in pkLinkGuid before the shared link data's Guid is
				// cleared. Every copy below reuses this same HierarchyLinkData object.
				hierarchyLinkData.Guid = Guid.Empty;

				// остальные создадим
				if (link.StructureTypesIds.Count != 0)
				{
					links.Add(pkLinkGuid, new List<Guid>());
					var createdLinksGuids = links[pkLinkGuid];

					foreach (var structureTypeId in link.StructureTypesIds)
					{
						var hierarchyLinkCreateData = new HierarchyLinkCreationData
						{
							LinkData = link.HierarchyLinkData,
							ActualVersion = link.ActualVersion,
							Guid = Guid.NewGuid(),
							Id = HierarchyRecordsIdGenerator.GetNewLinkId(hierarchyLinksGroup, hierarchyGateway, false),
							CommonData = new CommonLinkUpdateData
							{
								StructureTypeId = structureTypeId,
							}
						};
						createdLinksGuids.Add(hierarchyLinkCreateData.Guid);
						hierarchyLinksToCreateDictionary.Add(hierarchyLinkCreateData);
					}
				}
			}

			// The rows are written first, then applicability records are copied for the new link
			// guids.
			WriteConvertedLinks(hierarchyGateway, database, hierarchyLinksToCreateDictionary, linksPKToUpdate);

			UpdateApplicability(parameterGroupsGateway, links);
		}

		/// <remarks>
		/// Создает строки только для тех типов структур, использование которых осуществлялось для бывших 0 модификаций. Затем обновляет типы структур созданных записывая их в текущую связку
		/// </remarks>
		private void ConvertHierarchyLinksPart(ComplexHierarchyReferenceGateway hierarchyGateway, DatabaseGateway database, Dictionary<int, OriginalLinkData> hierarchyLinkStructureTypesDictionary)
		{
			var hierarchyLinksGroup = hierarchyGateway.HierarchyGroup;
			// Reads both the originals and every substitute collected under them in this segment.
			var queryToRead = BuildGetLinksQuery(hierarchyGateway, database, hierarchyLinkStructureTypesDictionary.Keys.Union(hierarchyLinkStructureTypesDictionary.Values.SelectMany(x => x.SubstitutesData.Keys.ToList())));
			using (new DatabaseSession(database))
			{
				using (var reader = queryToRead.ExecuteReader())
				{
					while (reader.Read())
					{
						var hierarchyLinkData = LinksReader.CreateLink(hierarchyGateway, reader);
						if (hierarchyLinkData != null)
						{
							var setActualVersion = reader.GetInt32(reader.FieldCount - 1);
							// A positive SubstitutedLinkId different from the row's own Id marks a
							// substitute, which is filed under its original. Any other row is
							// treated as an original. A row that matches no expected entry throws
							// InvalidOperationException.
							if (hierarchyLinkData.SubstitutedLinkId > 0 && hierarchyLinkData.SubstitutedLinkId != hierarchyLinkData.Id)
							{
								if (!hierarchyLinkStructureTypesDictionary[hierarchyLinkData.SubstitutedLinkId].SubstitutesData.TryGetValue(hierarchyLinkData.Id, out var hierarchyLinkValues))
								{
									throw new InvalidOperationException("ConvertHierarchyLinksPart");
								}

								hierarchyLinkValues.HierarchyLinkData = hierarchyLinkData;
								hierarchyLinkValues.ActualVersion = setActualVersion;
							}
							else
							{
								if (!hierarchyLinkStructureTypesDictionary.TryGetValue(hierarchyLinkData.Id, out var hierarchyLinkValues))
								{
									throw new InvalidOperationException("ConvertHierarchyLinksPart");
								}

								hierarchyLinkValues.LinkData.HierarchyLinkData = hierarchyLinkData;
								hierarchyLinkValues.LinkData.ActualVersion = setActualVersion;
							}
						}
					}
				}
			}

			var linksPKToUpdate = new Dictionary<int, CommonLinkUpdateData>();
			var hierarchyLinksToCreateDictionary = new List<HierarchyLinkCreationData>();
			foreach (var originalLink in hierarchyLinkStructureTypesDictionary)
			{
				var originalLinkData = originalLink.Value;
				var originalLinkDataHierarchyLink = originalLinkData.LinkData.HierarchyLinkData;
				// An original whose row was not returned is skipped together with all its
				// substitutes.
				if (originalLinkDataHierarchyLink == null)
				{
					continue;
				}

				var firstOriginalLink = true;
				// For an original row, OriginalId and ConflictType are written as 0. A row filed
				// as original that substitutes another link keeps its SubstitutedLinkId and its
				// conflict value.
				var isOriginalLink = originalLinkDataHierarchyLink.Id == originalLinkDataHierarchyLink.SubstitutedLinkId;
				foreach (var structureTypeId in originalLinkData.LinkData.StructureTypesIds)
				{
					if (firstOriginalLink)
					{
						// For example, original 10 with types [1,2] gives the map {1:10, 2:N}. Row
						// 10 gets type 1 and a copy with new id N gets type 2.
						originalLinkData.StructureTypeToOriginalIdMap.Add(structureTypeId, originalLinkDataHierarchyLink.Id);
						linksPKToUpdate.Add(originalLinkDataHierarchyLink.PK, new CommonLinkUpdateData
						{
							StructureTypeId = structureTypeId,
							OriginalId = isOriginalLink ? 0 : originalLinkDataHierarchyLink.SubstitutedLinkId,
							ConflictType = isOriginalLink ? 0 : originalLinkDataHierarchyLink.ConflictWithSubstitutedLink
						});
						firstOriginalLink = false;
					}

					else
					{
						var createData = new HierarchyLinkCreationData
						{
							LinkData = originalLinkDataHierarchyLink,
							ActualVersion = originalLinkData.LinkData.ActualVersion,
							Id = HierarchyRecordsIdGenerator.GetNewLinkId(hierarchyLinksGroup, hierarchyGateway, false),
							Guid = Guid.NewGuid(),
							CommonData = new CommonLinkUpdateData
							{
								StructureTypeId = structureTypeId,
								OriginalId = isOriginalLink ? 0 : originalLinkDataHierarchyLink.SubstitutedLinkId,
								ConflictType = isOriginalLink ? 0 : originalLinkDataHierarchyLink.ConflictWithSubstitutedLink
							}
						};

						originalLinkData.StructureTypeToOriginalIdMap.Add(structureTypeId, createData.Id);
						hierarchyLinksToCreateDictionary.Add(createData);
					}
				}

				foreach (var substitute in originalLinkData.SubstitutesData)
				{
					var substituteValues = substitute.Value;
					var firstSubstituteLink = true;

					// True when the original is not deleted and the substitute has at least one
					// type that the original lacks.
					var setLinkNotDeleted = !originalLinkData.LinkData.HierarchyLinkData.Deleted &&
						substituteValues.StructureTypesIds.Any(structureType =>
							!originalLinkData.StructureTypeToOriginalIdMap.ContainsKey(structureType));

					var prevSubstituteConflict = substituteValues.HierarchyLinkData.ConflictWithSubstitutedLink;
					var actualConflict = 0;
					foreach (var originalLinkId in substituteValues.StructureTypesIds)
					{
						// If the original lacks this type, TryGetValue yields 0, so the substitute
						// row gets OriginalId 0.
						if (originalLinkData.StructureTypeToOriginalIdMap.TryGetValue(originalLinkId, out var originalLink1))
						{
							// A conflict of 1 is cleared to 0 only when setLinkNotDeleted holds.
							// Other values are copied. When the type is not found, actualConflict
							// is not reassigned and keeps its value from the previous type (0 at
							// the start).
							actualConflict = setLinkNotDeleted && prevSubstituteConflict == 1 ? 0 : prevSubstituteConflict;
						}

						// For example, with the map {1:10, 2:N}, substitute 20 with types [2,3]
						// and conflict 1: row 20 gets type 2, OriginalId N and conflict 0, and a
						// copy gets type 3 with OriginalId 0 and conflict 0.
						if (firstSubstituteLink)
						{
							linksPKToUpdate.Add(substituteValues.HierarchyLinkData.PK,
								new CommonLinkUpdateData
								{
									StructureTypeId = originalLinkId,
									OriginalId = originalLink1,
									ConflictType = actualConflict,
								});
							firstSubstituteLink = false;
						}

						else
						{
							var createData = new HierarchyLinkCreationData
							{
								LinkData = substituteValues.HierarchyLinkData,
								ActualVersion = substituteValues.ActualVersion,
								Id = HierarchyRecordsIdGenerator.GetNewLinkId(hierarchyLinksGroup, hierarchyGateway, false),
								Guid = Guid.NewGuid(),
								CommonData = new CommonLinkUpdateData
								{
									OriginalId = originalLink1,
									StructureTypeId = originalLinkId,
									ConflictType = actualConflict
								}
							};

							hierarchyLinksToCreateDictionary.Add(createData);
						}
					}
				}
			}

			WriteConvertedLinks(hierarchyGateway, database, hierarchyLinksToCreateDictionary, linksPKToUpdate);
		}

		/// <summary>
		/// Reads full hierarchy rows through ParametersBuilder for the given LinkId values, with
		/// ActualVersion added after them. Both converters read LinksReader.CreateLink's fields
		/// first and then the last column.
		/// </summary>
		private static SelectQueryBuilder BuildGetLinksQuery(ComplexHierarchyReferenceGateway hierarchyGateway,
			DatabaseGateway database, IEnumerable<int> linkIds)
		{
			var queryToRead = SelectQueryBuilder.Create(hierarchyGateway.HierarchyGroup, database);

			ParametersBuilder.AddFields(hierarchyGateway, queryToRead, false, true);
			queryToRead.WithOneOfTerm(SystemFields.LinkId, linkIds);
			queryToRead.AddField(SystemFields.ActualVersion);
			return queryToRead;
		}

		/// <summary>
		/// Updates the existing rows by Id in segments of MaxRowsPerInsert, then inserts all copies
		/// in segments of the same size collected into one Batch. The updates run before the batch.
		/// </summary>
		private static void WriteConvertedLinks(ComplexHierarchyReferenceGateway hierarchyGateway, DatabaseGateway database, IEnumerable<HierarchyLinkCreationData> hierarchyLinksToCreateDictionary, Dictionary<int, CommonLinkUpdateData> linksPKToUpdate)
		{
			var hierarchyLinksGroup = hierarchyGateway.HierarchyGroup;
			var importContextForStructureTypesCreation = new ImportContext(database, ImportMode.ConvertFromPreviousVersion, false)
			{
				SendVersionAndDates = true,
			};

			if (!linksPKToUpdate.IsNullOrEmpty())
			{
				foreach (var split in linksPKToUpdate.SplitBySegments(database.Features.MaxRowsPerInsert))
				{
					var hierarchyLinkTableAlias = hierarchyGateway.Alias(hierarchyLinksGroup);
					var dataTableAlias = "u_" + hierarchyLinkTableAlias;
					var queryToUpsertLinks = UpdateQueryBuilder.Create(hierarchyLinksGroup.TableName, database);
					queryToUpsertLinks.TableAlias = hierarchyGateway.Field(hierarchyLinkTableAlias);

					// One multi-row update per segment, keyed on the Id column, with values taken
					// from the dictionary keys (the PKs).
					queryToUpsertLinks.UseMultipleOptions(split.Count);
					queryToUpsertLinks.MultipleOptions.DataTableAlias = dataTableAlias;
					queryToUpsertLinks.MultipleOptions.AddUpdateOnField(SystemFields.Id);

					queryToUpsertLinks.SetFieldValues(SystemFields.Id, split.Select(x => x.Key));
					queryToUpsertLinks.SetFieldValues(SystemFields.ObjectType, split.Select(pair => pair.Value.StructureTypeId));
					// SubstitutedLink and ConflictWithSubstitutedLink are written only for
					// design-context groups. Otherwise those values in CommonLinkUpdateData are
					// ignored.
					if (hierarchyGateway.MasterGroup.SupportsDesignContexts)
					{
						queryToUpsertLinks.SetFieldValues(SystemFields.SubstitutedLink, split.Select(x => x.Value.OriginalId));
						queryToUpsertLinks.SetFieldValues(SystemFields.ConflictWithSubstitutedLink, split.Select(x => x.Value.ConflictType));
					}

					queryToUpsertLinks.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
			}

			if (!hierarchyLinksToCreateDictionary.IsNullOrEmpty())
			{
				var batch = new Batch(database);
				foreach (var split in
					hierarchyLinksToCreateDictionary.SplitBySegments(database.Features.MaxRowsPerInsert))
				{
					var query = InsertQueryBuilder.Create(hierarchyLinksGroup, database);
					query.UseMultipleOptions(4);
					// Copy parameters come from each copy's source row. The per-copy client view,
					// actual version, new guid, new link id and structure type are set after them,
					// along with the design-context columns when supported.
					var hierarchyLinksDataToCopy = split.Select(x => x.LinkData).ToList();
					var addedLinksGuids = ExistingLinkChecker.GetAddedLinkGuids(hierarchyGateway, hierarchyLinksDataToCopy);
					ParametersBuilder.SetQueryParametersForCopy(hierarchyGateway, query, hierarchyLinksDataToCopy, addedLinksGuids, importContextForStructureTypesCreation);
					query.SetFieldValues(SystemFields.ClientViewId, split.Select(x => x.LinkData.ClientViewId));
					query.SetFieldValues(SystemFields.ActualVersion, split.Select(l => l.ActualVersion));
					query.SetFieldValues(SystemFields.Guid, split.Select(l => query.Escape(l.Guid)));
					query.SetFieldValues(SystemFields.LinkId, split.Select(l => l.Id));
					query.SetFieldValues(SystemFields.ObjectType, split.Select(l => l.CommonData.StructureTypeId));
					if (hierarchyGateway.MasterGroup.SupportsDesignContexts)
					{
						query.SetFieldValues(SystemFields.SubstitutedLink, split.Select(l => l.CommonData.OriginalId));
						query.SetFieldValues(SystemFields.ConflictWithSubstitutedLink, split.Select(l => l.CommonData.ConflictType));
					}

					batch.AddQuery(query);
				}

				// All insert segments run in one Execute call, after every segment has been built.
				batch.Execute();
			}
		}

		/// <summary>
		/// Returns null when the nomenclature group is missing. Otherwise it ensures that the
		/// master and hierarchy groups are flagged SupportsStructureTypes and that the hierarchy
		/// table has an integer ObjectType column defaulting to "0".
		/// </summary>
		private ParameterGroup GetPreparedNomenclatureReference(DatabaseGateway database,
			ParameterGroupsGateway parameterGroupsGateway)
		{
			var nomenclatureRef = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true, true, true, true);
			if (nomenclatureRef == null)
			{
				return null;
			}

			var hierarchyGateway = new ComplexHierarchyReferenceGateway(nomenclatureRef, database, DefaultSession);
			var hierarchyLinksGroup = hierarchyGateway.HierarchyGroup;

			var needRecheck = false;
			if (!hierarchyGateway.MasterGroup.SupportsStructureTypes)
			{
				// Sets the flag in the ParameterGroups table for both groups at once, matched by
				// guid.
				UpdateQueryBuilder.Create(SystemTables.ParameterGroups, database)
					.SetFieldValue(ParameterGroups.SupportsStructureTypes, 1)
					.WithOneOfTerm(ParameterGroups.Guid, new[]
					{
						hierarchyGateway.MasterGroup.Key.Guid, hierarchyLinksGroup.Key.Guid
					})
					.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				needRecheck = true;
			}

			// The column is created only when the cache reports it missing, so a repeated run does
			// not add it twice.
			if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, hierarchyLinksGroup.TableName,
				SystemFields.ObjectType, true))
			{
				var batch = new Batch(database);
				parameterGroupsGateway.AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.ObjectType,
					 hierarchyLinksGroup, batch, "0");
				batch.Execute();
			}

			if (!needRecheck)
			{
				return nomenclatureRef;
			}

			// The group is reloaded by id only after the flag was changed, so the returned group
			// reflects the update. Otherwise the first loaded group is returned.
			return parameterGroupsGateway.GetParameterGroup(nomenclatureRef.Key.Id, true, true, true);
		}

		/// <summary>
		/// Throws InvalidOperationException when the criteria group, its classes, the
		/// structure-type criterion class or the default-value parameter is missing. Otherwise it
		/// sets that parameter's column to the empty string value for every row whose
		/// ClassParameterId is the criterion's id.
		/// </summary>
		private void UpdateConfiguratorDataset(DatabaseGateway database,
			ParameterGroupsGateway parameterGroupsGateway)
		{
			var configurationCriteriasInfo =
				parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ConfigurationCriterias, true, true, true, true) ??
					throw new InvalidOperationException();
			var classesGateway = new ClassesGateway(database, DefaultSession);
			var configurationReferenceClasses = classesGateway.GetReferenceClasses(
				configurationCriteriasInfo.Key.Id, false, false);

			if (configurationReferenceClasses == null || configurationReferenceClasses.Classes.IsNullOrEmpty())
			{
				throw new InvalidOperationException();
			}

			var structureTypeCriteria =
				configurationReferenceClasses.Classes.FirstOrDefault(x => x.Key.Guid == _structureTypeCriteriaGuid) ??
					throw new InvalidOperationException();

			var defaultValueToResetParameter =
				configurationCriteriasInfo.Parameters.FirstOrDefault(x =>
					x.Key.Guid == _configurationCriteriaDefaultValueGuid) ??
				throw new InvalidOperationException();

			UpdateQueryBuilder.Create(configurationCriteriasInfo, database)
				.SetFieldValue(Field(defaultValueToResetParameter.FieldName), database.ValuesManager.EmptyStringValue)
				.WithTerm(SystemFields.ClassParameterId, OperationType.Equal, structureTypeCriteria.Key.Id)
				.ExecuteNonQuery(false, IsolationLevel.Unspecified);
		}

		/// <remarks>
		/// Данный метод создает новые копии пути элемента. Это необходимо для того, чтобы работал версионный доступ для линков с установленными Типами структур, к существующему опираясь на который, создается копия со ссылкой не на него, а свою связку
		/// </remarks>
		private static void UpdateApplicability(ParameterGroupsGateway parameterGroupsGateway,
			Dictionary<Guid, List<Guid>> hierarchyLinkToCreatedCopiesMap)
		{
			var applicabilityGateway = new ApplicabilityGateway(parameterGroupsGateway);
			if (applicabilityGateway.ApplicabilityGroup == null || applicabilityGateway.ApplicabilityObjectGuidParameter == null)
			{
				return;
			}

			var database = applicabilityGateway.Database;
			var linkPathBuilder = new Dictionary<Guid, List<int>>();
			var applicabilityGroup = applicabilityGateway.ApplicabilityGroup;

			// тк назначения получить можно только обращаясь к каждому родителю, то нужно получить все назначения, подходящие линкам выше
			// а затем на их базе сразу создавать копии
			var getApplicabilityQuery = SelectQueryBuilder.Create(applicabilityGroup, database)
				.AddField(SystemFields.ObjectId)
				.AddField(applicabilityGateway.ApplicabilityObjectGuidParameter.FieldName)
				.WithOneOfTerm(applicabilityGateway.ApplicabilityObjectGuidParameter, hierarchyLinkToCreatedCopiesMap.Keys);

			var copiesDataList = new List<(Guid guid, int pk)>();

			using (database.CreateSession())
			{
				using (var reader = getApplicabilityQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						// Column 0 is the applicability ObjectId and column 1 is the link guid it
						// belongs to.
						var applicabilityPk = reader.GetInt32(0);
						var linkGuid = reader.GetGuid(1);
						linkPathBuilder.GetOrAdd(linkGuid, () => new List<int>()).Add(applicabilityPk);

						// Every copy guid of the link is queued with this record's ObjectId.
						// Records of links without copies add nothing.
						if (hierarchyLinkToCreatedCopiesMap.TryGetValue(linkGuid, out var children))
						{
							foreach (var childGuid in children)
							{
								copiesDataList.Add((childGuid, applicabilityPk));
							}
						}
					}
				}
			}

			if (copiesDataList.Count == 0)
			{
				return;
			}

			var applicabilityTableName = applicabilityGateway.Table("ApplicabilityData", true);
			// When true, a primary key is generated per copy as NewPk and selected into the Id
			// column. Otherwise Id is not selected from the constant set.
			var isSequencedPrimaryKeyDatabase = PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(database, applicabilityGroup.TableName);

			// In each segment of 250 pairs, the constant rows are built and one INSERT ... SELECT
			// runs.
			foreach (var copiesGuids in copiesDataList.SplitBySegments(250))
			{
				// Создаем в базе временный набор данных OldId-NewId-NewGuid.
				var constantSelectQueryBuilder = ConstantSelectQueryBuilder.Create(
					applicabilityTableName,
					database,
					4,
					database.DatabaseServer != DatabaseServerType.SqlServer);
				var queryToCreateCopies = InsertSelectQueryBuilder.Create(applicabilityGroup, applicabilityGroup, database);
				var selecQueryToCreateCopies = queryToCreateCopies.Select;

				foreach (var (guid, pk) in copiesGuids)
				{
					// Each constant row holds the source ObjectId, a new object id, a new guid and
					// the copy link guid that the new record will point to.
					constantSelectQueryBuilder.SetFieldValue("OldId", constantSelectQueryBuilder.Escape(pk))
						.SetFieldValue("NewId", constantSelectQueryBuilder.Escape(ObjectIdsGenerator.GenerateObjectId(applicabilityGroup, database)))
						.SetFieldValue("NewGuid", constantSelectQueryBuilder.Escape(Guid.NewGuid()))
						.SetFieldValue("NewObjectGuid", constantSelectQueryBuilder.Escape(guid));

					if (isSequencedPrimaryKeyDatabase)
					{
						constantSelectQueryBuilder.SetFieldValue("NewPk", constantSelectQueryBuilder.Escape(
						  PrimaryKeysGenerator.GeneratePrimaryKey(
							  database,
							  applicabilityGroup.TableName)));
					}
				}

				// The constant rows are exposed as a recursive query named after
				// applicabilityTableName, so the select below can join them like a table.
				selecQueryToCreateCopies.CreateRecursiveQuery(applicabilityTableName)
					.AddField("OldId")
					.AddField("NewId")
					.AddField("NewGuid")
					.AddField("NewObjectGuid")
					.AddFieldIf(isSequencedPrimaryKeyDatabase, "NewPk")
					.RecursiveUnion.AddSelectQuery(constantSelectQueryBuilder, true);

				// Source records are joined to constant rows on ObjectId = OldId, and the term on
				// OldId then keeps only the joined rows, yielding one copy per matching pair.
				selecQueryToCreateCopies.AddTemporaryTableJoin(applicabilityTableName, applicabilityTableName, JoinType.LeftOuter)
					.On.AddTerm(applicabilityGateway.Field(SystemFields.ObjectId), OperationType.Equal,
					  applicabilityGateway.Field(applicabilityTableName, "OldId"));
				selecQueryToCreateCopies.WithTerm(
					applicabilityTableName, "OldId", OperationType.GreaterThan, database.ValuesManager.NullValueString);

				// Each system field is added to both the select and the insert in the same order.
				// Id, ObjectId and Guid take new values from the constant rows, and every other
				// field is copied.
				foreach (var field in applicabilityGroup.SystemParameters)
				{
					switch (field)
					{
						case SystemFields.Id:
							selecQueryToCreateCopies.AddFieldIf(isSequencedPrimaryKeyDatabase, applicabilityTableName, "NewPk");
							break;

						case SystemFields.ObjectId:
							selecQueryToCreateCopies.AddField(applicabilityTableName, "NewId");
							break;

						case SystemFields.Guid:
							selecQueryToCreateCopies.AddField(applicabilityTableName, "NewGuid");
							break;

						default:
							selecQueryToCreateCopies.AddField(field);
							break;
					}

					queryToCreateCopies.AddInsertField(queryToCreateCopies.Field(field));
				}

				foreach (var applicabilityData in applicabilityGroup.Parameters
					.FindAll(parameter => !parameter.IsExtended))
				{
					// The ObjectGuid column (matched case-insensitively) takes the copy's link
					// guid, so the new record belongs to the copied link. Every other non-extended
					// parameter is copied.
					if (string.Compare(applicabilityData.FieldName, "ObjectGuid", true) == 0)
					{
						selecQueryToCreateCopies.AddField(applicabilityTableName, "NewObjectGuid");
					}
					else
					{
						selecQueryToCreateCopies.AddField(applicabilityData);
					}

					queryToCreateCopies.AddInsertField(constantSelectQueryBuilder.Field(applicabilityData.FieldName));
				}

				queryToCreateCopies.ExecuteNonQuery(true, IsolationLevel.Unspecified);
			}
		}

		#endregion

		#region Service Objects

		/// <summary>
		/// One hierarchy row as read, with its ActualVersion and the structure type ids collected
		/// for it from UsingInStructures.
		/// </summary>
		private class HierarchyLinkReadedData
		{
			public HierarchyLinkData HierarchyLinkData { get; set; }

			public int ActualVersion { get; set; }

			public List<int> StructureTypesIds { get; set; } = new List<int>();
		}

		/// <summary>
		/// A row to insert: the source row to copy, its actual version, a new guid and link id, and
		/// the column values from CommonData.
		/// </summary>
		private class HierarchyLinkCreationData
		{
			public HierarchyLinkData LinkData { get; set; }

			public int ActualVersion { get; set; }

			public Guid Guid { get; set; }

			public int Id { get; set; }

			public CommonLinkUpdateData CommonData { get; set; }
		}

		/// <summary>
		/// Values written to ObjectType, SubstitutedLink and ConflictWithSubstitutedLink. The last
		/// two are used only for design-context groups.
		/// </summary>
		private class CommonLinkUpdateData
		{
			public int OriginalId { get; set; }

			public int ConflictType { get; set; }

			public int StructureTypeId { get; set; }
		}

		/// <summary>
		/// An original link with its own data and its substitutes keyed by their link id.
		/// StructureTypeToOriginalIdMap is filled during conversion and maps each type to the link
		/// id of the original-side row carrying it.
		/// </summary>
		private class OriginalLinkData
		{
			public HierarchyLinkReadedData LinkData { get; set; } = new HierarchyLinkReadedData();

			public Dictionary<int, int> StructureTypeToOriginalIdMap { get; set; } = new Dictionary<int, int>();

			public Dictionary<int, HierarchyLinkReadedData> SubstitutesData { get; set; } = new Dictionary<int, HierarchyLinkReadedData>();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Guids used in UpdateConfiguratorDataset to find the criterion class and the parameter
		/// whose value is reset.
		/// </summary>
		private readonly Guid _structureTypeCriteriaGuid = new Guid("2ca8cb61-c417-4553-968f-35ad644e118e");
		private readonly Guid _configurationCriteriaDefaultValueGuid = new Guid("0CDF47AE-CB2B-41CF-8E14-8B95CB86DAD9");

		#endregion
	}
}
