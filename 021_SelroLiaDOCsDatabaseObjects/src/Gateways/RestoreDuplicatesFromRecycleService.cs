/*
 * Finds which deleted records would break a unique index if restored from the recycle bin, and
 * builds batched updates that rename them so the restore can go ahead.
 * GetDuplicateObjectsForRecycleRestore loads the deleted objects of each active reference and
 * checks them with CheckUnique. For each class that clashes it picks one string parameter to
 * rename, and it returns one DuplicateInfo per object group. CreateUpdateParamQueries takes such a
 * DuplicateInfo and produces a Batch of update queries that append a copy suffix, with a counter
 * where needed, to the chosen parameter and, for the files group, to the file path. Both methods
 * share _usedNames, so the duplicate search must have run for a class before renaming it, since
 * renaming reads that class's entry by indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    #nullable enable
    internal sealed class RestoreDuplicatesFromRecycleService
    {
        private DatabaseGateway _database;
        private DesktopGateway _desktopGateway;
        /// <summary>
        /// Per class id, values of the rename parameter that are already taken: those of
        /// non-duplicate deleted objects in the same restore set and those generated by
        /// CreateUpdateParamQueries. It lives as long as the service instance, so names accumulate
        /// across calls.
        /// </summary>
        private Dictionary<int, List<string>> _usedNames = new Dictionary<int, List<string>>();

        public RestoreDuplicatesFromRecycleService(DesktopGateway desktopGateway)
        {
            // Every DatabaseSession opened by this service uses this database.
            _database = desktopGateway.Database;
            _desktopGateway = desktopGateway;
        }

        /// <summary>
        /// Получает информацию о дубликатах для объектов при их восстановлении из корзины
        /// </summary>
        /// <param name="info">Информация о объектах для восстановления</param>
        /// <returns>Информация о дубликатах объектов для каждой группы</returns>
        public List<DuplicateInfo> GetDuplicateObjectsForRecycleRestore(PacketOperationInfo info)
        {
            // These three maps are keyed by reference id and get an entry only for references
            // where CheckUnique reported at least one clash.
            var isReferenceCanBeRestored = new Dictionary<int, bool>();
            var parametersForRename = new Dictionary<int, Dictionary<int, (ParameterGroup, ParameterInfo)>>();
            var groupsDuplicateMap = new Dictionary<int, List<UniqueIndexCheckError>>();
            var objectsGroups = info.Objects.Keys;

            List<DuplicateInfo> resultList = new List<DuplicateInfo>();

            // One session covers all loads, uniqueness checks and group lookups for every
            // reference.
            using (new DatabaseSession(_database))
            {
                // Ids in info.Objects that are not active references are skipped without error and
                // produce no DuplicateInfo.
                var references = GetActiveReferences(objectsGroups);
                foreach (var reference in references)
                {
                    var groupObjects = info.GetGroupObjects(reference.Key.Id);
                    var referenceGateway = new ReferenceGateway(_desktopGateway, reference);

                    var parameterGroupsGateway = new ParameterGroupsGateway(_desktopGateway);
                    // Each group in info must hold at least one object, because First() throws on
                    // an empty sequence.
                    parameterGroupsGateway.GetParameterGroup(groupObjects.First());
                    var loadSettings = new DataLoadSettings(reference)
                    {
                        LoadChildrenCount = true,
                        States = new List<ReferenceDataObject.States>
                        {
                            ReferenceDataObject.States.Normal,
                            ReferenceDataObject.States.New,
                        }
                    };

                    loadSettings.SearchTerms = new TermGroup(TermGroupItemType.Default);
                    // References that support the desktop are filtered by the Id field, others by
                    // the Key field, and the term keeps only the objects passed in for this group.
                    var systemField = reference.SupportsDesktop ? SystemFields.Id : SystemFields.Key;
                    loadSettings.SearchTerms.AddTerm(reference.Key.Id, systemField, OperationType.Contains, groupObjects);

                    // Only records in the deleted state are loaded, that is the ones waiting in
                    // the recycle bin.
                    loadSettings.Deleted = DeletedLoadSettings.DeletedOnly;

                    // The first load only tells which classes are present; its result is replaced
                    // by the second load below once the index parameters are known.
                    var deletedObjects = referenceGateway.GetReferenceData(loadSettings);

                    foreach (int classId in deletedObjects.Select(o => o.ClassId))
                    {
                        int uniqueIndexId = ParameterGroupUniqueIndexCache.GetUniqueIndexId(referenceGateway, classId);
                        // An id of zero or less means the class has no unique index, so nothing
                        // extra needs loading for it.
                        if (uniqueIndexId <= 0)
                        {
                            continue;
                        }

                        var index = reference.FindIndex(uniqueIndexId);

                        // Repeated class ids and index parameters shared by several classes are
                        // added only once thanks to the Contains check.
                        foreach (IndexParameter indexParameter in index.Parameters)
                        {
                            if (!loadSettings.LoadParameters.Parameters.Contains(indexParameter.ParameterId))
                            {
                                loadSettings.LoadParameters.Parameters.Add(indexParameter.ParameterId);
                            }
                        }
                    }

                    // Reloading with the index parameters gives CheckUnique the values it compares
                    // against live records.
                    deletedObjects = referenceGateway.GetReferenceData(loadSettings);
                    // Each returned error carries in SourceKey the key of the deleted object that
                    // clashes.
                    var groupDuplicateMap = referenceGateway.CheckUnique(deletedObjects);

                    if (groupDuplicateMap.Any())
                    {
                        List<ReferenceDataObject> notDuplicatedDeletedObjects = new List<ReferenceDataObject>();
                        foreach (var deletedObject in deletedObjects)
                        {
                            // An object counts as a duplicate only when both Id and Guid of its
                            // key match an error's SourceKey.
                            if (!groupDuplicateMap.Any(c => c.SourceKey.Id == deletedObject.Key.Id
                                            && c.SourceKey.Guid == deletedObject.Key.Guid))
                            {
                                notDuplicatedDeletedObjects.Add(deletedObject);
                            }
                        }

                        var duplicateObjectIds = groupDuplicateMap.Select(c => c.SourceKey.Id);

                        // A class id repeats when several duplicates share a class; the loop below
                        // then overwrites the same entry with the same pair.
                        List<int> classIds = deletedObjects.Where(d => duplicateObjectIds.Contains(d.Key.Id)).Select(d => d.ClassId).ToList();

                        var parameters = new Dictionary<int, (ParameterGroup, ParameterInfo)>();
                        foreach (int classId in classIds)
                        {
                            // Classes with no unique string parameter get no entry, so their
                            // duplicates cannot be renamed.
                            var uniqueParameter = GetUniqueIndexParameterForRename(reference, classId);
                            if (uniqueParameter != null)
                            {
                                parameters[classId] = (
                                    uniqueParameter.Value.uniqueIndexParameterGroup,
                                    uniqueParameter.Value.uniqueIndexParameter);

                                if (!_usedNames.ContainsKey(classId))
                                {
                                    _usedNames.Add(classId, new List<string>());
                                }

                                foreach (var notDuplicatedDeletedObject in notDuplicatedDeletedObjects.FindAll(n => n.ClassId == classId))
                                {
                                    // Values of the non-duplicate objects are reserved because
                                    // those objects will come back with them, and a generated name
                                    // must not collide with them.
                                    _usedNames[classId].Add((string)notDuplicatedDeletedObject.GetValue(uniqueParameter.Value.uniqueIndexParameter.Key.Id));
                                }
                            }
                        }

                        parametersForRename.Add(reference.Key.Id, parameters);

                        // CanRestoreWithRename is true when at least one clashing class of this
                        // reference has a parameter to rename.
                        var canRestoreWithRename = parameters.Any();
                        isReferenceCanBeRestored.Add(reference.Key.Id, canRestoreWithRename);
                        groupsDuplicateMap.Add(reference.Key.Id, groupDuplicateMap);

                        // duplicateObjectsInfo holds this reference's objects alone, so MakeObjectsList
                        // returns no group of an earlier reference again. Each returned group is
                        // added to resultList.
                        var duplicateObjectsInfo = new ParameterGroupsWithIdentifiers<int>();
                        duplicateObjectsInfo.AddObjects(reference.Key.Id, groupDuplicateMap.Select(c => c.SourceKey.Id).ToList());

                        // Loads only the clashing deleted objects, with the same extra parameters,
                        // grouped by reference.
                        var objectsGroup = DesktopBaseGateway.MakeObjectsList(_desktopGateway, duplicateObjectsInfo, DeletedLoadSettings.DeletedOnly, true, loadSettings.LoadParameters.Parameters);
                        
                        foreach (var group in objectsGroup)
                        {
                            var duplicateInfo = new DuplicateInfo
                            {
                                GroupObjects = group,
                                CanRestoreWithRename = isReferenceCanBeRestored[group.GroupId],
                                ParametersForRename = parametersForRename[group.GroupId],
                                DuplicateMap = groupsDuplicateMap[group.GroupId]
                            };

                            resultList.Add(duplicateInfo);
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Получить параметр, по которому будет проверяться уникальность для генерации уникального значения параметра
        /// </summary>
        /// <param name="reference">Справочник</param>
        /// <param name="classId">Класс</param>
        /// <returns>Параметр справочника и его группа, если уникальный параметр найден. В противном случае - null</returns>
        private (ParameterGroup uniqueIndexParameterGroup, ParameterInfo uniqueIndexParameter)? GetUniqueIndexParameterForRename(ParameterGroup reference, int classId)
        {
            // Starts as null and is returned unchanged when no index or no fitting parameter is
            // found.
            var uniqueIndexParameterForRename = new (ParameterGroup, ParameterInfo)?();

            int uniqueId = ParameterGroupUniqueIndexCache.GetUniqueIndexId(new ReferenceGateway(_desktopGateway, reference) { SupportsDesktop = false }, classId);
            // Zero means the class has no unique index, so there is nothing to rename.
            if (uniqueId == 0)
            {
                return uniqueIndexParameterForRename;
            }

            // An id that is set but names no index on the reference is reported as an
            // InvalidOperationException with the formatted resource text.
            var uniqueIndex = reference.FindIndex(uniqueId);
            if (uniqueIndex == null)
            {
                throw new InvalidOperationException(string.Format(SelroLia.DOCs.ServerResources.Strings.Texts.UniqueIndexNotFoundFormat, uniqueId));
            }

            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(_desktopGateway);
            // Index parameters are tried in index order and the first one that fits wins.
            foreach (var indexParameterId in uniqueIndex.Parameters.Select(p => p.ParameterId))
            {
                var parameter = reference.Parameters.Find(p => p.Key.Id == indexParameterId);

                var referenceOrGroup = reference;
                if (parameter == null)
                {
                    // A parameter not declared on the reference itself is looked up in the whole
                    // tree of its child groups, and the group that declares it becomes the target
                    // of the update query.
                    referenceOrGroup = groupsGateway.GetParameterGroupTree(reference.Key.Guid, LoadChildParameterGroupsMode.All, true)
                    .Where(p => p.Parameters.Select(r => r.Key.Id).Contains(indexParameterId))
                    .FirstOrDefault();

                    if (referenceOrGroup != null)
                    {
                        parameter = referenceOrGroup.Parameters.Find(p => p.Key.Id == indexParameterId);
                    }
                }

                // Only standard string parameters can take a text suffix, so numeric, date or
                // other kinds are passed over.
                if (parameter != null && parameter.ParameterInfoType == ParameterInfoType.Standard && ParameterTypeInfo.IsString(parameter.ParameterType))
                {
                    uniqueIndexParameterForRename = (referenceOrGroup, parameter);
                    break;
                }
            }

            return uniqueIndexParameterForRename;
        }

        /// <summary>
        /// Создать запросы для данных группы на обновление параметра, по которому была найдена ошибка уникальности
        /// </summary>
        /// <param name="groupsGateway">Гейтвей групп</param>
        /// <param name="reference">Справочник</param>
        /// <param name="groupDuplicateInfo">Информация о дубликатах в группе</param>
        /// <returns>Список запросов</returns>
        public Batch CreateUpdateParamQueries(ParameterGroupsGateway groupsGateway, ParameterGroup reference, DuplicateInfo groupDuplicateInfo)
        {
            // The batch gets one update query per class listed in ParametersForRename.
            var batch = new Batch(groupsGateway.Database);
            using (new DatabaseSession(_database))
            {
                var referenceGateway = new ReferenceGateway(_desktopGateway, reference) { SupportsDesktop = false };
                
                var classesGateway = new ClassesGateway(referenceGateway);

                // The class list maps each deleted object's ClassId to its class and group.
                var classesInfo = classesGateway.GetReferenceClasses(reference.Key.Id, false, false);
                string systemFieldName = SystemFieldNames.GetName(SystemFields.Id);
                // The Files system group also stores a path that contains the file name, so that
                // path must be renamed together with the name.
                bool isFilesGroup = reference.Key.Guid == SystemParameterGroups.Files;
                ParameterInfo? parameterForFilePath = null;
                if (isFilesGroup)
                {
                    parameterForFilePath = reference.Parameters.Find(SystemFileReferenceFields.Path);
                }

                // The key is the class id and the value is the group and parameter found by
                // GetUniqueIndexParameterForRename.
                foreach (var parameterForRename in groupDuplicateInfo.ParametersForRename)
                {
                    var query = UpdateQueryBuilder.Create(parameterForRename.Value.group, _database);
                    var deletedObjects = groupDuplicateInfo.GroupObjects.Objects.FindAll(o => o.ClassId == parameterForRename.Key);

                    // Both CASE expressions switch on the Id field; each object gets its own WHEN
                    // branch below, and the ELSE set after the loop keeps the current column
                    // value.
                    CaseField renamedParameterValue = CaseFieldBuilder.BuildTemplateForField(query, systemFieldName, string.Empty);
                    CaseField newFilePath = CaseFieldBuilder.BuildTemplateForField(query, systemFieldName, string.Empty);
                    // The class's unique index is what each candidate name is checked against.
                    int uniqueId = ParameterGroupUniqueIndexCache.GetUniqueIndexId(referenceGateway, parameterForRename.Key);

                    foreach (var deletedObject in deletedObjects)
                    {
                        ClassObject classObject = classesInfo.Classes.Find(c => c.Key.Id == deletedObject.ClassId);
                        groupsGateway.GetParameterGroup(classObject.GroupId);

                        Dictionary<int, string?> parameterValues = new Dictionary<int, string?>();

                        DynamicData uniqueIndexParameterValue = referenceGateway.GetParameterValue(deletedObject.Key.Id, 0, parameterForRename.Value.parameter.Key.Id);
                        string uniqueIndexParameterString = uniqueIndexParameterValue.GetString();
                        int duplicateValueNumber = 0;

                        string parameterValueForFilePath = string.Empty;
                        string newParameterValueForFilePath = string.Empty;
                        int uniqueIndexParameterStringIndex = -1;
                        if (isFilesGroup)
                        {
                            parameterValueForFilePath = referenceGateway.GetParameterValue(deletedObject.Key.Id, 0, parameterForFilePath.Key.Id).GetString();
                            // The last place where the name occurs in the path marks where the
                            // renamed value is spliced in; the part of the path before it is kept.
                            uniqueIndexParameterStringIndex = parameterValueForFilePath.LastIndexOf(uniqueIndexParameterString);
                        }
                        // Candidates are tried until one is free, with the copy text lowercased as
                        // c: the name Plan gives Plan - c, then Plan - c(1), Plan - c(2), and so
                        // on.
                        while (true)
                        {
                            string postfix = " - " + SelroLia.DOCs.Resources.Strings.Texts.CopyText.ToLower() + (duplicateValueNumber == 0 ? string.Empty : "(" + duplicateValueNumber + ")");

                            // For files the suffix goes before the last extension, so report.docx
                            // becomes report - c.docx; a name whose only dot is at position zero,
                            // such as .env, gets the suffix at the end.
                            if (isFilesGroup && uniqueIndexParameterString.LastIndexOf(".") > 0)
                            {
                                int dotIndex = uniqueIndexParameterString.LastIndexOf(".");
                                parameterValues[parameterForRename.Value.parameter.Key.Id] = $"{uniqueIndexParameterString.Substring(0, dotIndex)}{postfix}.{uniqueIndexParameterString.Substring(dotIndex + 1, uniqueIndexParameterString.Length - (dotIndex + 1))}";
                            }
                            else
                            {
                                parameterValues[parameterForRename.Value.parameter.Key.Id] = $"{uniqueIndexParameterValue.GetString()}{postfix}";
                            }

                            if (isFilesGroup && uniqueIndexParameterStringIndex > -1)
                            {
                                // With the path docs/report.docx and the name found at index 5,
                                // the new path is docs/ followed by report - c.docx.
                                newParameterValueForFilePath = parameterValueForFilePath.Substring(0, uniqueIndexParameterStringIndex) + parameterValues[parameterForRename.Value.parameter.Key.Id];
                            }

                            // A candidate is accepted only if no record breaks the unique index
                            // with it and no earlier name for this class has taken it; otherwise
                            // the counter goes up by one.
                            if (RecordsCheckUnique.CheckUniqueData(referenceGateway, uniqueId, false, deletedObject, parameterValues).Count() <= 0
                                && !_usedNames[deletedObject.ClassId].Contains(parameterValues[parameterForRename.Value.parameter.Key.Id]))
                            {
                                break;
                            }

                            duplicateValueNumber++;
                        }
                        // Reserving the accepted name makes the next object of the same class
                        // receive a different suffix.
                        _usedNames[deletedObject.ClassId].Add(parameterValues[parameterForRename.Value.parameter.Key.Id]);

                        renamedParameterValue.When(deletedObject.Key.Id).Then(parameterValues[parameterForRename.Value.parameter.Key.Id], true);
                        if (isFilesGroup)
                        {
                            newFilePath.When(deletedObject.Key.Id).Then(newParameterValueForFilePath, true);
                        }
                    }

                    // Rows of this query without a WHEN branch keep their current value of the
                    // parameter's field.
                    renamedParameterValue.Else(_desktopGateway.Field(parameterForRename.Value.parameter.FieldName));

                    query.SetFieldValue(_desktopGateway.Field(parameterForRename.Value.parameter.FieldName), renamedParameterValue);
                    // The update is limited to the deleted objects of this class by their ids.
                    query.WithOneOfTerm(SystemFields.Id, deletedObjects.Select(o => o.Key.Id), LogicalOperatorType.And);

                    if (isFilesGroup)
                    {
                        // The path field gets the same ELSE fallback, so only the renamed files
                        // change their path.
                        newFilePath.Else(_desktopGateway.Field(parameterForFilePath.FieldName));
                        query.SetFieldValue(_desktopGateway.Field(parameterForFilePath.FieldName), newFilePath);
                    }
                    batch.AddQuery(query);
                }
            }
            return batch;
        }

        /// <summary>
        /// Получить активные справочники из списка справочников
        /// </summary>
        /// <param name="referenceIds">Идентификаторы справочников</param>
        /// <returns>Активные справочники из списка</returns>
        private IEnumerable<ParameterGroup> GetActiveReferences(IEnumerable<int> referenceIds)
        {
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(_desktopGateway);
            var parameterGroupCollection = groupsGateway.GetParameterGroups(referenceIds, true);
            // A group is kept only when it is of the Reference type and its activity status is
            // Normal.
            return parameterGroupCollection.Where(IsReferenceActive);

            bool IsReferenceActive(ParameterGroup reference)
            {
                return reference.GroupType == ParameterGroupType.Reference
                && reference.ActivityStatus == GroupActivityStatus.Normal;
            }
        }
    }
}
