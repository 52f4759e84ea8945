/*
 * Writes the linked references of an export and, before that, works out which references belong in
 * it. FindLinkedObjects starts from LinkedObjects and repeatedly loads each reference's group
 * tree, collecting further dependencies until ProcessNewObjects ends the search. It then checks
 * export rights, decides which references export their structure and replaces LinkedObjects with
 * the checked set. ExportClassesAsync later walks that set and writes each reference's class
 * definitions, or only their keys, together with the external groups, parameters and classes they
 * point to. WriteGroupHeader opens an object that every caller must close itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Export.Classes;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Database;

#pragma warning disable 

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public partial class ExportGateway
    {
        /// <summary>
        /// For each linked reference this writes a header for its master group, the external
        /// objects of its group settings, and the external keys used by its own classes and by the
        /// classes of its slave groups. It then writes either full class definitions or only class
        /// keys. The object opened by WriteGroupHeader stays open until the final WriteEndObject of
        /// each iteration.
        /// </summary>
        private async ValueTask ExportClassesAsync(TextDataWriter writer)
        {
            writer.WriteStartArray("ReferenceClasses");
            foreach (var item in LinkedObjects)
            {
                int refId = item.Key;
                // References whose own group may not be exported are left out of the array
                // entirely.
                if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(refId, true)))
                    continue;
                var exportSettings = item.Value.StructureSettings;
                var groups = item.Value.ParameterGroupTree;
                // A tree without a master group cannot be exported, so the whole export stops
                // here.
                var master = groups.GetMasterGroup() ?? throw new InvalidOperationException($"{nameof(groups.GetMasterGroup)}");
                WriteGroupHeader(writer, master);
                var classes = item.Value.ReferenceClasses;

                WriteExternalObjects(writer, groups, classes.GroupSettings.Select(s => s.Data), classes.GroupSettings.Select(s => s.GroupId));

                List<KeyValuePair<ParameterGroup, ReferenceClassesInfo>> slaveGroupsClasses = new List<KeyValuePair<ParameterGroup, ReferenceClassesInfo>>();

                foreach (var parameterGroup in groups)
                {
                    // Only slave groups that support classes are collected; the master group
                    // itself (MasterGroupId 0) is covered by the reference's own class list.
                    if (parameterGroup.SupportsClasses && parameterGroup.MasterGroupId != 0)
                    {
                        var slaveClasses = _classesGateway.GetReferenceClasses(parameterGroup.Key.Id, true, IncludeSigningParameters);
                        slaveClasses.GroupSettings = _classesGateway.GetClassGroupSettings(parameterGroup.Key.Id);
                        slaveGroupsClasses.Add(new KeyValuePair<ParameterGroup, ReferenceClassesInfo>(parameterGroup, slaveClasses));
                    }
                }

                // GetExternalIdentifiers sorts the referenced ids into eight buckets. Only the
                // first three are read below: index 0 holds parameter groups, 1 holds parameters
                // and 2 holds classes.
                List<int>[] extIds = new List<int>[8];
                for (int i = 0; i < extIds.Length; i++)
                    extIds[i] = new List<int>();

                classes.Classes.ForEach(cl => cl.GetExternalIdentifiers(extIds));
                slaveGroupsClasses.ForEach(sgcl => sgcl.Value.Classes.ForEach(cl => cl.GetExternalIdentifiers(extIds)));

                if (extIds[0].Count > 0) //Обрабатываем parameterGroups и parameters сначала потому что в списке классов могут встретиться из первого списка
                {
                    // Distinct drops ids found in several classes, so each external group key is
                    // written once.
                    var externalParameterGroups = GroupsGateway.GetParameterGroups(extIds[0].Distinct(), false, true, true, false);
                    GuidKeySerializer.Serialize(writer, "ExternalParameterGroups",
                        externalParameterGroups.Select(g => g.Key));
                }

                if (extIds[1].Count > 0)
                {
                    var externalParameters = _parametersGateway.GetParameters(extIds[1].Distinct());
                    GuidKeySerializer.Serialize(writer, "ExternalParameters", externalParameters.Select(p => p.Key));
                }

                if (extIds[2].Count > 0)
                {
                    List<GuidKey> externalParameterClasses = _classesGateway.GetClassesKeys(extIds[2].Distinct().ToList());
                    GuidKeySerializer.Serialize(writer, "ExternalClasses", externalParameterClasses);
                }

                // Full class definitions are written only when the entry is not marked
                // objects-only and includes structure. Otherwise only the class keys go out, so
                // the importer can match classes it already has.
                if (item.Value == null ? IncludeStructure : (!item.Value.ObjectsOnly && item.Value.IncludeStructure))
                {
                    writer.WriteStartElement("Classes");
                    WriteClasses(writer, classes, exportSettings);
                    writer.WriteEndElement();
                    if (slaveGroupsClasses.Count > 0)
                    {
                        writer.WriteStartArray("SlaveGroupsClasses");

                        foreach (var sgcl in slaveGroupsClasses)
                        {
                            int slaveId = sgcl.Key.Key.Id;

                            // A slave group gets the settings whose ReferenceId equals its own id.
                            // If none is found, WriteClasses receives null and writes every class
                            // of that slave group.
                            ExportDataReferenceSettings slaveSettings = exportSettings?.ObjectLists?.FirstOrDefault(s => s.ReferenceId == slaveId);

                            WriteGroupHeader(writer, sgcl.Key, false);

                            // Unlike the call for the master group, this call passes no group id
                            // list.
                            WriteExternalObjects(writer, groups, sgcl.Value.GroupSettings.Select(s => s.Data));

                            WriteClasses(writer, sgcl.Value, slaveSettings);

                            // Closes the object opened by WriteGroupHeader for this slave group.
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                }
                else
                {
                    GuidKeySerializer.Serialize(writer, "ClassesIdentify", classes.Classes.Select(c => c.Key));
                    if (slaveGroupsClasses.Count > 0)
                    {
                        writer.WriteStartArray("SlaveGroupsClassesIdentify");
                        foreach (var sgcl in slaveGroupsClasses)
                        {
                            WriteGroupHeader(writer, sgcl.Key, false);
                            // In JSON the slave class keys need a named array of their own; other
                            // formats write the keys directly inside the group object.
                            if (writer.IsJson)
                                writer.WriteStartArray("ClassesIdentify");

                            foreach (var classObject in sgcl.Value.Classes)
                            {
                                GuidKeySerializer.Serialize(writer, classObject.Key);
                            }

                            if (writer.IsJson)
                                writer.WriteEndArray();
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                }
                // Closes the reference object opened by WriteGroupHeader for the master group.
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            // The counter grows by ten for every entry in LinkedObjects, including the ones
            // skipped above. Three entries, for example, add 30.
            Counter += LinkedObjects.Count * 10;
            await OutputAsync(writer);
        }

        private void WriteHeader(TextDataWriter writer)
        {
            // These fields are always written, even when empty. Mode is added only when it differs
            // from Normal.
            writer.WriteForcedElement("Product", "T-FLEX DOCs 18");
            writer.WriteForcedElement("ProductVersion", "18.0.3.0");
            writer.WriteForcedElement("SchemaVersion", 17003);
            if (Mode != ExportMode.Normal)
                writer.WriteForcedElement("Mode", Mode);
        }

        /// <summary>
        /// Writes the chain of catalog folders above the folder that holds groupId, ordered from
        /// the top down. SingleOrDefault throws if more than one folder holds the group, and
        /// ToDictionary throws on duplicate folder ids.
        /// </summary>
        private void WriteCatalog(TextDataWriter writer, int groupId)
        {
            var catalogGateway = new ReferenceCatalogGateway(this);
            List<ReferenceCatalogFolder> catalog = catalogGateway.GetReferenceCatalog(false, false);
            var dict = catalog.ToDictionary(c => c.Key.Id, c => c);
            List<ReferenceCatalogFolder> serializedFolders = new List<ReferenceCatalogFolder>();
            ReferenceCatalogFolder current = catalog.SingleOrDefault(f => f.Items.Find(i => i.GroupId == groupId) != null);
            // Folders are collected from the leaf upwards and the walk stops at a folder whose
            // ParentId is 0, so the top folder itself is never written. For A (parent 0) → B → C,
            // where C holds the group, the loop collects C and B, and after the reverse the order
            // is B, C.
            while (current != null && current.ParentId != 0)
            {
                serializedFolders.Add(current);
                // If a parent id is missing from the catalog, the chain written is only the part
                // found so far.
                if (!dict.TryGetValue(current.ParentId, out current))
                    break;
            }
            serializedFolders.Reverse();

            writer.WriteStartArray("Catalog");
            foreach (var folder in serializedFolders)
            {
                writer.WriteForcedStartObject("Folder");
                writer.WriteOuterValue(folder.Name);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Opens a Reference object, or a ParameterGroup object when reference is false, and writes
        /// its identity fields. The caller must close it with WriteEndObject.
        /// </summary>
        private static void WriteGroupHeader(TextDataWriter writer, ParameterGroup group, bool reference = true)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

            writer.WriteStartObject(reference ? "Reference" : "ParameterGroup");
            writer.WriteForcedAttribute("Caption", group.Caption);
            writer.WriteForcedElement("Description", group.Description);
            writer.WriteForcedElement("UniqueIdentifier", group.Key.Guid);
        }

        private void WriteClasses(TextDataWriter writer, ReferenceClassesInfo classes, ExportDataReferenceSettings structureSettings)
        {
            writer.WriteStartElement("ReferenceClassesInfo");
            writer.WriteStartArray("Classes");
            foreach (var cl in classes.Classes)
            {
                ExportClassSettings classSettings = null;
                // With no class list in the settings, classSettings stays null and every class is
                // serialized.
                if (structureSettings?.Classes != null)
                {
                    int id = cl.Key.Id;
                    classSettings = structureSettings.Classes.FirstOrDefault(s => s.Id == id);
                    if (classSettings == null)
                    {
                        // A class that the settings do not list is still written, with an empty
                        // property set, when another class in this collection derives from it.
                        // This keeps every written class's base class present. Any other unlisted
                        // class is skipped.
                        if (classes.Classes.Exists(cl => cl.BaseClassId == id))
                        {
                            classSettings = new ExportClassSettings(id)
                            {
                                Properties = Array.Empty<ClassProperties>(),
                            };
                        }
                    }
                    if (classSettings == null)
                        continue;
                }
                ClassesSerializer serializer = new ClassesSerializer(writer, classSettings, Mode);
                serializer.Serialize(cl);
            }
            writer.WriteEndArray();

            // The GroupSettings array is written only when there is at least one entry.
            if (!classes.GroupSettings.IsNullOrEmpty())
            {
                writer.WriteStartArray("GroupSettings");

                foreach (var settings in classes.GroupSettings)
                {
                    writer.Serialize(settings);
                }
                writer.WriteEndArray();
            }

            writer.WriteEndElement();
        }

        internal ValueTask OutputAsync(TextDataWriter writer, bool force = false)
        {
            return OutputAsync(writer, null, force);
        }
        /// <summary>
        /// The base implementation does nothing and returns a completed ValueTask; the references
        /// list and force flag only matter to an override.
        /// </summary>
        internal virtual ValueTask OutputAsync(TextDataWriter writer, List<string> references, bool force = false)
        {
            return default;
        }

        /// <summary>
        /// Returns the groups of references that are exported without their objects. As a side
        /// effect it replaces LinkedObjects with the checked set, whose entries carry
        /// IncludeStructure flags and full group trees.
        /// </summary>
        private List<ParameterGroup> FindLinkedObjects()
        {
            bool hasSettings = LinkedObjects.HasSettings();

            // Taken before the search adds dependencies, so it holds only the references that were
            // requested directly.
            var structRefs = new HashSet<int>(LinkedObjects.Keys);

            // Caches each reference's full group tree across rounds, so a reference reached again
            // is not reloaded.
            var rootTrees = new Dictionary<int, ParameterGroupCollection>(LinkedObjects.Count);

            // The session is disposed before the final pass, so the access checks and tree loads
            // after the loop run outside it.
            using (new DatabaseSession(Database)) // Критическая секция
            {
                LinkedObjectsCollection source = LinkedObjects;
                while (true) // Цикл завершается при отсутствии новых родительских объектов (зависимостей) экспортируемых объектов
                {
                    LinkedObjectsCollection newObjects = new LinkedObjectsCollection(); // Новые объекты (зависимости) для обработки

                    List<ParameterGroup> sourceGroups = GroupsGateway.GetParameterGroups(source.Keys, false, true, true, IncludeSigningParameters);

                    foreach (ParameterGroup group in sourceGroups)
                    {
                        if (group.GroupType == ParameterGroupType.HierarchyTable)
                        {
                            ProcessHierarchyGroup(group, newObjects, hasSettings, structRefs);
                        }
                        else
                        {
                            // A slave group is handled through its master, so all lookups below
                            // use the reference id.
                            int referenceId = group.MasterGroupId == 0 ? group.Key.Id : group.MasterGroupId;

                            // Entries whose value is null are only resolved in the final pass.
                            if (source.TryGetValue(referenceId, out ReferenceLinkedObjects referenceObjects) &&
                                referenceObjects is not null)
                            {
                                if (!HasStructure && referenceObjects.Count == 0)
                                { // Если на данной итерации структура не разворачивается, то и поиск связанных объектов вложенной
                                    // структуры не выполняется. Поиск будет произведён позже, при соответствующей итерации.
                                    continue;
                                }
                                // An inactive group in the export aborts the whole export.
                                if (group.ActivityStatus != GroupActivityStatus.Normal)
                                    throw new ExportException(ExportError.InactiveGroup, group.Caption);

                                if (!rootTrees.TryGetValue(referenceId, out ParameterGroupCollection groups))
                                {
                                    groups = GroupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.All, true);
                                    rootTrees.Add(referenceId, groups);
                                }

                                ParameterGroup hierarchyGroup = group.HierarchyType == ParameterGroupHierarchyType.Complex
                                    ? GroupsGateway.GetHierarchyGroup(group.Key.Id, false)
                                    : null;
                                // In complex hierarchies the hierarchy group is queued once as a
                                // new dependency, using the reference's hierarchy-group link
                                // settings if there are any.
                                if (hierarchyGroup != null && !newObjects.ContainsKey(hierarchyGroup.Key.Id))
                                {
                                    var linkSettings = referenceObjects.Settings?.FindLink(ExportDataLinkType.HierarchyGroup);
                                    newObjects.Add(hierarchyGroup.Key.Id, new ReferenceLinkedObjects(linkSettings));
                                }

                                if (referenceObjects.Settings == null && AdditionalSettings != null)
                                    referenceObjects.Settings = AdditionalSettings.FirstOrDefault(s => s.ReferenceId == referenceId);

                                ExportByLoadDirection(LinkedObjects, referenceObjects, groups);

                                PreloadLinkGroups(referenceId, groups, referenceObjects.Settings);

                                foreach (ParameterGroup childGroup in groups)
                                {
                                    FindLinkedObjectsForGroup(childGroup, hierarchyGroup, groups, referenceId, referenceObjects, structRefs, newObjects, hasSettings);
                                }

                                // LinkedObjects may hold a different object than source in later
                                // rounds. Its tree is set only if it has none yet.
                                if (LinkedObjects.TryGetValue(referenceId, out ReferenceLinkedObjects currentRefLinkedObjects) &&
                                    currentRefLinkedObjects.AllParameterGroupTree == null)
                                {
                                    currentRefLinkedObjects.AllParameterGroupTree = groups;
                                }
                            }
                        }
                    }

                    // A true result ends the search. Otherwise the dependencies found in this
                    // round become the input of the next one.
                    if (ProcessNewObjects(newObjects))
                    {
                        break;
                    }

                    source = newObjects; // С полученными объектами производится новый круг поиска объектов
                }
            }


            List<ParameterGroup> mergedGroups = new List<ParameterGroup>();
            LinkedObjectsCollection checkedLinkedObjects = new LinkedObjectsCollection();
            var gateway = new AccessGateway(this);
            bool skipUsersGroup = SendAuthors != SendAuthorsMode.Include;

            foreach (KeyValuePair<int, ReferenceLinkedObjects> pair in LinkedObjects) // "Финальный" проход
            {
                bool structRef = structRefs.Contains(pair.Key);
                // Requested references and entries with objects are checked and kept. The
                // remaining entries, those with null values that were added as dependencies, have
                // their groups exported without objects.
                if (pair.Value is not null || structRef)
                {
                    ParameterGroup group = GroupsGateway.GetParameterGroup(pair.Key, true) ?? throw new InvalidOperationException($"{nameof(GroupsGateway.GetParameterGroup)}");
                    if (group.GroupType != ParameterGroupType.Reference && group.MasterGroupId > 0)
                        group = GroupsGateway.GetParameterGroup(group.MasterGroupId, true); // Убираем подчиненные группы: они всегда экспортируются полностью - идут в общем списке с мастер-группой
                    ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

                    // A denied export right is logged to the access log before the exception stops
                    // the export.
                    if (!gateway.IsCommandAllowed(AccessCommandId.ReferenceExport, group, 0, out _))
                    {
                        var logRecord = new AccessesLogRecord(Data.Logging.AccessesLog.AccessesLogEventType.ExportReferenceDenied, Session.UserId, Session.HostId, group.Key.Guid, 0);
                        WriterAccessesLogRecord logger = new WriterAccessesLogRecord();
                        logger.WriteLogRecord(logRecord);
                        throw new ExportException(ExportError.DeniedObject, group.Caption);
                    }

                    if (pair.Value is not null)
                    {
                        pair.Value.IncludeStructure = IncludeStructure;
                        // In Dependencies mode only the references that were requested directly
                        // keep their structure; every reference added as a dependency exports
                        // objects only.
                        if (IncludeStructure && LinkedObjectsMode == ExportLinkedObjectsMode.Dependencies && !structRef)
                        {
                            pair.Value.IncludeStructure = false; // Если единственный экпортируемый объект как мастер-группа - разворачивается ниже до полной структуры
                        }
                    }

                    checkedLinkedObjects.Add(pair.Key, pair.Value);
                }
                else
                {
                    // LoadChildParameterGroupsMode.None is used here, and the sorted tree is added
                    // to the returned groups.
                    var all = GroupsGateway.GetParameterGroupTree(pair.Key, LoadChildParameterGroupsMode.None, true);
                    if (skipUsersGroup)
                    {
                        // Unless authors are included, the Users reference is never merged into
                        // the returned groups.
                        if (all.Any(g => g.GroupType == ParameterGroupType.Reference && g.Key.Guid == SystemParameterGroups.Users))
                            continue;
                    }

                    all.SortGroupTree();
                    mergedGroups.AddRange(all);
                }
            }
            if (skipUsersGroup)
            {
                // A database without the Users group cannot be exported in this mode, so this
                // throws.
                int usersId = (GroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true) ?? throw Fault.Build(FaultType.UnsupportedValue, nameof(SystemParameterGroups.Users))).Key.Id;
                if (!checkedLinkedObjects.ContainsKey(usersId))
                {
                    // The Users reference is added with an empty entry so that it is handled as a
                    // linked reference instead of being exported in full.
                    checkedLinkedObjects.Add(usersId, new ReferenceLinkedObjects());
                }
            }
            foreach (var pair in checkedLinkedObjects)
            {
                // Entries with null values get no tree, and neither do references that never
                // reached the search loop.
                if (pair.Value is not null && rootTrees.TryGetValue(pair.Key, out ParameterGroupCollection all))
                {
                    pair.Value.AllParameterGroupTree = all;
                }
            }

            LinkedObjects = checkedLinkedObjects;
            return mergedGroups; // Объекты, группы которых будут экспортированы без имущества
        }

        /// <summary>
        /// Gathers the dependencies of one group of a reference's tree into newObjects. Reference
        /// groups are scanned for their own links first, then each optional feature adds its own
        /// dependency, and link groups are handled last.
        /// </summary>
        private void FindLinkedObjectsForGroup(ParameterGroup group, ParameterGroup hierarchyGroup, ParameterGroupCollection groups,
            int referenceId, ReferenceLinkedObjects referenceObjects, HashSet<int> sourceReferences, LinkedObjectsCollection newObjects, bool hasSettings)
        {
            ExportDataReferenceSettings referenceSettings = referenceObjects.StructureSettings;

            if (group.GroupType == ParameterGroupType.Reference)
                FindLinkedObjectsForReference(group, groups, referenceObjects, sourceReferences, newObjects, hasSettings, referenceSettings);

            AppendCertificates(newObjects, group);

            if (IncludeMacros && group.EventHandlers != null && group.EventHandlers.Count > 0)
            {
                AppendMacros(newObjects, group, referenceSettings);
            }

            if (IncludeRevisionNamingRules && group.SupportsRevisions)
            {
                AppendRevisionNamingRules(newObjects, group);
            }

            if (IncludeConfigurators && group.ConfiguratorGuid != Guid.Empty)
                AppendConfigurator(newObjects, group);

            // Applicability is collected for non-complex reference groups when it is requested or
            // when any export settings exist. Design contexts and structure types below follow the
            // same group rules but do not depend on an option.
            if (group.SupportsApplicability && group.GroupType == ParameterGroupType.Reference && group.HierarchyType != ParameterGroupHierarchyType.Complex &&
                 (IncludeProductsApplicability || hasSettings)
               )
            {
                AppendProductsApplilcability(newObjects, group);
            }

            if (group.SupportsDesignContexts && group.GroupType == ParameterGroupType.Reference && group.HierarchyType != ParameterGroupHierarchyType.Complex)
                AppendLinkedDesignContexts(group);

            if (group.SupportsStructureTypes && group.GroupType == ParameterGroupType.Reference && group.HierarchyType != ParameterGroupHierarchyType.Complex)
                AppendStructureTypes(newObjects, group);

            if (group.IsLink)
            {
                FindLinkedObjectsForLink(group, hierarchyGroup, groups, referenceId, referenceObjects, sourceReferences, newObjects);
            }
        }
    }
}
