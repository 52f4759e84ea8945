/*
 * During import, adds to nomenclature objects a link to an object of a linked reference and a copy
 * of that object's file links, on top of what the base link action fills. FillObjectLinks reads
 * per-class settings from a parameter group table and maps the linked object and its class from
 * old to new keys through the import context. It then checks the class against the configured one
 * and writes the link with a batch. FillObject runs the base fill and then
 * AddLinkedFilesToNomenclature, which copies file links from a linked document or material into
 * the object's own link list. Each step gives up quietly, keeping the earlier result, when a
 * group, mapping or class is not found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// Both overrides call the base first, so the work here only adds to what the base action has
    /// already filled.
    /// </summary>
    internal class UpdateNomenclatureLinksAction : UpdateObjectLinksAction
    {
        public UpdateNomenclatureLinksAction(ReferenceGateway referenceGateway, ImportGateway importGateway, ImportContext context)
            : base(referenceGateway, importGateway, context)
        {
            InitClasses();
        }

        /// <summary>
        /// Returns true once the link batch below has run. Every early exit returns the base result
        /// unchanged, so a missing setting never undoes what the base filled.
        /// </summary>
        protected override bool FillObjectLinks(ReferenceDataObject obj, ObjectLinks objectLinks)
        {
            var updateObj = base.FillObjectLinks(obj, objectLinks);

            // The null-conditional makes a null objectLinks compare as false, so only links to a
            // linked object with a positive id take this path.
            if(objectLinks?.LinkedObjectId>0)
            {
                var classes = ClassInfo.Classes;

                // The settings table is looked up by a fixed key. Without it there is nothing to
                // configure, so the base result is returned.
                var nomenaclatureDocumentsLight = Gateway.ParameterGroupsGateway.GetParameterGroup(new Guid("0cc624ae-b443-43f7-a8c2-89570af75530"), true);
                if(nomenaclatureDocumentsLight == null)
                {
                    return updateObj;
                }

                // The object's class is found in the loaded class list by id, and its key Guid
                // filters the settings row below.
                var nomenclatureClass = (NomenclatureClassObject)classes.Find(cl => cl.Key.Id == obj.ClassId);

                var database = Gateway.Database;
                var naming = database.Naming;
                SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(nomenaclatureDocumentsLight, database);
                // The four fields are read back by position, so reader indexes 0 to 3 follow the
                // order of these AddField calls.
                queryBuilder = queryBuilder
                    .AddField(naming.GetFieldName("LinkedReference"))
                    .AddField(naming.GetFieldName("LinkGuidToLinkedReference"))
                    .AddField(naming.GetFieldName("LinkedReferenceClass"))
                    .AddField(naming.GetFieldName("UseLinkedInheritClasses"))
                    .WithTerm(naming.GetFieldName("NomenclatureClass"), OperationType.Equal.GetOperation(), database.Escape(nomenclatureClass.Key.Guid), LogicalOperatorType.And);
                // Only the first matching settings row is needed, so the read loop below handles
                // at most one row.
                queryBuilder.Top = 1;

                // If no row matches, these keep their initial values, and the group lookups that
                // follow decide whether to go on.
                var linkedReferenceGuid = Guid.Empty;
                var linkedReferenceFilesLinkGuid = Guid.Empty;
                var linkGuidToLinkedReferenceClass = Guid.Empty;
                var useMainClassGroups = false;
                // The reader is opened and disposed inside the session's using block, so all
                // reading has to finish within it.
                using(new DatabaseSession(database))
                {
                    using(var reader = queryBuilder.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            linkedReferenceGuid = reader.GetGuid(0);
                            linkedReferenceFilesLinkGuid = reader.GetGuid(1);
                            linkGuidToLinkedReferenceClass = reader.GetGuid(2);
                            useMainClassGroups = reader.GetBoolean(3);
                        }
                    }
                }
                
                // найти файловый справочник
                var linkedReferenceGroup = Gateway.ParameterGroupsGateway.GetParameterGroup(linkedReferenceGuid, true);
                if (linkedReferenceGroup == null)
                {
                    return updateObj;
                }
                // This is the parameter group of the link that is written at the end.
                var linkedReferenceFilesLink = Gateway.ParameterGroupsGateway.GetParameterGroup(linkedReferenceFilesLinkGuid, true);
                if (linkedReferenceFilesLink == null)
                {
                    return updateObj;
                }
                // Mapping the linked object from old to new below needs its old group id. A result
                // of 0 means the import has no record of that group.
                var oldLinkedReferenceGroupId = Context.FindOldObject(linkedReferenceGroup.Key.Guid);
                if(oldLinkedReferenceGroupId == 0)
                {
                    return updateObj;
                }
                // Maps the old linked object id, within that old group, to its key in the target.
                // A null key or an id of 0 means the object was not imported.
                var newLinkedReferenceId = Context.FindNewObjectKey(objectLinks.LinkedObjectId, oldLinkedReferenceGroupId, ImportedObjectType.Object);
                if(newLinkedReferenceId == null || newLinkedReferenceId.Id == 0)
                {
                    return updateObj;
                }
                // A class id of 0 skips the class check, so the object is linked whatever its
                // class.
                if(objectLinks.LinkedObjectClassId != 0)
                {
                    // In convert mode the class lookup is scoped to the old linked group;
                    // otherwise 0 is passed as the group.
                    var oldClassesGroupId = Context.IsConvertMode ?
                        oldLinkedReferenceGroupId : 0;
                    var newLinkedObjectClassKey = Context.FindNewObjectKey(
                        objectLinks.LinkedObjectClassId, oldClassesGroupId, ImportedObjectType.Class);

                    if(newLinkedObjectClassKey == null)
                    {
                        return updateObj;
                    }

                    // When the imported class is not the configured one, the link is allowed only
                    // if the settings row enables inherited classes and the configured class is an
                    // ancestor of the imported one.
                    if(newLinkedObjectClassKey.Guid != linkGuidToLinkedReferenceClass)
                    {
                        if(!useMainClassGroups)
                        {
                            return updateObj;
                        }

                        var newClasses = Gateway.ClassesGateway.GetReferenceClasses(linkedReferenceGroup.Key.Id, true, false);
                        var currentClassObject = newClasses.Classes.Find(cl => cl.Key.Guid == newLinkedObjectClassKey.Guid);
                        if(currentClassObject == null)
                        {
                            return updateObj;
                        }
                        // Walks up BaseClassId until the configured class is found. Example: class
                        // C has base B, B has base A, and A is configured; the loop visits B, then
                        // A, and breaks with classObject set to A.
                        var parentLinkedClassId = currentClassObject.BaseClassId;
                        ClassObject classObject = null;
                        while (parentLinkedClassId > 0)
                        {
                            classObject = newClasses.Classes.Find(cl => cl.Key.Id == parentLinkedClassId);
                            if(classObject == null)
                            {
                                return updateObj;
                            }
                            if(classObject.Key.Guid == linkGuidToLinkedReferenceClass)
                            {
                                break;
                            }
                            parentLinkedClassId = classObject.BaseClassId;
                        }
                        // A class with no base, or a chain that ended without reaching the
                        // configured class, stops the step.
                        if(classObject == null || classObject.Key.Guid != linkGuidToLinkedReferenceClass)
                        {
                            return updateObj;
                        }
                    }
                }

                // проставляем линк
                Batch batch = new Batch(Gateway.Database);
                var builder = new LinkQueriesBuilder(Gateway.Database, Gateway.Session, ReferenceGateway.Group, Gateway.ClientViewId, Gateway.EncryptionSupported);
                // Adds a link from obj to the mapped linked object in the configured link group.
                // The queries collect in the batch and run on Execute.
                builder.BuildAddLinkQueries(batch, false, linkedReferenceFilesLink, false, obj.Key.Id, newLinkedReferenceId.Id, 0, 0, false);
                batch.Execute();

                return true;
            }

            return updateObj;
        }

        public override bool FillObject(ReferenceDataObject obj)
        {            
            // The base result is kept, and AddLinkedFilesToNomenclature can only turn it to true,
            // never back to false.
            var update = base.FillObject(obj);

            if(AddLinkedFilesToNomenclature(obj))
            {
                update = true;
            }

            return update;
        }

        /// <summary>
        /// Fixed link-group keys. The first is the group checked and filled on the nomenclature
        /// object; the other two are used in the document and material branches.
        /// </summary>
        private static readonly Guid _nomenclatureFilesLink = new Guid("a1c68e96-a9e9-495d-9d90-9dc7be2bf639");
        private static readonly Guid _documentsFilesLink = new Guid("9eda1479-c00d-4d28-bd8e-0d592c873303");
        private static readonly Guid _materialsFilesLink = new Guid("f0093686-64e8-4308-8e26-55dfec8770ea");

        /// <summary>
        /// Copies the file links of the document or material that the nomenclature object points at
        /// into the object's own links, mapping each file to its new id. Returns true only when at
        /// least one file link was added and SetLinks was called.
        /// </summary>
        private bool AddLinkedFilesToNomenclature(ReferenceDataObject obj)
        {
            // Если в базе есть линк на файлы в справочнике номенклатура
            ParameterGroup nomenclatureFilesGroup = Gateway.ParameterGroupsGateway.GetParameterGroup(_nomenclatureFilesLink);
            if (nomenclatureFilesGroup == null)
            {
                return false;
            }

            var nomenclatureFilesLinkId = nomenclatureFilesGroup.Key.Id;

            // When the import recorded no old object for this group, an object that already
            // carries links in it is left as it is.
            if (Context.FindOldObject(_nomenclatureFilesLink) <= 0)
            {
                var oldLinks = obj.Links?.FirstOrDefault(link => link.GroupId == nomenclatureFilesLinkId);
                if (oldLinks != null)
                {
                    return false;
                }
            }
            // Only objects whose class includes this link group can receive file links.
            if (!Gateway.ClassesGateway.GetClassGroups(obj.ClassId).Contains(_nomenclatureFilesLink))
            {
                return false;
            }

            ObjectLinks nomenclatureLinks = Context.GetObjectLinks(obj.Key.Id, obj.GroupId);
            // Both a linked object and its class are required, because the class decides which
            // reference the files are copied from.
            if (nomenclatureLinks == null || nomenclatureLinks.LinkedObjectId == 0 || nomenclatureLinks.LinkedObjectClassId == 0)
            {
                return false;
            }
            // Здесь есть линковка номенклатуры на документ:
            var documentGroupId = Gateway.ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Documents)?.Key.Id ?? 0;
            var classesOfDocumentGroup = documentGroupId > 0 ? Gateway.ClassesGateway.GetReferenceClasses(documentGroupId).Classes : null;

            // или в материал
            var materialGroupId = Gateway.ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Materials)?.Key.Id ?? 0;
            var classesOfMaterialGroup = materialGroupId > 0 ? Gateway.ClassesGateway.GetReferenceClasses(materialGroupId).Classes : null;

            // Ищем выбранный класс в справочнике 'Состав изделия'
            int newLinkedReferenceId, linkedReferenceFilesLinkId, linkedReferenceGroupId;
            int newLinkedClassId = Context.FindNewObject(nomenclatureLinks.LinkedObjectClassId, ImportedObjectType.Class);
            // Both lookups use the class id mapped to the target. Documents are checked before
            // materials, so a class found in both lists is treated as a document.
            if (classesOfDocumentGroup?.FirstOrDefault(classObject => classObject.Key.Id == newLinkedClassId) != null)
            {
                // Выбранный класс относится к 'Документам'
                var oldLinkedReferenceGroupId = Context.FindOldObject(SystemParameterGroups.Documents);
                newLinkedReferenceId = Context.FindNewObject(nomenclatureLinks.LinkedObjectId, oldLinkedReferenceGroupId, ImportedObjectType.Object);
                linkedReferenceFilesLinkId = Context.FindOldObject(_documentsFilesLink);
                linkedReferenceGroupId = documentGroupId;
            }
            else if (classesOfMaterialGroup?.FirstOrDefault(classObject => classObject.Key.Id == newLinkedClassId) != null)
            {
                // Выбранный класс относится к 'Материалам'
                var oldLinkedReferenceGroupId = Context.FindOldObject(SystemParameterGroups.Materials);
                newLinkedReferenceId = Context.FindNewObject(nomenclatureLinks.LinkedObjectId, oldLinkedReferenceGroupId, ImportedObjectType.Object);
                linkedReferenceFilesLinkId = Context.FindOldObject(_materialsFilesLink);
                linkedReferenceGroupId = materialGroupId;
            }
            else
            {
                return false;
            }

            // Any mapping that came back 0 stops the copy.
            if (newLinkedReferenceId == 0 || linkedReferenceFilesLinkId == 0 || linkedReferenceGroupId == 0)
            {
                return false;
            }

            var linkedReferenceObjLinks = Context.GetObjectLinks(newLinkedReferenceId, linkedReferenceGroupId);
            var linkedReferenceObjLinksList = linkedReferenceObjLinks?.Links;
            if (linkedReferenceObjLinksList?.Count > 0)
            {
                // The link group is matched against the id returned by Context.FindOldObject, not
                // against the target group id.
                var linkedReferenceFilesLinkToCopy = linkedReferenceObjLinksList.FirstOrDefault(link => link.GroupId == linkedReferenceFilesLinkId);

                if (linkedReferenceFilesLinkToCopy != null && linkedReferenceFilesLinkToCopy.Objects.Count > 0)
                {
                    // Copies the existing links so that SetLinks receives them together with the
                    // new group and they are kept.
                    var newLinks = obj.Links == null ? new List<GroupObjects<int>>() : new List<GroupObjects<int>>(obj.Links);
                    var newFileLinkToAdd = new GroupObjects<int>(nomenclatureFilesLinkId);

                    foreach (var fileLinkedObject in linkedReferenceFilesLinkToCopy.Objects)
                    {
                        // Files without a mapped id are skipped. Example: if three files are
                        // linked and two of them were imported, the new group holds two objects.
                        var newLink = Context.FindNewObject(fileLinkedObject, SystemParameterGroups.Files);
                        if (newLink > 0)
                        {
                            newFileLinkToAdd.Objects.Add(newLink);
                        }
                    }

                    // An empty group is never added, so the method returns false when no file
                    // could be mapped.
                    if (newFileLinkToAdd.Objects.Count > 0)
                    {
                        newLinks.Add(newFileLinkToAdd);
                        obj.SetLinks(newLinks);
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
