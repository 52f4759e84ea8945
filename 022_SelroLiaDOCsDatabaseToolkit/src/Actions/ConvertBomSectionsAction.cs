/*
 * Writes a BOM-section path onto the parent hierarchy links of nomenclature objects.
 * LoadBomSections first builds a dictionary of every BOM section keyed by id, with parent
 * pointers. Run then loads the nomenclature references and their parent links, grouped by object
 * id. Each object takes its section from its own BOM-section link; if it has none, the section
 * comes from a linked document whose file-group record carries a BOM-section link. Finally the
 * parameters of each resolved object's parent links are replaced by the section's FullName, and
 * only those links are saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    using static SystemParameterGroups;

    public class ConvertBomSectionsAction : SetupAction
    {
        public ConvertBomSectionsAction()
            : base()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // Every read and the final save go through this gateway, which is built on the
            // action's Database and DefaultSession rather than on the session argument.
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

            ParameterGroupCollection nomenclatureGroups = parameterGroupsGateway.GetParameterGroupTree(
                new GuidKey(0, Nomenclature), LoadChildParameterGroupsMode.All, true);

            // Without a nomenclature tree there is nothing to convert, so the action ends before
            // BOM sections or documents are loaded.
            if (nomenclatureGroups.Count == 0)
                return;

            ParameterGroupCollection documentGroups = parameterGroupsGateway.GetParameterGroupTree(
                new GuidKey(0, Documents), LoadChildParameterGroupsMode.All, true);

            // documentsReferenceGroup ends up non-null only when the Documents tree is non-empty
            // and contains the file group. While it is null the document fallback below is
            // skipped, foundDocuments stays false, and the block that dereferences fileGroup never
            // runs.
            var documentsReferenceGroup = documentGroups.Count == 0 ? null : documentGroups.GetMasterGroup();
            var fileGroup = documentGroups.Find(new Guid("690aa86a-d116-44bd-9ab1-88a32ee009c9"));

            if (fileGroup == null)
                documentsReferenceGroup = null;

            // BOM sections are loaded up front so that any section id found later can be turned
            // into a BomSection by dictionary lookup.
            var bomSections = LoadBomSections(parameterGroupsGateway);

            var hierarchyGroups = new ParameterGroupCollection();

            var nomenclatureParameterGroup = nomenclatureGroups.Find(new Guid("81c9fae1-670d-4504-bbe1-4d4a69829329")); 
            var docParameterGroup = nomenclatureGroups.Find(new Guid("de0fd52a-fde1-4729-89c8-c812911d2c54"));

            if (nomenclatureParameterGroup != null)
                hierarchyGroups.Add(nomenclatureParameterGroup);
            // The docParameterGroup is added only when it is found, and its key is read below
            // only in that case.
            if (docParameterGroup != null)
                hierarchyGroups.Add(docParameterGroup);

            var dataLoadSettings = new DataLoadSettings(hierarchyGroups);

            // Both gateways start from the nomenclature master group: the plain one reads the
            // objects, and the hierarchical one supplies the parent links and, later, the
            // HierarchyGroup whose parameter is written.
            var referenceGateway = new ReferenceGateway(parameterGroupsGateway, nomenclatureGroups.GetMasterGroup());
            var hierarchicalReferenceGateway = new ComplexHierarchyReferenceGateway(parameterGroupsGateway, nomenclatureGroups.GetMasterGroup());

            var references = referenceGateway.GetReferenceData(dataLoadSettings);
            var nomenclatureIds = references.Select(obj => ((PrimaryKey)obj.Key).Id).ToList();
            
            var linksInfo = hierarchicalReferenceGateway.GetLinks(nomenclatureIds, ComplexHierarchyReferenceGateway.LinksRelation.Parents).ToList();
            // Links are grouped by ObjectId, so an object with three parent links gets one entry
            // holding all three. Objects without parent links get no entry, are skipped in the
            // next loop and are never saved.
            var nomenclatures = new Dictionary<int, NomenclatureObject>(references.Count);

            foreach (var linkInfo in linksInfo)
            {
                NomenclatureObject nomenclature;

                if (!nomenclatures.TryGetValue(linkInfo.ObjectId, out nomenclature))
                    nomenclatures.Add(linkInfo.ObjectId, nomenclature = new NomenclatureObject());

                nomenclature.Parents.Add(linkInfo);
            }

            bool foundDocuments = false;

            foreach (var objectInfo in references)
            {
                NomenclatureObject nomenclature;

                if (nomenclatures.TryGetValue(((PrimaryKey)objectInfo.Key).Id, out nomenclature))
                {
                    if (nomenclatureParameterGroup != null)
                    {
                        var bomSectionIds = objectInfo.GetLinks(((PrimaryKey)nomenclatureParameterGroup.Key).Id);
                        // Only the first linked id is used. A null or empty link list gives 0,
                        // which means no section.
                        int bomSectionId = bomSectionIds == null ? 0 : bomSectionIds.FirstOrDefault();

                        if (bomSectionId != 0)
                            nomenclature.Section = bomSections[bomSectionId];
                    }

                    // The document route is tried only when the direct link gave no section and
                    // both document groups were found.
                    if (nomenclature.Section == null && documentsReferenceGroup != null && docParameterGroup != null)
                    {
                        var references2 = objectInfo.GetAnyReferenceLinks(((PrimaryKey)docParameterGroup.Key).Id);
                        // Of the object's reference links, only the first one that points into the
                        // Documents master group is used.
                        var reference = references2 == null ? null : references2.FirstOrDefault(l => l.GroupId == ((PrimaryKey)documentsReferenceGroup.Key).Id);

                        if (reference != null)
                        {
                            nomenclature.LinkedObjectId = reference.ObjectId;
                            foundDocuments = true;
                        }
                    }
                }
            }

            if (foundDocuments)
            {
                // A document shared by several nomenclature objects appears once per object, which
                // the IsOneOf filter tolerates.
                var documentIds = new List<int>();

                foreach (var nomenclature in nomenclatures.Values)
                {
                    if (nomenclature.Section == null && nomenclature.LinkedObjectId != 0)
                        documentIds.Add(nomenclature.LinkedObjectId);
                }

                // The collection is reused, so the second load reads only the file group's data
                // for the documents.
                hierarchyGroups.Clear();
                hierarchyGroups.Add(fileGroup);

                dataLoadSettings = new DataLoadSettings(hierarchyGroups);

                // Restricts the load to documents whose system Id is in documentIds. Without it
                // every document would be read.
                dataLoadSettings.SearchTerms = new TermGroup
                {
                    Items = new List<TermGroupItem>
                    {
                        new SearchTerm
                        {
                            First = new SearchField
                            {
                                PathToParameter = new List<int> { ((PrimaryKey)documentsReferenceGroup.Key).Id },
                                SystemField = SystemFields.Id
                            },
                            Operation = OperationType.IsOneOf,
                            Second = ValueListOperand.Create(documentIds)
                        }
                    }
                };

                var documents = new ReferenceGateway(parameterGroupsGateway, documentsReferenceGroup).GetReferenceData(dataLoadSettings);
                // Maps a document id to the BOM-section id on its file-group record. Documents
                // without such a link are left out, so their nomenclature objects stay without a
                // section.
                var nomenclaturesMap = new Dictionary<int, int>(documents.Count);

                foreach (var objectInfo in documents)
                {
                    var bomSectionIds = objectInfo.GetLinks(((PrimaryKey)fileGroup.Key).Id);
                    int bomSectionId = bomSectionIds == null ? 0 : bomSectionIds.FirstOrDefault();

                    if (bomSectionId != 0)
                        nomenclaturesMap.Add(((PrimaryKey)objectInfo.Key).Id, bomSectionId);
                }

                foreach (var nomenclature in nomenclatures.Values)
                {
                    int bomSectionId;

                    if (nomenclature.Section == null
                        && nomenclature.LinkedObjectId != 0
                        && nomenclaturesMap.TryGetValue(nomenclature.LinkedObjectId, out bomSectionId))
                    {
                        nomenclature.Section = bomSections[bomSectionId];
                    }
                }
            }

            // linksInfo is reused as the output list, sized like the full input, and filled only
            // with links of objects that received a section.
            var bomSectionParamter = hierarchicalReferenceGateway.HierarchyGroup.Parameters.Find(new Guid("7e2425f7-15ea-4921-be03-b60db93fbe28"));
            linksInfo = new List<HierarchyLinkData>(linksInfo.Count);

            foreach (var nomenclature in nomenclatures.Values)
            {
                if (nomenclature.Section != null)
                {
                    foreach (var parent in nomenclature.Parents)
                    {
                        // Clearing leaves the section path as the only parameter on each saved
                        // link.
                        parent.Parameters.Clear();
                        parent.Parameters.Add(new Parameter(((PrimaryKey)bomSectionParamter.Key).Id, nomenclature.Section.FullName));
                    }

                    linksInfo.AddRange(nomenclature.Parents);
                }
            }

            // Links of objects that got no section are not passed here, so they are left as
            // stored.
            hierarchicalReferenceGateway.SaveLinks(linksInfo);
        }

        /// <summary>
        /// Reads every BOM-section reference and makes a BomSection from its id, ParentId and name
        /// parameter. A second pass wires the Parent pointers: for example, a section with ParentId
        /// 3 gets the section with id 3 as Parent, while ParentId 0 leaves Parent null. First
        /// throws if a section lacks the name parameter, and the parent lookup throws if a ParentId
        /// is not among the loaded ids.
        /// </summary>
        private static Dictionary<int, BomSection> LoadBomSections(ParameterGroupsGateway parameterGroupsGateway)
        {
            ParameterGroupCollection bomSectionGroups = parameterGroupsGateway.GetParameterGroupTree(
                new GuidKey(0, BomSections), LoadChildParameterGroupsMode.All, true);

            var referenceGateway = new ReferenceGateway(parameterGroupsGateway, bomSectionGroups.GetMasterGroup());
            var dataLoadSettings = new DataLoadSettings(bomSectionGroups);
            var references = referenceGateway.GetReferenceData(dataLoadSettings);

            var bomSectionNameParameterInfo = bomSectionGroups.GetMasterGroup().Parameters.Find(new Guid("f769bbbe-9b88-4224-a2c5-2a55d0b9570f"));

            var bomSections = references.ToDictionary(
                s => ((PrimaryKey)s.Key).Id,
                s => new BomSection { ParentId = s.ParentId, Name = s.Parameters.First(p => p.ParameterId == ((PrimaryKey)bomSectionNameParameterInfo.Key).Id).Value.ToString() });

            foreach (var bomSection in bomSections.Values)
            {
                if (bomSection.ParentId != 0)
                    bomSection.Parent = bomSections[bomSection.ParentId];
            }

            return bomSections;
        }

        public override bool Visible => false;

        private class BomSection
        {
            public string Name;
            public int ParentId;
            public BomSection Parent;

            private string _fullName;
            /// <summary>
            /// Computed once and cached, since sections do not change after loading. The loop walks
            /// Parent pointers and stops at a section whose Parent is null, without adding that
            /// section's name. For the chain A (root) → B → C, C's path collects C and then B, and
            /// after reversal it reads "B/C".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (_fullName == null)
                    {
                        List<string> names = new List<string>(5);

                        for (BomSection nomenclatureSection = this; nomenclatureSection.Parent != null; nomenclatureSection = nomenclatureSection.Parent)
                        {
                            names.Add(nomenclatureSection.Name);
                        }

                        names.Reverse();
                        _fullName = string.Join(@"/", names.ToArray());
                    }

                    return _fullName;
                }
            }
        }

        private class NomenclatureObject
        {
            public List<HierarchyLinkData> Parents = new List<HierarchyLinkData>();
            /// <summary>
            /// 0 means no document link was found. The section lookup through documents uses only
            /// nonzero ids.
            /// </summary>
            public int LinkedObjectId;
            public BomSection Section;
        }
    }
}
