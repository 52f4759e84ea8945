/*
 * Writes each resolved nomenclature item's BOM section, as a slash-separated path, onto that
 * item's parent links in the complex hierarchy. The BOM section tree is first loaded into a
 * dictionary. Each nomenclature item that has parent links then gets its section from its own
 * section link. When that link is absent, the section comes through a linked document, whose code
 * link is read as a section id in a second batched query. Run ends with a single SaveLinks call
 * that holds only the links of items whose section was resolved.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Counters;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects.Cache.References;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.DatabaseObjects.Handlers.References.Hierarchy;
    using SelroLia.DOCs.DatabaseObjects.Import;
    using SelroLia.DOCs.ServerResources.Strings;

    public class ConvertBomSectionsAction : SetupAction
    {
        /// <summary>
        /// Builds a lookup from section object id to BomSection for the whole BOM sections
        /// reference, and links each section to its parent object so FullName can walk upward. It
        /// throws if a section lacks the name parameter (First), if two objects share an id
        /// (ToDictionary), or if a ParentId names an id that is not among the loaded sections.
        /// </summary>
        private static Dictionary<int, BomSection> LoadBomSections(
            ParameterGroupsGateway parameterGroupsGateway)
        {
            var bomSectionsGroup =
                parameterGroupsGateway.GetParameterGroupTree(
                    SystemParameterGroups.BomSections,
                    LoadChildParameterGroupsMode.All);
            var bomSectionsGateway = new ReferenceGateway(
                parameterGroupsGateway,
                bomSectionsGroup.GetMasterGroup());
            var bdls = new DataLoadSettings(bomSectionsGroup);
            var bomSectionDataobjects = bomSectionsGateway.GetReferenceData(
                bdls, 0, 0, false);

            // The name parameter is found in the master group by a fixed identifier, and its
            // numeric key is then matched against each object's parameters.
            var bomSectionNameParameterInfo = bomSectionsGroup.GetMasterGroup()
                .Parameters.Find(new System.Guid("f769bbbe-9b88-4224-a2c5-2a55d0b9570f"));

            var dict = bomSectionDataobjects.ToDictionary(
                   s => s.Key.Id,
                   s => new BomSection
                   {
                       ParentId = s.ParentId,
                       Name = s.Parameters.First(p => p.ParameterId
                        == bomSectionNameParameterInfo.Key.Id).Value.ToString()
                   });
            // Parents are linked only after every section is in the dictionary, so the order of
            // the loaded objects does not matter; a ParentId of 0 marks a top-level section.
            foreach (var bomSection in dict.Values)
            {
                if (bomSection.ParentId != 0)
                    bomSection.Parent = dict[bomSection.ParentId];
            }
            return dict;
        }

        /// <summary>
        /// One node of the section tree; Name and ParentId come from the stored data, and Parent is
        /// set by LoadBomSections.
        /// </summary>
        class BomSection
        {
            public string Name;
            public int ParentId;
            public BomSection Parent;
            string _fullName;
            /// <summary>
            /// Section names joined by '/', from just below the topmost section down to this one,
            /// computed on first use and cached. The section with no parent adds no segment, so for
            /// A (top) &gt; B &gt; C the result for C is "B/C", for B it is "B" and for A it is an
            /// empty string. The walk stops only at a section whose Parent is null.
            /// </summary>
            public string FullName
            {
                get
                {
                    if (_fullName == null)
                    {
                        var list = new List<string>(5);
                        var bomSection = this;
                        while (bomSection.Parent != null)
                        {
                            list.Add(bomSection.Name);
                            bomSection = bomSection.Parent;
                        }
                        list.Reverse();
                        _fullName = string.Join("/", list.ToArray());
                    }
                    return _fullName;
                }
            }
        }

        /// <summary>
        /// Working state for one item: its parent hierarchy links, the id of a document to fall
        /// back on, and the section once resolved.
        /// </summary>
        class NomenclatureObject
        {
            public readonly List<HierarchyLinkData> Parents = new List<HierarchyLinkData>();
            public int LinkedObjectId;
            public BomSection Section;
        }

        protected override void Run(DatabaseSession session)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            ParameterGroupCollection nomenclatureGroupTree =
                parameterGroupsGateway.GetParameterGroupTree(
                    SystemParameterGroups.Nomenclature,
                    LoadChildParameterGroupsMode.All);
            // Without the nomenclature reference there is nothing to convert.
            if (nomenclatureGroupTree.Count == 0)
                return;

            var documentsGroupTree =
                parameterGroupsGateway.GetParameterGroupTree(
                    SystemParameterGroups.Documents,
                    LoadChildParameterGroupsMode.All);
            var documentsReferenceGroup =
                documentsGroupTree.Count == 0
                ? null
                : documentsGroupTree.GetMasterGroup();
            var documentCodeGroup =
                documentsGroupTree.Find(
                    new System.Guid("690aa86a-d116-44bd-9ab1-88a32ee009c9"));
            // The document fallback needs both the documents master group and its code group;
            // clearing documentsReferenceGroup here turns the fallback off in the loop below.
            if (documentCodeGroup == null)
                documentsReferenceGroup = null;

            var bomSectionsById = LoadBomSections(parameterGroupsGateway);

            // Настройка Загрузки данных для Номенклатуры
            // Определяем список ID групп параметров справочника Номенклатура.
            var loadParameterGroups = new ParameterGroupCollection();
            // Only the section-link and document-link groups of the nomenclature are requested; a
            // group that is not found is left out of the load, and the step that reads it is
            // skipped.
            var bomSectionGroupId =
                nomenclatureGroupTree.Find(
                    new System.Guid(
                        "81c9fae1-670d-4504-bbe1-4d4a69829329"));
            var documentsGroupId =
                nomenclatureGroupTree.Find(
                    new System.Guid(
                        "de0fd52a-fde1-4729-89c8-c812911d2c54"));
            if(bomSectionGroupId != null)
                loadParameterGroups.Add(bomSectionGroupId);
            if(documentsGroupId != null)
                loadParameterGroups.Add(documentsGroupId);
            var nomenclatureDataLoadSettings =
                new DataLoadSettings(loadParameterGroups);
            var nomenclatureGateway =
                new ReferenceGateway(
                    parameterGroupsGateway,
                    nomenclatureGroupTree.GetMasterGroup());
            var complexHierarchyReferenceGateway =
                new ComplexHierarchyReferenceGateway(
                    parameterGroupsGateway,
                    nomenclatureGroupTree.GetMasterGroup());
            var nomenclatureObjects = nomenclatureGateway.GetReferenceData(
                nomenclatureDataLoadSettings, 0, 0, false);
            var nomenclatureIds =
                nomenclatureObjects.Select(obj => obj.Key.Id).ToList();
            // Gets the hierarchy links from every loaded item to its parents; later the variable
            // is reused only for its Count, as the capacity of the list to save.
            var links =
                complexHierarchyReferenceGateway.GetLinks(
                   nomenclatureIds,
                   ComplexHierarchyReferenceGateway
                      .LinksRelation.Parents).TakeList();
            var nomenclatureObjectsById =
                new Dictionary<int, NomenclatureObject>(nomenclatureObjects.Count);
            // Groups links by child object id; items with no parent link get no entry and are
            // ignored from here on, since there is nothing to write to.
            foreach (var link in links)
            {
                if (!nomenclatureObjectsById.TryGetValue(link.ObjectId,
                    out NomenclatureObject nomenclatureObject))
                {
                    nomenclatureObjectsById.Add(
                        link.ObjectId, nomenclatureObject = new NomenclatureObject());
                }
                nomenclatureObject.Parents.Add(link);
            }
            var needSecondStep = false;
            foreach (var obj in nomenclatureObjects)
            {
                if (nomenclatureObjectsById.TryGetValue(
                    obj.Key.Id, out NomenclatureObject nomenclatureObject))
                {
                    if (bomSectionGroupId != null)
                    {
                        // Only the first section link is used, and a missing list or an id of 0
                        // means no section. The id must exist in bomSectionsById, or the indexer
                        // throws.
                        var bomSectionLinks = obj.GetLinks(bomSectionGroupId.Key.Id);
                        var bomSectionLinkId =
                            bomSectionLinks == null
                            ? 0
                            : bomSectionLinks.FirstOrDefault();
                        if (bomSectionLinkId != 0)
                            nomenclatureObject.Section =
                                bomSectionsById[bomSectionLinkId];
                    }
                    // Fallback: takes the first document link whose target group is the documents
                    // master group and remembers the document id, so all documents are fetched in
                    // one batch instead of one query per item.
                    if (nomenclatureObject.Section == null
                        && documentsReferenceGroup != null
                        && documentsGroupId != null)
                    {
                        var docLinkTmp = obj.GetAnyReferenceLinks(documentsGroupId.Key.Id);
                        var docLink =
                            docLinkTmp == null
                            ? null
                            : docLinkTmp.FirstOrDefault(
                                l => l.GroupId == documentsReferenceGroup.Key.Id);
                        if (docLink != null)
                        {
                            nomenclatureObject.LinkedObjectId = docLink.ObjectId;
                            needSecondStep = true;
                        }
                    }
                }
            }

            // The second step runs only if at least one item recorded a document to look up.
            if (needSecondStep)
            {
                var docObjectIds = new List<int>();
                foreach (var nomenclatureObject in nomenclatureObjectsById
                    .Values)
                {
                    if (nomenclatureObject.Section == null
                        && nomenclatureObject.LinkedObjectId != 0)
                    {
                        docObjectIds.Add(nomenclatureObject.LinkedObjectId);
                    }
                }

                loadParameterGroups.Clear();
                loadParameterGroups.Add(documentCodeGroup);
                // Loads only the code group of those documents whose Id is one of the collected
                // ids.
                nomenclatureDataLoadSettings = new DataLoadSettings(
                    loadParameterGroups)
                {
                    SearchTerms = new TermGroup(TermGroupItemType.Default)
                    {
                        Items = new List<TermGroupItem> {
                            new SearchTerm
                            {
                                First = new SearchField
                                {
                                    PathToParameter = new List<int>{
                                        documentsReferenceGroup.Key.Id,
                                    },
                                    SystemField = SystemFields.Id,
                                },
                                Operation = OperationType.IsOneOf,
                                Second = ValueListOperand.Create(docObjectIds),
                            },
                        },
                    },
                };
                var documentObjects =
                    (List<ReferenceDataObject>)new ReferenceGateway(
                        parameterGroupsGateway,
                        documentsReferenceGroup)
                    .GetReferenceData(
                        nomenclatureDataLoadSettings, 0, 0, false);
                // Maps each document id to its first code link; documents without one are left
                // out, and items pointing at them stay without a section.
                var documentCodeIdsById =
                   new Dictionary<int, int>(documentObjects.Count);
                foreach (var obj in documentObjects)
                {
                    var codeLinks = obj.GetLinks(documentCodeGroup.Key.Id);
                    var linkId = codeLinks == null ? 0 : codeLinks.FirstOrDefault();
                    if (linkId != 0)
                    {
                        documentCodeIdsById.Add(obj.Key.Id, linkId);
                    }
                }
                foreach (var nomenclatureObject
                    in nomenclatureObjectsById.Values)
                {
                    if (nomenclatureObject.Section == null
                        && nomenclatureObject.LinkedObjectId != 0)
                    {
                        // The code link value is used directly as a key into bomSectionsById, so
                        // it must be a section id, or the indexer throws.
                        if (documentCodeIdsById.TryGetValue(
                            nomenclatureObject.LinkedObjectId,
                            out int sectionId))
                        {
                            nomenclatureObject.Section =
                                bomSectionsById[sectionId];
                        }
                    }
                }
            }
            // The hierarchy group parameter that receives the section path, found by a fixed
            // identifier.
            var bomNameParameterInfo =
                complexHierarchyReferenceGateway.HierarchyGroup.Parameters.Find(
                    new System.Guid(
                        "7e2425f7-15ea-4921-be03-b60db93fbe28"));
            // From here, links holds only the links to save, so links of unresolved items are not
            // passed to SaveLinks.
            links = new List<HierarchyLinkData>(links.Count);
            foreach (var nomenclatureObject in nomenclatureObjectsById.Values)
            {
                if (nomenclatureObject.Section != null)
                {
                    // Each parent link's parameters are replaced by a single parameter holding the
                    // path, so other parameters on those links are not included in the save. For
                    // example, item 10 with parent links to 3 and 7 and section C under A > B gets
                    // "B/C" on both links.
                    foreach (var parent in nomenclatureObject.Parents)
                    {
                        parent.Parameters.Clear();
                        parent.Parameters.Add(
                            new Parameter(
                                bomNameParameterInfo.Key.Id,
                                nomenclatureObject.Section.FullName));
                    }
                    links.AddRange(nomenclatureObject.Parents);
                }
            }
            // A single save for all changed links, with no import context or data cache passed.
            complexHierarchyReferenceGateway.SaveLinks(
                links,
                importContext: null,
                dataCache: null);
        }

        /// <summary>
        /// The action reports itself as not visible, and its description text comes from the server
        /// resource strings.
        /// </summary>
        public override bool Visible { get { return false; } }

        public override string ActionComment => Texts.ConvertBomSectionsAction;
    }
}
