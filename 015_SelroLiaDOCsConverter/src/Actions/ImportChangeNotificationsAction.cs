/*
 * Imports change notification references as ordinary reference objects, changing only how
 * additional parameters are set for the legacy registry groups NFCRegTable_New and
 * NFCRegLinkTable. For those groups, the object and reference columns of the legacy row are
 * resolved either to an any-reference link on the data object or to the destination GUID of a
 * nomenclature-compared object. That GUID is then registered in the context's LegacyLinks. Run
 * loads the legacy object comparisons before the base import starts, since these lookups read
 * them; every other group is handled by the base class.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.Legacy;

namespace SelroLia.DOCs.Converter.Actions
{
    internal class ImportChangeNotificationsAction : ImportRefrenceObjectsAction
    {


        /// <summary>
        /// Legacy-to-destination object comparisons, loaded in Run.
        /// </summary>
        LegacyObjects _legacyObjects;
        
        /// <summary>
        /// Marks the one-time lazy fill of nomenclatureSourceGroups.
        /// </summary>
        Boolean nomenclatureSourceGroupsLoaded = false;
        /// <summary>
        /// Legacy groups that correspond to nomenclature, keyed by their legacy OldId.
        /// </summary>
        Dictionary<Int32, LegacyGroups.LegacyGroup> nomenclatureSourceGroups = new Dictionary<Int32, LegacyGroups.LegacyGroup>();
        public ImportChangeNotificationsAction
            (
                DatabaseGateway sourceDatabase,
                Int32 sourceRefrence,
                Guid sourceGroupGuid,
                String caption,
                ImportContext context,
                Boolean objectAccess,
                Guid destinationGroupGuid,
                Int32 multiDestination
            )
            :
            base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
        {

        }


        /// <summary>
        /// Resolves a legacy reference and object pair to the destination GUID of the object
        /// compared with it in Nomenclature, or Guid.Empty when no comparison is found.
        /// </summary>
        private Guid GetNomenclatureLinkedObjectGuid(Int32 referenceId, Int32 objectId)
        {
            if(!nomenclatureSourceGroupsLoaded)
            {
                // When OldIds repeat, the first group listed is kept.
                foreach(LegacyGroups.LegacyGroup group in _legacyGroups.FindNomenclatureCorrespondents(Guid.Empty))
                {
                    if(!nomenclatureSourceGroups.ContainsKey(group.OldId))
                        nomenclatureSourceGroups.Add(group.OldId, group);
                }
                nomenclatureSourceGroupsLoaded = true;
            }
            LegacyObjects.LegacyObject obj = null;            
            // Reference id 0 is looked up in the Documents group; any other id must be a
            // nomenclature-corresponding legacy group, otherwise the result stays empty.
            if(referenceId == 0)
            {
                obj = _legacyObjects.FindComparedObject(objectId, SystemParameterGroups.Documents, SystemParameterGroups.Nomenclature);
            }
            else
            {
                LegacyGroups.LegacyGroup sourceGroup;
                if(nomenclatureSourceGroups.TryGetValue(referenceId, out sourceGroup))
                {
                    if(sourceGroup != null)
                        obj = _legacyObjects.FindComparedObject(objectId, sourceGroup.OldGuid, SystemParameterGroups.Nomenclature);
                }
            }
            if(obj != null)
                return obj.destinaitionObjectGUID;
            return Guid.Empty;
        }


        /// <summary>
        /// Maps a legacy reference and object pair to destination group and object ids for an
        /// any-reference link; both outputs are negative when the object is found and both zero
        /// otherwise.
        /// </summary>
        void GetAnyReferenceObjectId(Int32 referenceId, Int32 objectId, out Int32 newReferenceID, out Int32 newObjectId)
        {
            newReferenceID = 0;
            newObjectId = 0;
            // With reference id 0 the object is searched in Documents, then
            // TechnologicalProcesses, then OfficeDocuments, and nothing is searched when Documents
            // itself has no new id. For example, if Documents maps to 12 but holds no object 5,
            // and TechnologicalProcesses maps to 20 with object 5 imported as 300, the outputs
            // become -20 and -300.
            if(referenceId == 0)
            {
                Int32 docsGroup_id = _context.FindNewObject(SystemParameterGroups.Documents);
                if(docsGroup_id != 0)
                {
                    newObjectId = _context.FindNewObject(objectId, docsGroup_id, ImportedObjectType.Object);
                    if(newObjectId == 0)
                    {
                        docsGroup_id = _context.FindNewObject(SystemParameterGroups.TechnologicalProcesses);
                        if(docsGroup_id != 0)
                            newObjectId = _context.FindNewObject(objectId, docsGroup_id, ImportedObjectType.Object);
                        if(newObjectId == 0)
                        {
                            docsGroup_id = _context.FindNewObject(SystemParameterGroups.OfficeDocuments);
                            if(docsGroup_id != 0)
                                newObjectId = _context.FindNewObject(objectId, docsGroup_id, ImportedObjectType.Object);
                        }
                    }
                    if(newObjectId != 0)
                        newReferenceID = docsGroup_id;
                }
            }
            else
            {
                // Otherwise the legacy group is looked up by id, its imported group id is taken
                // from its PK, and the object is searched under that id in negative form.
                LegacyGroups.LegacyGroup lg = _legacyGroups.Find(referenceId);
                if(lg != null)
                {
                    newReferenceID = _context.FindNewObject(lg.PK, ImportedObjectType.ParameterGroup);
                    newObjectId = _context.FindNewObject(objectId, -Math.Abs(newReferenceID), ImportedObjectType.Object);
                }
            }
            if(newObjectId != 0)//объект найден 
            {
                newReferenceID = -Math.Abs(newReferenceID);
                newObjectId = -Math.Abs(newObjectId);
            }
            else
                newReferenceID = newObjectId = 0;
        }

        /// <summary>
        /// Добавочный параметры объекта
        /// </summary>
        /// <param name="Refsreader">запись в обрабатываемом legacy объекте</param>
        /// <param name="SourceGroup">обрабатываемая legacy группа</param>
        /// <param name="ParPlaces">обрабатываемая группа назначения</param>
        /// <param name="referenceGateway">шлюз по работе с группами</param>
        /// <param name="groups">группа назначения назначения</param>
        /// <param name="dataObjects">переносимые объекты</param>
        /// <param name="NewGroupId">ид созданной группы, в которую переносим запись</param>
        /// <param name="defaultGroupclassID">ид переходного класса созданной группы</param>
        /// <param name="OldGroupID">ид бывшей группы , из которой перносим запись</param>
        /// <param name="PG">ид созданной группы , в которую переносим запись</param>
        /// <returns>Результат установки параметров объекта</returns>
        protected override Int32 SetObjectAdditionalParameters
            (
                DbDataReader Refsreader, LegacyGroups.LegacyGroup SourceGroup,
                GroupDocs11 ParPlaces, ReferenceGateway referenceGateway,
                ParameterGroupCollection groups, List<ReferenceDataObject> dataObjects,
                ReferenceDataObject dataObject, ReferenceClassesInfo classes,
                Int32 NewGroupId, Int32 defaultGroupclassID,
                Int32 OldGroupID, ParameterGroup PG,
                Boolean raiseMessage
            )
        {
            // Only the two registry groups get special handling; -1 is returned when the row
            // yields no link, and 0 when a link was set or a GUID was resolved.
            if (SourceGroup.OldGuid == OldGroupsGuid.NFCRegTable_New || SourceGroup.OldGuid == OldGroupsGuid.NFCRegLinkTable)
            {
                Int32 retResult = -1;
                // Column names carry the new group id; with NewGroupId 42 they read
                // g_42_pPARTABLEID and g_42_pOBJECTID.
                String referenceIdLinkFS = String.Format("g_{0}_pPARTABLEID", NewGroupId);
                String localIdLinkFS = String.Format("g_{0}_pOBJECTID", NewGroupId);

                // GetOrdinal yields -1 for an absent column, so a missing or NULL column, like a
                // zero object id, leaves the result at -1.
                Int32 ordinalDW = GetOrdinal(Refsreader, localIdLinkFS);
                if (ordinalDW != -1 && !Refsreader.IsDBNull(ordinalDW))
                {
                    Int32 localId = Refsreader.GetInt32(ordinalDW);
                    if(localId != 0)
                    {
                        ordinalDW = GetOrdinal(Refsreader, referenceIdLinkFS);
                        if (ordinalDW != -1 && !Refsreader.IsDBNull(ordinalDW))
                        {
                            Int32 referenceId = Refsreader.GetInt32(ordinalDW);
                            // For any-reference links the ids are written straight onto the data
                            // object, and 0 is returned even when GetAnyReferenceObjectId found
                            // nothing and wrote zeros.
                            if(PG.LinkType == LinkType.AnyReference)
                            {
                                Int32 referenceID = 0;
                                Int32 objectID = 0;
                                GetAnyReferenceObjectId(referenceId, localId, out referenceID,  out objectID);
                                dataObject.LinkedObjectClassId = referenceID;
                                dataObject.LinkedObjectId = objectID;
                                return 0;
                            }
                            // Otherwise the target must be a nomenclature-compared object; without
                            // one the method falls through to -1.
                            Guid resultGuid = GetNomenclatureLinkedObjectGuid(referenceId, localId);
                            if(resultGuid != Guid.Empty)
                            {
                                // For this destination group the link is registered under the
                                // group's own id in negative form.
                                if(PG.Key.Guid == new Guid("b8b7f987-1fc7-4671-90a9-ab31f988f212"))
                                {
                                    _context.LegacyLinks.RegisterLink(dataObject.Key.Guid, -Math.Abs(PG.Key.Id), resultGuid);
                                }
                                else if(PG.Key.Guid == new Guid("6ff6c470-9073-4a4d-ab17-f19c2755aef0"))
                                {
                                    // For this group the object is switched to the class with the
                                    // given GUID when the loaded classes contain it, and the link
                                    // is registered under the child group found by GUID instead of
                                    // PG.
                                    ClassObject changedObjectClass = classes.Classes.Find(acl => acl.Key.Guid == new Guid("0b5d5131-53f5-4a11-9e5d-af1dab6c12ed"));
                                    if(changedObjectClass != null)
                                        dataObject.ClassId = -Math.Abs(changedObjectClass.Key.Id);

                                    ParameterGroup acObjectGroup = groups.Find(new Guid("024b0eee-a812-4abf-a278-3804bb40bd99"));
                                    if(acObjectGroup != null)
                                    {
                                        _context.LegacyLinks.RegisterLink(dataObject.Key.Guid, -Math.Abs(acObjectGroup.Key.Id), resultGuid);
                                    }
                                }
                                // Any group with a resolved GUID returns 0, even when neither GUID
                                // branch matched and no link was registered.
                                return 0;
                            }                            
                        }
                    }
                }
                



                return retResult;

            }
            else
                return base.SetObjectAdditionalParameters(Refsreader, SourceGroup, ParPlaces, referenceGateway, groups,
                dataObjects, dataObject, classes, NewGroupId, defaultGroupclassID, OldGroupID, PG, raiseMessage);
        }
        
        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            // Must be loaded before base.Run, because the nomenclature lookups made during the
            // import read _legacyObjects.
            _legacyObjects = new LegacyObjects(destinationDatabaseSession, Guid.Empty, Guid.Empty);
            _legacyObjects.Load();
            base.Run(destinationDatabaseSession);
        }
    }
}
