/*
 * Gathers the extra reference objects an export needs for a parameter group: revision naming
 * rules, the group's configurator, products applicability records with their product classifiers,
 * and structure types. Each Append method collects identifiers tied to the source group and
 * queries the matching system group through a ReferenceGateway. It then records the ids it finds
 * in newObjects, keyed by that system group's id, and creates the entry if it is missing. The
 * applicability and structure type paths run only when the source group is already in
 * LinkedObjects and CanExportBySettings allows the link type. LoadSpecialObjects is the shared
 * last step that fetches the objects and registers them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		/// <summary>
		/// Adds the revision naming rules that the group's revisions reference to the
		/// RevisionNamingRules entry. If no guid is referenced, it returns without querying or
		/// touching newObjects.
		/// </summary>
		private void AppendRevisionNamingRules(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			List<Guid> guids = RevisionsGateway.GetAllReferenceRevisionNamingRules(this, group);
			if (guids.Count == 0)
				return;

			ParameterGroup revisionNamingRulesGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.RevisionNamingRules, parameters: true);
			// EncryptionSupported is true only when EncryptionMode is Decrypted. Every gateway
			// built in this file sets it the same way.
			var gateway = new ReferenceGateway(this, revisionNamingRulesGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			var loadSettings = new DataLoadSettings(revisionNamingRulesGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>(1)
					{
						new SearchTerm
						{
							// The path holds only the rules group's own id, so the match is on
							// each rule's own ObjectGuid and no linked group is traversed.
							First = new SearchField
							{
								PathToParameter = new List<int> { revisionNamingRulesGroup.Key.Id },
								SystemField = SystemFields.ObjectGuid,
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(guids),
						}
					}
				}
			};

			List<ReferenceDataObject> dataObjects = gateway.GetReferenceData(loadSettings);
			if (dataObjects.Count != 0)
			{
				// Reuses an entry another step may already have created for this group, so ids
				// accumulate rather than replace. A stored null is replaced by a new entry.
				if (!newObjects.TryGetValue(revisionNamingRulesGroup.Key.Id, out ReferenceLinkedObjects linkedObjects) || linkedObjects == null)
					newObjects[revisionNamingRulesGroup.Key.Id] = linkedObjects = new ReferenceLinkedObjects(true);

				dataObjects.ForEach(obj => linkedObjects.Add(obj.Key.Id, true));
			}
		}

		/// <summary>
		/// Adds the one configurator the group points to. Guid.Empty means there is none. The Equal
		/// term plus FirstOrDefault add at most one id.
		/// </summary>
		private void AppendConfigurator(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group, nameof(group));

			Guid configuratorGuid = group.ConfiguratorGuid;
			if (configuratorGuid == Guid.Empty)
				return;

			ParameterGroup configureatorsGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.Configurators, parameters: true);
			var gateway = new ReferenceGateway(this, configureatorsGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			var loadSettings = new DataLoadSettings(configureatorsGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>(1)
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { configureatorsGroup.Key.Id },
								SystemField = SystemFields.ObjectGuid,
							},
							Operation = OperationType.Equal,
							Second = ValueOperand.Create(configuratorGuid),
						}
					}
				}
			};

			ReferenceDataObject configurator = gateway.GetReferenceData(loadSettings).FirstOrDefault();
			if (configurator != null)
			{
				if (!newObjects.TryGetValue(configureatorsGroup.Key.Id, out var ro) || ro == null)
					newObjects[configureatorsGroup.Key.Id] = ro = new ReferenceLinkedObjects(true);

				ro.Add(configurator.Key.Id, true);
			}
		}

		/// <summary>
		/// Works only on objects of this group already chosen in LinkedObjects, and only if their
		/// settings allow the ProductsApplilcability link. It finds the applicability records for
		/// those objects, then the product classifiers they refer to.
		/// </summary>
		private void AppendProductsApplilcability(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group, nameof(group));

			var guids = new List<Guid>();
			if (!LinkedObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects ro) || ro == null)
				return;

			ExportDataSettings exportSettings = ro.Settings;
			if (!CanExportBySettings(exportSettings, ExportDataLinkType.ProductsApplilcability, out ExportDataSettings applilcabilitySettings))
				return;

			if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				var gateway = new ReferenceGateway(this, group);
				// Turns the chosen object ids into their object guids, which is what applicability
				// records are searched by.
				guids = gateway.GetGuidKeys(ro).Select(gk => gk.Guid).ToList();
			}
			else if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				var gateway = new ComplexHierarchyReferenceGateway(this, GroupsGateway.GetParameterGroup(group.MasterGroupId, true));
				List<HierarchyLinkData> newHierarchyLinks = ro.Select(id => new HierarchyLinkData { Id = id }).ToList();
				List<HierarchyLinkData> links = gateway.GetLinks(newHierarchyLinks);
				guids.AddRange(links.Select(l => l.Guid));
			}

			ParameterGroup applicabilityInProductsGroup = GroupsGateway.GetParameterGroup(
				SystemParameterGroups.ApplicabilityInProducts, parameters: true);
			var referenceGateway = new ReferenceGateway(this, applicabilityInProductsGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			var ids = new List<int>();
			// Each segment is one item below MaxInListItemsCount, which keeps each query's IN list
			// inside the database limit. For example, with a limit of 1000, 2500 guids would run
			// as segments of 999, 999 and 502.
			foreach (IReadOnlyList<Guid> segment in guids.SplitBySegments(Database.Features.MaxInListItemsCount - 1))
			{
				// Each query returns only the Id of ApplicabilityInProducts rows whose ObjectGuid
				// is in the segment. The ids from all segments are merged into one list.
				List<int> tempIds = SelectQueryBuilder
					.Create(applicabilityInProductsGroup, Database)
					.SetQueryName("1E81CF88-0DF8-4B09-91E8-CA03B6BE6514")
					.AddField(SystemFields.Id)
					.WithOneOfTerm("ObjectGuid", segment)
					.Get<List<int>>(false);
				ids.AddRange(tempIds);
			}


			// If no applicability records match, the method returns before any classifier lookup.
			if (ids.Count == 0)
				return;

			// A second query loads the full data objects for the collected ids.
			var loadSettings = new DataLoadSettings(applicabilityInProductsGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>(1)
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { applicabilityInProductsGroup.Key.Id },
								SystemField = SystemFields.Id,
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(ids),
						}
					}
				}
			};

			List<ReferenceDataObject> dataObjects = referenceGateway.GetReferenceData(loadSettings);
			if (dataObjects.Count != 0)
			{
				if (!newObjects.TryGetValue(applicabilityInProductsGroup.Key.Id, out ReferenceLinkedObjects linkedObjects) || linkedObjects == null)
					newObjects[applicabilityInProductsGroup.Key.Id] = linkedObjects = new ReferenceLinkedObjects(applilcabilitySettings);

				dataObjects.ForEach(obj => linkedObjects.Add(obj.Key.Id, true));

				// Start and end classifiers are exported when the source had no settings (export
				// everything) or when the settings contain the ProductsApplilcability link.
				if (exportSettings == null || applilcabilitySettings != null)
				{
					ExportProductClassifiers(newObjects, applilcabilitySettings, dataObjects, applicabilityInProductsGroup);
				}
			}


			// Fills products and productOptions, which become the guid lists of the two search
			// terms below.
			GetProductsData(applicabilityInProductsGroup, dataObjects, out var products, out var productOptions);

			// All four groups must exist. A missing one throws InvalidOperationException carrying
			// that group's name.
			ParameterGroup productsClassifierGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifier, true, true, true, true) ?? throw new InvalidOperationException(nameof(SystemParameterGroups.ProductsClassifier));
			ParameterGroup productsClassifierOptionsGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifierOptions, true, true, true, true) ?? throw new InvalidOperationException(nameof(SystemParameterGroups.ProductsClassifierOptions));
			ParameterGroup productsClassifierOptionsToOptionLinkGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifierOptionsToOptionLink, true, true, true, true) ?? throw new InvalidOperationException(nameof(SystemParameterGroups.ProductsClassifierOptionsToOptionLink));
			ParameterGroup productOptionsGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.ProductOptions, true, true, true, true) ?? throw new InvalidOperationException(nameof(SystemParameterGroups.ProductOptions));

			var productsClassifierGateway = new ReferenceGateway(this, productsClassifierGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			// The two terms are joined by OR. A classifier matches if its own guid is in products,
			// or if the path classifier → options → option link → product options reaches a guid
			// in productOptions.
			loadSettings = new DataLoadSettings(productsClassifierGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Operator = LogicalOperator.OR,
					Items = new List<TermGroupItem>(2)
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { productsClassifierGroup.Key.Id },
								SystemField = SystemFields.ObjectGuid,
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(products),
						},
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int>(4)
								{
									productsClassifierGroup.Key.Id,
									productsClassifierOptionsGroup.Key.Id,
									productsClassifierOptionsToOptionLinkGroup.Key.Id,
									productOptionsGroup.Key.Id
								},
								SystemField = SystemFields.ObjectGuid
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(productOptions)
						},
					}
				}
			};
			LoadSpecialObjects(productsClassifierGateway, loadSettings, newObjects, applilcabilitySettings);
		}

		/// <summary>
		/// Handles the StartProduct and EndProduct sides separately. With null settings both sides
		/// are exported; otherwise only a side whose link exists in the settings is. Each side
		/// loads with its own link settings, which may be null when no settings were given.
		/// </summary>
		private void ExportProductClassifiers(LinkedObjectsCollection newObjects, ExportDataSettings productsApplilcabilitySettings, List<ReferenceDataObject> dataObjects, ParameterGroup intervalsGroup)
		{
			ExportDataSettings startSettings = productsApplilcabilitySettings?.FindLink(ExportDataLinkType.StartProduct);
			ExportDataSettings endSettings = productsApplilcabilitySettings?.FindLink(ExportDataLinkType.EndProduct);

			bool exportStart = productsApplilcabilitySettings == null || startSettings != null;
			bool exportEnd = productsApplilcabilitySettings == null || endSettings != null;
			ParameterGroup productsClassifierGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.ProductsClassifier, parameters: true);
			ReferenceGateway gateway = new ReferenceGateway(this, productsClassifierGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			if (exportStart)
			{
				LoadProductClassifiers(newObjects, startSettings, dataObjects, intervalsGroup, "StartProductGuid", gateway);
			}

			if (exportEnd)
			{
				LoadProductClassifiers(newObjects, endSettings, dataObjects, intervalsGroup, "EndProductGuid", gateway);
			}
		}

		/// <summary>
		/// Reads the columnName guid from each applicability record and loads the classifiers with
		/// those guids. It throws if intervalsGroup has no such column.
		/// </summary>
		private static void LoadProductClassifiers(LinkedObjectsCollection newObjects, ExportDataSettings linkSettings, List<ReferenceDataObject> dataObjects, ParameterGroup intervalsGroup, string columnName, ReferenceGateway gateway)
		{
			// The HashSet removes duplicate guids, so a classifier shared by many records appears
			// only once in the IN list.
			var guids = new HashSet<Guid>();
			int columnId = (intervalsGroup.Parameters.Find(columnName) ?? throw new InvalidOperationException(nameof(intervalsGroup.Parameters.Find))).Key.Id;
			AppendProductClassifierGuids(dataObjects, columnId, guids);
			if (guids.Count == 0)
				return;

			int productsClassifierId = gateway.Group.Key.Id;

			var loadSettings = new DataLoadSettings(gateway.Group)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>(1)
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { productsClassifierId },
								SystemField = SystemFields.ObjectGuid,
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(guids.ToArray()),
						}
					}
				}
			};

			LoadSpecialObjects(gateway, loadSettings, newObjects, linkSettings);
		}

		/// <summary>
		/// Skips records without the parameter, values that are not DynamicData&lt;Guid&gt;, and
		/// Guid.Empty. Every other guid is added to the set.
		/// </summary>
		private static void AppendProductClassifierGuids(List<ReferenceDataObject> dataObjects, int parameterId, HashSet<Guid> productClassifierGuids)
		{
			foreach (ReferenceDataObject dataObject in dataObjects)
			{
				Parameter parameter = dataObject.Parameters.Find(p => p.ParameterId == parameterId);
				if (parameter != null)
				{
					if (parameter.DataValue is DynamicData<Guid> dd && dd.GetValue() != Guid.Empty)
					{
						productClassifierGuids.Add(dd.GetValue());
					}
				}
			}
		}

		/// <summary>
		/// Runs only for HierarchyTable groups that support structure types. Their objects must
		/// already be in LinkedObjects with settings that allow StructureTypes.
		/// </summary>
		private void AppendStructureTypes(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group, nameof(group));

			if (!group.SupportsStructureTypes || (group.GroupType != ParameterGroupType.HierarchyTable))
				return;

			if (!LinkedObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects ro) || ro == null)
				return;

			ExportDataSettings specificationSettings;
			if (!CanExportBySettings(ro.Settings, ExportDataLinkType.StructureTypes, out specificationSettings))
				return;

			var structureTypeIds = new HashSet<int>();
			// Queries StructureTypeId for each segment of chosen ids. The HashSet merges
			// duplicates across segments, so a type used by many rows is loaded once.
			foreach (IReadOnlyList<int> segment in ro.SplitBySegments(Database.Features.MaxInListItemsCount - 1))
			{
				SelectQueryBuilder builder = SelectQueryBuilder
					.Create(group, Database)
					.AddField(SystemFields.StructureTypeId);

				if (group.GroupType == ParameterGroupType.HierarchyTable)
				{
					// For hierarchy tables the chosen ids are matched against ObjectId.
					builder.WithOneOfTerm(SystemFields.ObjectId, segment);
				}
				else
				{
					builder.WithOneOfTerm(SystemFields.Id, segment);
				}

				HashSet<int> singleSegmentUniqueIds = builder.Get<HashSet<int>>(false);
				structureTypeIds.AddRange(singleSegmentUniqueIds);
			}

			if (structureTypeIds.Count == 0)
				return;

			ParameterGroup structureTypesGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, parameters: true);
			if (structureTypesGroup == null)
				throw new InvalidOperationException(nameof(structureTypesGroup));

			// When structure types are already in LinkedObjects, only new ids are kept. For
			// example, found {3, 5, 8} with {5} already chosen leaves {3, 8}. If none remain, the
			// method returns.
			if (LinkedObjects.TryGetValue(structureTypesGroup.Key.Id, out ReferenceLinkedObjects structureTypesLinkedObjects))
			{
				if (!structureTypesLinkedObjects.IsNullOrEmpty())
				{
					var differenceStructureTypeIds = new HashSet<int>();
					foreach (int structureTypeId in structureTypeIds.Except(structureTypesLinkedObjects))
					{
						differenceStructureTypeIds.Add(structureTypeId);
					}

					structureTypeIds = differenceStructureTypeIds;
				}

				if (structureTypeIds.Count == 0)
					return;
			}

			var gateway = new ReferenceGateway(this, structureTypesGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};

			var loadSettings = new DataLoadSettings(structureTypesGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Operator = LogicalOperator.OR,
					Items = new List<TermGroupItem>(1)
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { structureTypesGroup.Key.Id },
								SystemField = SystemFields.Id
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(structureTypeIds.ToList())
						},
					}
				}
			};

			LoadSpecialObjects(gateway, loadSettings, newObjects, specificationSettings);
		}

		/// <summary>
		/// Adds every object the query returns under the gateway's group id. An existing entry
		/// keeps its own settings. Only a new entry gets linkSettings.
		/// </summary>
		private static void LoadSpecialObjects(ReferenceGateway gateway, DataLoadSettings loadSettings, LinkedObjectsCollection newObjects, ExportDataSettings linkSettings)
		{
			ReferenceDataObjectCollection dataObjects = gateway.GetReferenceData(loadSettings);
			// An empty result returns early, so no empty entry is ever created in newObjects.
			if (dataObjects.Count == 0)
				return;

			int groupId = gateway.Group.Key.Id;
			if (!newObjects.TryGetValue(groupId, out ReferenceLinkedObjects linkedObjects) || linkedObjects == null)
				newObjects[groupId] = linkedObjects = new ReferenceLinkedObjects(linkSettings);

			dataObjects.ForEach(obj => linkedObjects.Add(obj.Key.Id, true));
		}
	}
}
