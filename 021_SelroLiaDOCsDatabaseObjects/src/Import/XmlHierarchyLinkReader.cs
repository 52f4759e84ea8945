/*
 * Reads serialized hierarchy link records for one parameter group and returns them as
 * HierarchyLinkData objects. A link whose Link element opens with no further content is returned
 * as read. A link that ends up with no StructureTypeId, in a group that supports structure types,
 * is held back. If its Guid is not yet in the database, it is split into one link per structure
 * type, and every copy gets a fresh id. Substitute links are then tied to the matching
 * structure-type variant of their original link, in whatever order the two were read, using the
 * two maps kept as fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Import.Objects;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal sealed class XmlHierarchyLinkReader
	{
		private readonly ParameterGroup _group;
		private readonly ImportGateway _gateway;
		private readonly ImportContext _context;
		private NomenclatureLinkObsoleteParameters _nomenclatureLinkObsoleteParameters;

		/// <summary>
		/// Substitute links parked until their original is read, keyed by the original's id and
		/// then by structure type id.
		/// </summary>
		private Dictionary<int, Dictionary<int, List<HierarchyLinkData>>> _substitutesMap;
		/// <summary>
		/// The per-structure-type variants of each processed non-substitute link, keyed by that
		/// link's id and then by structure type id.
		/// </summary>
		private Dictionary<int, Dictionary<int, HierarchyLinkData>> _originalsMap;
		/// <summary>
		/// Ids of the held-back links, rebuilt on every ReadHierarchyLinksData call, so that ids
		/// generated for copies do not collide with them.
		/// </summary>
		private HashSet<int> _linksWithOldStructureTypesIdsCache;
		private ComplexHierarchyReferenceGateway _complexGateway;
		private HierarchyLinkDataCopyFactory _copyFactory;
		/// <summary>
		/// Zero means not loaded yet. A value of zero or below from the gateway is never cached, so
		/// it is queried again on the next read.
		/// </summary>
		private int _defaultStructureTypeId;

		public XmlHierarchyLinkReader(ParameterGroup group, ImportGateway gateway, ImportContext context)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);

			if (context == null)
				throw new ArgumentNullException(nameof(context));

			_group = group;
			_gateway = gateway;
			_context = context;
		}

		private SelroLia.DOCs.Database.DatabaseGateway Database => _gateway.Database;

		/// <summary>
		/// Created on first use and shared by CopyFactory and by id generation in
		/// CreateStructureTypesToLinkMap.
		/// </summary>
		private ComplexHierarchyReferenceGateway ComplexGateway
		{
			get
			{
				if (_complexGateway != null)
					return _complexGateway;

				_complexGateway = new ComplexHierarchyReferenceGateway(_gateway, _group);
				return _complexGateway;
			}
		}

		private HierarchyLinkDataCopyFactory CopyFactory
		{
			get
			{
				if (_copyFactory != null)
					return _copyFactory;

				_copyFactory = new HierarchyLinkDataCopyFactory(ComplexGateway, Database, _gateway.Session);
				return _copyFactory;
			}
		}

		private int DefaultStructureTypeId
		{
			get
			{
				if (_defaultStructureTypeId > 0)
					return _defaultStructureTypeId;

				_defaultStructureTypeId = new StructureTypesGateway(_gateway).GetDefaultStructureTypeId();
				return _defaultStructureTypeId;
			}
		}

		/// <summary>
		/// The reader must be placed on the first Link element. The loop reads Link elements until
		/// the reader no longer reports an element.
		/// </summary>
		public List<HierarchyLinkData> ReadHierarchyLinksData(TextDataReader reader)
		{
			List<HierarchyLinkData> result = [];
			Dictionary<Guid, (HierarchyLinkData, HashSet<int>)> linksWithOldStructureTypes = [];
			_linksWithOldStructureTypesIdsCache = [];

			while (reader.IsElement)
			{
				var (link, hasStructures) = ReadStartDataHierarchyLink(reader);

				// The start reported no content, so no end object is read and the link goes
				// straight into the result.
				if (!hasStructures)
				{
					result.Add(link);
					continue;
				}

				HashSet<int> linkStructureTypes = [];

				if (reader.ReadStartArray("StructureTypes"))
				{
					while (reader.IsElement)
					{
						// Each entry may or may not be wrapped in a StructureId object, so the end
						// object is read only when one was opened.
						bool objectStarted = reader.ReadForcedStartObject("StructureId");
						int structureTypeId = reader.ReadIntValue();

						if (objectStarted)
							reader.ReadEndObject();

						linkStructureTypes.Add(structureTypeId);
					}

					reader.ReadEndArray();
				}

				// Closes the Link object that ReadStartDataHierarchyLink opened.
				reader.ReadEndObject();

				// For the nomenclature group this can also set SubstitutedLinkId and other fields
				// from obsolete parameters, before the check below.
				if (_group.Key.Guid == SystemParameterGroups.Nomenclature)
					linkStructureTypes.AddRange(ConvertNomenclatureLinkObsoleteParameters(link));

				// Dictionary.Add throws if two held-back links share a Guid.
				if (link.StructureTypeId <= 0 && _group.SupportsStructureTypes)
				{
					linksWithOldStructureTypes.Add(link.Guid, (link, linkStructureTypes));
					_linksWithOldStructureTypesIdsCache.Add(link.Id);
				}
				else
				{
					result.Add(link);
				}
			}

			if (!linksWithOldStructureTypes.IsNullOrEmpty())
				return ReadOldStructureTypesHierarchyLinks(result, linksWithOldStructureTypes);

			return result;
		}

		/// <summary>
		/// Attributes are read inside the start-object callback. Parameters, links and
		/// any-reference links are then read in that fixed order, which must match the serialized
		/// layout. Closing the object is left to the caller.
		/// </summary>
		private static (HierarchyLinkData LinkData, bool ObjectStarted) ReadStartDataHierarchyLink(TextDataReader reader)
		{
			HierarchyLinkData linkData = new();

			bool objectStarted = reader.ReadStartObject("Link", () =>
			{
				linkData.Id = reader.ReadIntAttribute("Id");
				linkData.Guid = reader.ReadGuidAttribute("Guid");
				linkData.ParentId = reader.ReadIntAttribute("ParentId");
				linkData.ObjectId = reader.ReadIntAttribute("ObjectId");
				linkData.IsMain = reader.ReadBoolAttribute("IsMain");
				linkData.Version = reader.ReadIntAttribute("Version");
				linkData.ProductStructure = reader.ReadIntAttribute("ProductStructure");
				linkData.InsertedProductStructure = reader.ReadIntAttribute("InsertedProductStructure");
				linkData.AuthorId = reader.ReadIntAttribute("AuthorId");
				linkData.CreationDate = reader.ReadDateTimeAttribute("CreationDate");
				linkData.EditorId = reader.ReadIntAttribute("EditorId");
				linkData.EditDate = reader.ReadDateTimeAttribute("EditDate");
				linkData.StartDate = reader.ReadNullableDateTimeAttribute("StartDate");
				linkData.EndDate = reader.ReadNullableDateTimeAttribute("EndDate");
				linkData.DesignContextId = reader.ReadIntAttribute("DesignContextId");
				linkData.SubstitutedLinkId = reader.ReadIntAttribute("SubstitutedLinkId");
				linkData.DeletedInDesignContext = reader.ReadBoolAttribute("DeletedInDesignContext");
				linkData.ConflictWithSubstitutedLink = reader.ReadIntAttribute("ConflictWithSubstitutedLink");
				linkData.StructureTypeId = reader.ReadIntAttribute("StructureTypeId");
			});

			if (!objectStarted)
				return (linkData, objectStarted);

			linkData.Parameters = DataDeserializer.ReadParameters(reader);
			linkData.Links = DataDeserializer.ReadLinks(reader);
			linkData.AnyReferenceLinks = DataDeserializer.ReadAnyReferenceLinks(reader);

			return (linkData, objectStarted);
		}

		/// <summary>
		/// Held-back links whose Guid already exists in the hierarchy group are dropped and are not
		/// added to the result. For example, with three held-back links and one existing Guid, only
		/// two are expanded.
		/// </summary>
		private List<HierarchyLinkData> ReadOldStructureTypesHierarchyLinks(List<HierarchyLinkData> result,
			Dictionary<Guid, (HierarchyLinkData, HashSet<int>)> linksWithOldStructureTypes)
		{
			ComplexHierarchyReferenceGateway gateway = new(_gateway, _group);

			List<Guid> existingLinksGuids = SelectQueryBuilder.Create(gateway.HierarchyGroup, Database)
				.AddField(SystemFields.Uid)
				.WithOneOfTerm(SystemFields.Uid, linksWithOldStructureTypes.Keys)
				.Get<List<Guid>>(true);

			linksWithOldStructureTypes.RemoveAll(guid => existingLinksGuids.Contains(guid));

			if (linksWithOldStructureTypes.IsNullOrEmpty())
				return result;

			_substitutesMap = [];
			_originalsMap = [];

			foreach (var item in linksWithOldStructureTypes)
			{
				var (link, linkStructureTypes) = item.Value;
				ProcessReadingOldNomenclatureLink(result, link, linkStructureTypes);
			}

			// Originals are appended after any substitutes that were already resolved and added
			// during processing.
			result.AddRange(_originalsMap.Select(x => x.Value).SelectMany(x => x.Select(x => x.Value)));

			// These are substitutes whose original was never among the processed links. They lose
			// their SubstitutedLinkId and are returned as standalone links.
			var left = _substitutesMap.Select(x => x.Value).SelectMany(x => x.Select(x => x.Value)).SelectMany(x => x);
			left.ForEach(x => x.SubstitutedLinkId = 0);
			result.AddRange(left);

			return result;
		}

		/// <summary>
		/// Expands one held-back link into structure-type variants. A substitute (SubstitutedLinkId
		/// &gt; 0) is linked at once if its original was already processed, and parked otherwise.
		/// An original resolves any substitutes parked for its id.
		/// </summary>
		private void ProcessReadingOldNomenclatureLink(List<HierarchyLinkData> result, HierarchyLinkData readLink, HashSet<int> linkStructureTypes)
		{
			if (linkStructureTypes.Count == 0)
			{
				// With no structure types, the link's Guid is recorded in the context's skip map
				// and the default structure type is used.
				_context.SkipStructureTypesCheckHierarchyLinksDataMap.GetOrAdd(_group.Key.Guid, () => []).Add(readLink.Guid);
				linkStructureTypes.Add(DefaultStructureTypeId);
			}

			bool parentIsHierarchyLink = readLink.SubstitutedLinkId > 0;
			var structureTypesToLinkMap = CreateStructureTypesToLinkMap(readLink, linkStructureTypes);

			if (parentIsHierarchyLink)
			{
				if (!_originalsMap.TryGetValue(readLink.SubstitutedLinkId, out var structureTypeToReadLink))
				{
					var substitutesMap = _substitutesMap.GetOrAdd(readLink.SubstitutedLinkId, () => []);

					foreach (var item in structureTypesToLinkMap)
						substitutesMap.GetOrAdd(item.Key, () => []).Add(item.Value);
				}
				else
				{
					foreach (var item in structureTypesToLinkMap)
					{
						var structureTypeId = item.Key;

						// A variant gets the id of the original's variant with the same structure
						// type, or 0 if the original has no such type.
						int substitutedLinkId = structureTypeToReadLink.TryGetValue(structureTypeId, out var originalLink) ? originalLink.Id : 0;
						item.Value.SubstitutedLinkId = substitutedLinkId;
						result.Add(item.Value);
					}
				}
			}
			else
			{
				// For example, substitute S with types {1,2} is read before original O with types
				// {1}. S is parked here. When O is processed, S's type-1 variant gets the id of
				// O's type-1 variant, and its type-2 variant gets 0.
				if (_substitutesMap.TryGetValue(readLink.Id, out var structureTypesToLinkMaps))
				{
					foreach (var map in structureTypesToLinkMaps)
					{
						var structureTypeId = map.Key;
						var links = map.Value;

						int originalLinkId = structureTypesToLinkMap.TryGetValue(structureTypeId, out var originalLink) ? originalLink.Id : 0;

						foreach (var hierarchyLink in links)
						{
							hierarchyLink.SubstitutedLinkId = originalLinkId;
							result.Add(hierarchyLink);
						}
					}

					_substitutesMap.Remove(readLink.Id);
				}

				// TryAdd keeps the first entry if the same id is processed twice.
				_originalsMap.TryAdd(readLink.Id, structureTypesToLinkMap);
			}
		}

		/// <summary>
		/// The first structure type the set enumerates reuses readLink itself with its original Id.
		/// Each further type gets a copy with a new id. For {5,7}, readLink becomes the type-5 link
		/// and a copy with a generated id becomes the type-7 link.
		/// </summary>
		private Dictionary<int, HierarchyLinkData> CreateStructureTypesToLinkMap(HierarchyLinkData readLink, HashSet<int> structureTypeIds)
		{
			Dictionary<int, HierarchyLinkData> structureTypesToLinkMap = [];

			bool firstIteration = true;

			foreach (var structureTypeId in structureTypeIds)
			{
				HierarchyLinkData link = readLink;

				if (firstIteration)
				{
					firstIteration = false;
				}
				else
				{
					link = CopyFactory.CreateCopy(readLink);

					ParameterGroup group = ComplexGateway.HierarchyGroup;
					int id = HierarchyRecordsIdGenerator.GetNewLinkId(group, ComplexGateway, false);

					// Keeps generating until the id is not one of the held-back links' ids.
					while (_linksWithOldStructureTypesIdsCache.Contains(id))
						id = HierarchyRecordsIdGenerator.GetNewLinkId(group, ComplexGateway, false);

					link.Id = id;
				}

				link.StructureTypeId = structureTypeId;
				structureTypesToLinkMap.Add(structureTypeId, link);
			}

			return structureTypesToLinkMap;
		}

		/// <summary>
		/// Moves each obsolete nomenclature parameter that is found into the link's matching
		/// property and removes it from Parameters. It returns the obsolete link's values as
		/// structure type ids, or an empty set.
		/// </summary>
		private HashSet<int> ConvertNomenclatureLinkObsoleteParameters(HierarchyLinkData link)
		{
			// Resolved once per reader. An id of zero means the context did not find that object,
			// and the step for it is skipped.
			_nomenclatureLinkObsoleteParameters ??= new NomenclatureLinkObsoleteParameters(_context);

			HashSet<int> hierarchyLinkStructureTypes = [];

			if (_nomenclatureLinkObsoleteParameters.StartDateParameterId != 0)
			{
				Parameter parameter = link.Parameters.Find(p => p.ParameterId == _nomenclatureLinkObsoleteParameters.StartDateParameterId);

				if (parameter != null)
				{
					// The cast needs the stored value to have exactly the target type. A
					// mismatched type throws, and so does a null unboxed to int or bool.
					link.StartDate = (DateTime?)parameter.Value;
					link.Parameters.Remove(parameter);
				}
			}

			if (_nomenclatureLinkObsoleteParameters.EndDateParameterId != 0)
			{
				Parameter parameter = link.Parameters.Find(p => p.ParameterId == _nomenclatureLinkObsoleteParameters.EndDateParameterId);
				
				if (parameter != null)
				{
					link.EndDate = (DateTime?)parameter.Value;
					link.Parameters.Remove(parameter);
				}
			}

			if (_nomenclatureLinkObsoleteParameters.DesignContextParameterId != 0)
			{
				Parameter parameter = link.Parameters.Find(p => p.ParameterId == _nomenclatureLinkObsoleteParameters.DesignContextParameterId);

				if (parameter != null)
				{
					link.DesignContextId = (int)parameter.Value;
					link.Parameters.Remove(parameter);
				}
			}

			if (_nomenclatureLinkObsoleteParameters.SubstitutedLinkParameterId != 0)
			{
				Parameter parameter = link.Parameters.Find(p => p.ParameterId == _nomenclatureLinkObsoleteParameters.SubstitutedLinkParameterId);

				if (parameter != null)
				{
					// Setting this makes the link a substitute in
					// ProcessReadingOldNomenclatureLink.
					link.SubstitutedLinkId = (int)parameter.Value;
					link.Parameters.Remove(parameter);
				}
			}

			if (_nomenclatureLinkObsoleteParameters.DeletedInContextParameterId != 0)
			{
				Parameter parameter = link.Parameters.Find(p => p.ParameterId == _nomenclatureLinkObsoleteParameters.DeletedInContextParameterId);

				if (parameter != null)
				{
					link.DeletedInDesignContext = (bool)parameter.Value;
					link.Parameters.Remove(parameter);
				}
			}

			if (_nomenclatureLinkObsoleteParameters.UsingInStructuresLinkId != 0)
			{
				List<int> usinigInStructuresLinkValues = link.GetLinks(_nomenclatureLinkObsoleteParameters.UsingInStructuresLinkId);

				if (usinigInStructuresLinkValues != null)
				{
					HashSet<int> structureTypeIds = [];

					// The HashSet drops repeated values.
					foreach (int objectId in usinigInStructuresLinkValues)
						structureTypeIds.Add(objectId);

					hierarchyLinkStructureTypes = structureTypeIds;
				}
			}

			return hierarchyLinkStructureTypes;
		}

		/// <summary>
		/// Resolves, through ImportContext.FindOldObject, the ids of the obsolete nomenclature
		/// parameters and link from fixed Guids.
		/// </summary>
		private sealed class NomenclatureLinkObsoleteParameters
		{
			public NomenclatureLinkObsoleteParameters(ImportContext context)
			{
				StartDateParameterId = context.FindOldObject(new Guid("b4e703b3-0ada-4d99-8082-67a9e17045c5"));
				EndDateParameterId = context.FindOldObject(new Guid("61add554-c287-4113-9fdf-313ea9022f1a"));
				DesignContextParameterId = context.FindOldObject(new Guid("9eb8b883-76a5-49b2-bdcc-4a1a2cc764af"));
				SubstitutedLinkParameterId = context.FindOldObject(new Guid("e56d2f86-11e1-4312-ad75-ca3f15896717"));
				DeletedInContextParameterId = context.FindOldObject(new Guid(0x801AEA6E, 0x8BED, 0x47F9, 0xB5, 0xDD, 0x47, 0xCF, 0x88, 0xCE, 0xB9, 0xE5));
				UsingInStructuresLinkId = context.FindOldObject(XmlImportGateway.ObsoleteUsingInStructuresLinkGuid);
			}

			public int StartDateParameterId { get; }
			public int EndDateParameterId { get; }
			public int DesignContextParameterId { get; }
			public int SubstitutedLinkParameterId { get; }
			public int DeletedInContextParameterId { get; }
			public int UsingInStructuresLinkId { get; }
		}
	}
}
