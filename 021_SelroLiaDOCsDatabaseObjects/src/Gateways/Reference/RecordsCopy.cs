/*
 * Copies records of a reference as new objects. Linked records in other references can be copied
 * as well, and copied per-object settings follow. CreateCopy loads the selected objects, and their
 * descendants when requested, in pages of 500. For each page it collects ids of linked objects
 * through GetLinkedObjects, adjusts each record with OnCreateCopy and ChangeClass, imports the
 * page through one shared ImportContext, and records the result through OutputCopiedObjects.
 * Unless the context is in duplicate mode, linked objects are then copied in waves until no new
 * ids appear, and links are rewritten once at the end. A file duplicate takes a narrower path for
 * a single file.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
	using SelroLia.DOCs.DatabaseObjects.Import;

    /// <summary>
    /// Stateless helpers; every method works on the gateway, parameters and ImportContext passed
    /// in, and CreateCopy is the only entry point.
    /// </summary>
    internal static class RecordsCopy
    {
        /// <summary>
        /// Returns the copied objects grouped by reference id, plus a map from each new object's
        /// guid to the id it was copied from. It also rewrites parameters.CopyChildren and
        /// parameters.CopySettingsUserId in place, so callers see those changes.
        /// </summary>
        internal static CopyObjectsResult CreateCopy(ReferenceGateway referenceGateway, CopyObjectsParameters parameters)
        {
            // Used only by the file-duplicate path, to re-add the duplicate's one-to-many links
            // after import.
            LinkQueriesBuilder linkQueriesBuilder = new LinkQueriesBuilder(referenceGateway.Database, referenceGateway.Session, referenceGateway.Group, referenceGateway.ClientViewId, referenceGateway.EncryptionSupported);

            var result = new CopyObjectsResult()
            {
                NewToOldObjectMap = new Dictionary<Guid, int>(),
                CopiedObjectsByReference = new Dictionary<int, ReferenceDataObjectCollection>()
            };

            // A file duplicate needs exactly one source object and the ObjectEdit right on it.
            // With zero or several objects, the empty result is returned and nothing is copied.
            if (referenceGateway.Group.Key.Guid == Common.SystemParameterGroups.Files && parameters.IsCreateDuplicate)
            {
                if (parameters.Objects?.Count == 1)
                {
                    if (!referenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, parameters.ReferenceId, parameters.Objects[0], out _))
                        throw Fault.Build(FaultType.AccessDenied, null);
                }
                else
                {
                    return result;
                }
            }

            var parameterGroupsGateway = new ParameterGroupsGateway(referenceGateway);
            var signatureGateway       = new SignatureGateway(referenceGateway);
            var importGateway          = new ImportGateway(referenceGateway);

            var importContext = new ImportContext(referenceGateway.Database, parameters);

            // The parameter tree of this reference drives which fields and link groups are loaded
            // for the main pages.
            ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroupTree(referenceGateway.Group.Key, LoadChildParameterGroupsMode.ReferencesOnly, parameters: true);
            ParameterGroup mainGroup = parameterGroups.GetMasterGroup();

            // One-to-many link groups are removed from the collection, so the data loaded through
            // these settings does not include them.
            parameterGroups.RemoveAll(group => group.IsLink && group.LinkType == LinkType.OneToMany);

            // Copying children is dropped whenever the master group has a hierarchy type other
            // than None, and the change persists in the caller's parameters.
            if (parameters.CopyChildren && mainGroup.HierarchyType != ParameterGroupHierarchyType.None)
            {
                parameters.CopyChildren = false;
            }

            // Zero means no user was given; the current user is then the one whose settings are
            // copied at the end.
            if (parameters.CopySettingsUserId == 0)
            {
                parameters.CopySettingsUserId = referenceGateway.UserId;
            }

            // The main load also takes objects in Prototype and PrivateFolder state. Local
            // parameters are left out, and pages hold 500 objects.
            var settings = new DataLoadSettings(parameterGroups);
            settings.LoadParameters.ExcludeLocalParameters = true;
            settings.States.Add(ReferenceDataObject.States.Prototype);
            settings.States.Add(ReferenceDataObject.States.PrivateFolder);
            settings.PageSize = 500;

            // In tree mode the selected ids are passed to GetReferenceData as roots and results
            // are sorted by level. Otherwise only the selected ids are searched for, so
            // descendants are not loaded.
            if (parameters.CopyChildren)
            {
                settings.TreeMode = DataLoadSettings.LoadTreeMode.Force;
                settings.Sorting  = new Sorting { SortByLevel = true };
            }
            else
            {
                settings.SearchTerms = new TermGroup();
                settings.SearchTerms.AddTerm(referenceGateway.Group.Key.Id, SystemFields.ObjectId, OperationType.IsOneOf, parameters.Objects);
            }

            // Maps a reference id to the ids of objects linked from copies, which the next wave
            // will load and copy.
            var linkedObjects = new Dictionary<int, HashSet<int>>();
            // Record whether any loaded object was a prototype (service) or not (actual). The
            // linked-object waves use this to choose which states to load.
            bool actual = false;
            bool service = false;

            // One timestamp is shared by every copy and by the duplicate date, so all of them
            // carry the same creation time.
            DateTime creationDateTime = DateTime.Now;

            // Paging ends on an empty page or a short page. For example, 1200 objects load as
            // pages of 500, 500 and 200 at offsets 0, 500 and 1000, and the loop stops after the
            // page of 200.
            while (true)
            {
                var dataObjects = referenceGateway.GetReferenceData(settings, parameters.CopyChildren ? parameters.Objects : null);

                if (dataObjects.Count == 0)
                    break;

                // Signatures are read onto the loaded objects before import, so they travel with
                // the copies.
                signatureGateway.ReadObjectSignatures(mainGroup, dataObjects);

                // The filter keeps a linked id only when importContext.FindNewObject returns that
                // same id for its reference.
                GetLinkedObjects(
                    referenceGateway,
                    linkedObjects,
                    dataObjects,
                    parameters,
                    (objectId, referenceId) => importContext.FindNewObject(objectId, referenceId, ImportedObjectType.Object) == objectId);

                foreach (ReferenceDataObject dataObject in dataObjects)
                {
                    if ((dataObject.State & ReferenceDataObject.States.Prototype) != 0)
                        service = true;
                    else
                        actual = true;

                    // Only the explicitly selected objects are moved under the new parent;
                    // descendants loaded in tree mode keep their own ParentId.
                    if (parameters.ParentId != null && parameters.Objects.Contains(dataObject.Key.Id))
                        dataObject.ParentId = parameters.ParentId.Value;

                    // A duplicate skips OnCreateCopy; for ordinary copies the Move mode flag,
                    // timestamp and current user are passed to it.
                    if (!parameters.IsCreateDuplicate)
                        dataObject.OnCreateCopy(parameters.Mode == CopyObjectsMode.Move, creationDateTime, referenceGateway.UserId);

                    ChangeClass(referenceGateway, parameters.ChangeClassMap, mainGroup, dataObject);
                }

                // When CheckedIn is set, desktop support is switched off for the import. The
                // finally block restores the saved value even if the import throws.
                bool supportsDesktop = referenceGateway.SupportsDesktop;

                if (parameters.CheckedIn && supportsDesktop)
                    referenceGateway.SupportsDesktop = false;

                try
                {
                    importGateway.ImportObjects(dataObjects, referenceGateway, importContext).Execute();

                    // After ImportObjects, the first object of the page supplies the id that the
                    // update targets. DuplicateSourceID is taken from parameters.Objects[0], the
                    // single source id checked earlier.
                    if (referenceGateway.Group.Key.Guid == Common.SystemParameterGroups.Files && parameters.IsCreateDuplicate)
                    {
                        ReferenceDataObject firstFile = dataObjects.FirstOrDefault();
                        int fileId = firstFile?.Key.Id ?? 0;
                        if (fileId > 0)
                        {
                            // The duplicate fields are written and committed in a separate session
                            // named UpdateDuplicatedFile, before the links are re-added.
                            using (var session = new DatabaseSession(referenceGateway.Database, "UpdateDuplicatedFile", true))
                            {
                                var updDuplicate = UpdateQueryBuilder.Create(referenceGateway.Group, referenceGateway.Database);
                                updDuplicate
                                    .WithTerm(SystemFields.ObjectId, "=", fileId)
                                    .SetFieldValue(Fields.Files.DuplicateAuthorID, updDuplicate.Escape(referenceGateway.UserId))
                                    .SetFieldValue(Fields.Files.DuplicateDate, updDuplicate.Escape(creationDateTime))
                                    .SetFieldValue(Fields.Files.DuplicateSourceID, updDuplicate.Escape(parameters.Objects[0]));
                                updDuplicate.ExecuteNonQuery();
                                session.Commit();
                            }

                            // Обновить ссылки из копии файла
                            UpdateDuplicatedFileLinks(firstFile, referenceGateway, parameterGroups, linkQueriesBuilder);
                        }
                    }

                    // Records this page in the result; it runs inside the try, so a failed import
                    // records nothing for that page.
                    OutputCopiedObjects(result, importContext, mainGroup, dataObjects);
                }
                finally
                {
                    referenceGateway.SupportsDesktop = supportsDesktop;
                }

                if (dataObjects.Count < settings.PageSize)
                    break;

                settings.Offset += dataObjects.Count;
            }

            // Each pass loads the ids collected by the previous pass and gathers the next pass's
            // ids into newLinkedObjects, until a pass collects nothing.
            if (!importContext.IsDuplicateMode)
            {
                while (linkedObjects.Count != 0)
                {
                    var newLinkedObjects = new Dictionary<int, HashSet<int>>();

                    foreach (var pair in linkedObjects)
                    {
                        if (pair.Value.Count == 0)
                            continue;

                        ParameterGroup group = parameterGroupsGateway.GetParameterGroup(pair.Key);

                        // Objects of the Users reference are never copied as linked objects.
                        if (group.Key.Guid == Common.SystemParameterGroups.Users)
                            continue;

                        // Linked references load with LoadChildParameterGroupsMode.None and their
                        // own gateway, unlike the main reference.
                        parameterGroups = parameterGroupsGateway.GetParameterGroupTree(group.Key, LoadChildParameterGroupsMode.None);
                        var gateway = new ReferenceGateway(referenceGateway, group);

                        settings = new DataLoadSettings(parameterGroups);
                        settings.LoadParameters.ExcludeLocalParameters = true;
                        settings.PageSize = 500;
                        // States are chosen from the flags. Normal is loaded if any main object
                        // was not a prototype, and Prototype if any was.
                        settings.States.Clear();

                        if (actual)
                            settings.States.Add(ReferenceDataObject.States.Normal);

                        if (service)
                            settings.States.Add(ReferenceDataObject.States.Prototype);

                        // Ids already copied into this reference, found through FindOldObject on
                        // each copy's guid, are removed from the set. Objects reached again by a
                        // later wave, including cycles, are therefore not copied twice.
                        if (result.CopiedObjectsByReference.TryGetValue(group.Key.Id, out ReferenceDataObjectCollection copiedObjects))
                        {
                            foreach (ReferenceDataObject copiedObject in copiedObjects)
                            {
                                int oldObjectId = importContext.FindOldObject(copiedObject.Key.Guid);

                                if (oldObjectId != 0)
                                    pair.Value.Remove(oldObjectId);
                            }
                        }

                        if (pair.Value.Count == 0)
                            continue;

                        // The search is limited to the remaining ids, so only they are loaded.
                        settings.SearchTerms = new TermGroup();
                        settings.SearchTerms.AddTerm(group.Key.Id, SystemFields.ObjectId, OperationType.IsOneOf, pair.Value);

                        while (true)
                        {
                            // Pages here work like the main loop: 500 per page, with Offset
                            // advanced by each page's count.
                            List<ReferenceDataObject> dataObjects = gateway.GetReferenceData(settings, -1);

                            if (dataObjects.Count == 0)
                                break;

                            signatureGateway.ReadObjectSignatures(group, dataObjects);

                            GetLinkedObjects(
                                referenceGateway,
                                newLinkedObjects,
                                dataObjects,
                                parameters,
                                (objectId, referenceId) => importContext.FindNewObject(objectId, referenceId, ImportedObjectType.Object) == objectId);

                            foreach (ReferenceDataObject dataObject in dataObjects)
                            {
                                if (!parameters.IsCreateDuplicate)
                                    dataObject.OnCreateCopy(parameters.Mode == CopyObjectsMode.Move, creationDateTime, referenceGateway.UserId);

                                // Linked objects that belong to the main reference get the new
                                // parent, when one is given, and the class change; objects of any
                                // other reference have ParentId reset to 0.
                                if (mainGroup.Key == group.Key)
                                {
                                    if (parameters.ParentId != null)
                                        dataObject.ParentId = parameters.ParentId.Value;

                                    ChangeClass(referenceGateway, parameters.ChangeClassMap, group, dataObject);
                                }
                                else
                                {
                                    dataObject.ParentId = 0;
                                }
                            }

                            bool supportsDesktop = gateway.SupportsDesktop;

                            if (parameters.CheckedIn && supportsDesktop)
                                gateway.SupportsDesktop = false;

                            try
                            {
                                importGateway.ImportObjects(dataObjects, gateway, importContext).Execute();
                            }
                            finally
                            {
                                gateway.SupportsDesktop = supportsDesktop;
                            }

                            // The page is recorded after import, so the final link update and the
                            // settings copy include it.
                            OutputCopiedObjects(result, importContext, group, dataObjects);

                            if (dataObjects.Count < settings.PageSize)
                                break;

                            settings.Offset += dataObjects.Count;
                        }
                    }

                    // The next wave replaces the current one; the loop ends when a wave adds no
                    // group.
                    linkedObjects = newLinkedObjects;
                }
            }

            if (!importContext.IsDuplicateMode)
            {
                // Links are rewritten once, after every wave, when the import context holds the
                // old-to-new mapping of all copied objects.
                importGateway.UpdateObjectsLinks(importContext).Execute();
            }

            // Settings are copied only for copies whose guid has an entry in NewToOldObjectMap,
            // pairing each reference id with the old and new object ids.
            if (result.NewToOldObjectMap.Count > 0)
            {
                SettingsGateway settingsGateway = new SettingsGateway(referenceGateway);

                var list = new List<SettingsGateway.CopySettingsInfo>(result.NewToOldObjectMap.Count);

                foreach (KeyValuePair<int, ReferenceDataObjectCollection> pair in result.CopiedObjectsByReference)
                {
                    foreach (ReferenceDataObject dataObject in pair.Value)
                    {
                        if (result.NewToOldObjectMap.TryGetValue(dataObject.Key.Guid, out int oldObjectId))
                        {
                            list.Add(new SettingsGateway.CopySettingsInfo
                            {
                                GroupId      = pair.Key,
                                OldObjcetId  = oldObjectId,
                                NewObjectId  = dataObject.Key.Id
                            });
                        }
                    }
                }

                settingsGateway.CopyObjectSettings(list, parameters.CopySettingsUserId);
            }

            return result;
        }

        /// <summary>
        /// Re-adds the links of a duplicated file. Each link group of the object that matches a
        /// to-many link of the master group and has LinkType OneToMany gets one add-link query per
        /// linked id. All queries go into one batch executed at the end; any null argument returns
        /// without writing.
        /// </summary>
        private  static void UpdateDuplicatedFileLinks(ReferenceDataObject dataObject, ReferenceGateway referenceGateway, ParameterGroupCollection groups, LinkQueriesBuilder linksBuilder)
        {
            if (dataObject?.Links == null || referenceGateway == null || groups == null || linksBuilder == null)
                return;

            int dataId = dataObject.Key.Id;
            Batch batch = new Batch(referenceGateway.Database);
            var mainGroup = groups.GetMasterGroup();
            List<ParameterGroup> toMany = groups.GetToManyLinks(mainGroup.Key.Id);
            foreach (GroupObjects<int> groupLinks in dataObject.Links)
            {
                ParameterGroup optGroup = toMany.Find(x => x.Key.Id == groupLinks.GroupId);
                if (optGroup?.LinkType == LinkType.OneToMany)
                {
                    // The link direction depends on whether the link group's master is some
                    // reference other than the gateway's own.
                    bool optGroupIsParent = optGroup.MasterGroupId != referenceGateway.Group.Key.Id;
                    foreach (int linkedObjectId in groupLinks.Objects)
                    {
                        linksBuilder.BuildAddLinkQueries(batch, false, optGroup, optGroupIsParent, dataId, linkedObjectId, 0, 0, false);
                    }
                }
            }
            batch.Execute("UpdateDuplicatedFileLinks");
        }

        /// <summary>
        /// Moves an object to another class when the map has an entry for its current class.
        /// Failing that, the entry under key 0 is used as a fallback for any class. For example,
        /// with a map of {0: 7}, every object without its own entry becomes class 7.
        /// </summary>
        private static void ChangeClass(ReferenceGateway referenceGateway, Dictionary<int, int> changeClassMap, ParameterGroup mainGroup, ReferenceDataObject obj)
        {
            if (changeClassMap != null && (changeClassMap.TryGetValue(obj.ClassId, out int newClassId) 
                || changeClassMap.TryGetValue(0, out newClassId)))
            {
                var classesGateway = new ClassesGateway(referenceGateway);

                // Parameter groups that belong to the old class but not the new one are stripped
                // from the object. If the old class has no groups, nothing is removed and only the
                // class id changes.
                ICollection<Guid> oldClassGroups = classesGateway.GetClassGroups(obj.ClassId);
                if (oldClassGroups.Count > 0)
                {
                    ICollection<Guid> newClassGroups = classesGateway.GetClassGroups(newClassId);
                    var groupsForRemove = oldClassGroups.Except(newClassGroups);

                    // The first element compared with the empty guid stands in for a check that
                    // the difference is not empty.
                    if (groupsForRemove.FirstOrDefault() != default(Guid))
                    {
                        var parameterGroupsGateway = new ParameterGroupsGateway(referenceGateway);
                        var groups = parameterGroupsGateway.GetParameterGroups(groupsForRemove, false, false, true, true);
                        List<int> parameters = groups.GetParameters();
                        // Walks backwards so that RemoveAt does not shift entries that are still
                        // to be checked.
                        for (int i = obj.Parameters.Count - 1; i >= 0; i--)
                        {
                            if (parameters.Contains(obj.Parameters[i].ParameterId))
                            {
                                obj.Parameters.RemoveAt(i);
                            }
                        }

                        // The stripped groups' one-to-many tables and links relative to the main
                        // group are removed as well, so the copy keeps no data from the dropped
                        // class groups.
                        List<ParameterGroup> oneToManyGroups = groups.GetOneToManyTables(mainGroup.Key.Id);
                        foreach (ParameterGroup oneToManyGroup in oneToManyGroups)
                        {
                            obj.RemoveLinkedObjects(oneToManyGroup.Key.Id);
                        }
                        List<ParameterGroup> linkedGroups = groups.GetLinks(mainGroup.Key.Id);
                        foreach (ParameterGroup linkedGroup in linkedGroups)
                        {
                            obj.RemoveLinks(linkedGroup.Key.Id);
                        }
                    }
                }

                obj.ClassId = newClassId;
            }
        }

        /// <summary>
        /// Collects the ids of objects linked from each loaded object into linkedObjects, keyed by
        /// the linked reference. It may also trim the object's own link lists. The opposite side of
        /// a link is the slave group when the object is in the link's master group, and the master
        /// group otherwise.
        /// </summary>
        private static void GetLinkedObjects(
            ReferenceGateway masterReferenceGateway,
            Dictionary<int, HashSet<int>> linkedObjects,
            List<ReferenceDataObject> objects,
            CopyObjectsParameters parameters,
            LinkedObjectsFilter filter)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(masterReferenceGateway);

            foreach (ReferenceDataObject dataObject in objects)
            {
                List<GroupObjects<int>> links = dataObject.GetLinks();

                if (links != null)
                {
                    foreach (GroupObjects<int> groupLinks in links)
                    {
                        ParameterGroup group = parameterGroupsGateway.GetParameterGroup(groupLinks.GroupId);
                        int oppositeGroupId = (dataObject.GroupId == group.MasterGroupId) ? group.SlaveGroupId : group.MasterGroupId;
                        // Links with no opposite group are cleared from the object, so they are
                        // neither copied nor collected.
                        if (oppositeGroupId == 0)
                        {
                            groupLinks.Objects.Clear();
                            continue;
                        }
                        // Копирование с переносом без копирования связанных объектов
                        if (parameters.Mode == CopyObjectsMode.Move && parameters.CopyLinkedObjects == false)
                        {
                            // For a move without copying linked objects, linked ids that the query
                            // finds in Prototype state and not deleted are removed from the
                            // object's links.
                            ParameterGroup firstOppositeParameterGroup = parameterGroupsGateway.GetParameterGroup(oppositeGroupId);
                            var firstRefDataAccess = new ReferenceGateway(masterReferenceGateway, firstOppositeParameterGroup);

                            SelectQueryBuilder firstOppositeQuery = SelectQueryBuilder.Create(firstOppositeParameterGroup, masterReferenceGateway.Database)
                                .Distinct()
                                .AddField(SystemFields.ObjectId)
                                .WithOneOfTerm(SystemFields.ObjectId, groupLinks.Objects);
                            firstOppositeQuery.EncryptionSupported = masterReferenceGateway.EncryptionSupported;

                            firstRefDataAccess.AddAdditionalTerms(
                                firstOppositeParameterGroup,
                                null,
                                firstOppositeQuery,
                                firstOppositeQuery.Where,
                                firstOppositeParameterGroup.SupportsDesktop,
                                deleted: DeletedLoadSettings.NotLoad,
                                states: new List<ReferenceDataObject.States> { ReferenceDataObject.States.Prototype });

                            var hashSetDataObjects = firstOppositeQuery.Get<HashSet<int>>();
                            groupLinks.Objects.RemoveAll(hashSetDataObjects.Contains);
                        }

                        // Linked ids are collected when linked objects are to be copied, or always
                        // when the link points back into the object's own reference.
                        if (parameters.CopyLinkedObjects || oppositeGroupId == dataObject.GroupId)
                        {
                            if (!linkedObjects.TryGetValue(oppositeGroupId, out HashSet<int> oppositeGroupLinkedObjectIds))
                                linkedObjects.Add(oppositeGroupId, oppositeGroupLinkedObjectIds = new HashSet<int>());

                            foreach (int linkedObjectId in groupLinks.Objects)
                            {
                                if (filter == null || filter(linkedObjectId, oppositeGroupId))
                                    oppositeGroupLinkedObjectIds.Add(linkedObjectId);
                            }
                        }
                    }
                }

                // Any-reference links name their own reference per entry and are collected under
                // that reference's id, under the same copy rule and filter.
                List<GroupObjects<AnyReferenceLink>> anyReferenceLinks = dataObject.GetAnyReferenceLinks();

                if (anyReferenceLinks != null)
                {
                    foreach (GroupObjects<AnyReferenceLink> groupLinks in anyReferenceLinks)
                    {
                        foreach (AnyReferenceLink anyReference in groupLinks.Objects)
                        {
                            if (parameters.CopyLinkedObjects || anyReference.GroupId == dataObject.GroupId)
                            {
                                if (filter == null || filter(anyReference.ObjectId, anyReference.GroupId))
                                {
                                    if (!linkedObjects.TryGetValue(anyReference.GroupId, out HashSet<int> relativeGroupLinkedObjects))
                                        linkedObjects.Add(anyReference.GroupId, relativeGroupLinkedObjects = new HashSet<int>());

                                    if (!relativeGroupLinkedObjects.Contains(anyReference.ObjectId))
                                        relativeGroupLinkedObjects.Add(anyReference.ObjectId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the objects to the result list of their reference and maps each guid to its old
        /// id from the import context. Dictionary.Add throws if a guid is output twice.
        /// </summary>
        private static void OutputCopiedObjects(CopyObjectsResult result, ImportContext importContext, ParameterGroup mainGroup, List<ReferenceDataObject> objects)
        {
            if (!result.CopiedObjectsByReference.TryGetValue(mainGroup.Key.Id, out ReferenceDataObjectCollection copiedObjects))
                result.CopiedObjectsByReference.Add(mainGroup.Key.Id, copiedObjects = new ReferenceDataObjectCollection());

            copiedObjects.AddRange(objects);

            foreach (ReferenceDataObject copiedObject in objects)
                result.NewToOldObjectMap.Add(copiedObject.Key.Guid, importContext.FindOldObject(copiedObject.Key.Guid));
        }

        /// <summary>
        /// Returns true when a linked object id of the given reference should be collected for
        /// copying.
        /// </summary>
        private delegate bool LinkedObjectsFilter(int objectId, int referenceId);
    }
}
