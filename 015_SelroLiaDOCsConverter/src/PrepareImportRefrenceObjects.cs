/*
 * Queues the actions that copy objects of legacy reference books into the new database, choosing
 * the action type by the reference guid and by the new group each legacy group maps to. Run reads
 * the LegacyGroups mapping and the archive selection from the destination database. It then adds
 * actions in a fixed sequence: users and signatures, documents per archive, technological
 * processes, nomenclature from documents, ordinary reference objects, messages, nomenclature from
 * other references, and last, change notices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using SelroLia.DOCs.Converter.Actions;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Converter
{
    /// <summary>
    /// Подготовка объектов справочников на основе данных файловой конфигурации первой версии системы
    /// </summary>
    internal class PrepareImportRefrenceObjects
    {
        private SqlDatabaseGateway _databaseDocs11 = null;
        private Boolean _objectAccess = false;
        private DatabaseGateway _destinationdatabase = null;
        private Boolean CheckByHieracyTree;
        private LegacySelectArchives _legacySelectArchives = null;
        private List<Int32> _listIds = null; // некоторые архивы надо собирать только по Id из этого списка

        /// <summary>
        /// A preloaded LegacySelectArchives may be passed in, and null makes Run create one.
        /// listIds is passed on to the document and technological-process actions.
        /// </summary>
        public PrepareImportRefrenceObjects(SqlDatabaseGateway sourceDatabase, Boolean objectAccess, DatabaseGateway destinationDatabase, Boolean checkByHieracyTree, LegacySelectArchives legacySelectArchives, List<Int32> listIds)
        {
            _databaseDocs11 = sourceDatabase;
            _objectAccess = objectAccess;
            _destinationdatabase = destinationDatabase;
            _destinationdatabase.BeginSession();
            CheckByHieracyTree = checkByHieracyTree;
            _legacySelectArchives = legacySelectArchives;
            _listIds = listIds;
        }

        /// <summary>
        /// Подготовка структур 
        /// </summary>
        /// <param name="context">Контекст импорта</param>
        /// <param name="actions">Коллекция с действиями по подготовке атрибутов</param>
        public void Run(ImportContext context, SetupActionGroup actions, String temporarypath, ImportedRefrenceList refrencelist)
        {
            // Used only to look up the captions of new groups for action titles, opened with an
            // administrator session.
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(_destinationdatabase, ClientSessionData.CreateAdministratorSession(_destinationdatabase));
            LegacyGroups legacyGroups = new LegacyGroups(_destinationdatabase);
            legacyGroups.Load();
            // An archive selection passed to the constructor is reused and is loaded only if it
            // has not been loaded yet.
            if (_legacySelectArchives == null)
                _legacySelectArchives = new LegacySelectArchives(_destinationdatabase, _databaseDocs11);
            if (!_legacySelectArchives.Loaded)
                _legacySelectArchives.Load();

            // Users and Signatures are handled only in this first pass, and both later passes
            // exclude their guids.
            List<ImportedRefrenceList.OLDRefrence> refs = refrencelist.References.FindAll(or => or.import && ((or.rowguid == SystemParameterGroups.Users) || (or.rowguid == OldGroupsGuid.Signatures)));
            foreach (ImportedRefrenceList.OLDRefrence item in refs)
            {
                if (item.rowguid == SystemParameterGroups.Users)
                {
                    actions.Add(new ImportUsersAction(_databaseDocs11, item.partableid, item.rowguid, item.caption, context, _objectAccess, SystemParameterGroups.Users));
                }
                if (item.rowguid == OldGroupsGuid.Signatures)
                {
                    actions.Add(new ImportSignatureTypesAction(_databaseDocs11, item.caption, context));
                }
            }
            ImportedRefrenceList.OLDRefrence documentsRef = refrencelist.References.Find(or => or.import && (or.rowguid == SystemParameterGroups.Documents));
            if (documentsRef != null)
            {
                Legacy.LegacyGroups.LegacyGroup techProcGroup = null;
                // count is the number of legacy groups for the Documents reference. It is handed
                // to each document, nomenclature and technological-process action created below.
                List<Legacy.LegacyGroups.LegacyGroup> legacyDocGroups = legacyGroups.FindNewListAdd(documentsRef.rowguid);
                int count = legacyDocGroups.Count();
                ImportNomenclatureObjectsAction nomenclatureObjectsAction = null;
                foreach (Legacy.LegacyGroups.LegacyGroup item in legacyDocGroups)
                {
                    // Only groups whose new guid equals their parent guid get actions here.
                    if (item.NewGuid == item.ParentGuid)
                    {
                        string captionGroup = documentsRef.caption;
                        ParameterGroup pg = parameterGroupsGateway.GetParameterGroup(item.NewGuid, true);
                        if (pg != null)
                            captionGroup += " -> " + pg.Caption;
                        // The Nomenclature target is not queued at once. Its action and the
                        // technological-process group are held back so they can be added after all
                        // document actions.
                        if (item.NewGuid == SystemParameterGroups.Nomenclature)
                        {
                            techProcGroup = legacyGroups.FindNew(SystemParameterGroups.TechnologicalProcesses, SystemParameterGroups.TechnologicalProcesses,  SystemParameterGroups.TechnologicalProcesses);
                            nomenclatureObjectsAction = new ImportNomenclatureObjectsAction(_databaseDocs11, documentsRef.partableid, documentsRef.rowguid, captionGroup, context, _objectAccess, item.NewGuid, count);
                        }
                        else
                        {
                            // Non-nomenclature groups get one ImportDocumentsAction per selected
                            // archive, titled by the archive name plus the group caption when the
                            // group exists, e.g. "Archive -> Drawings".
                            foreach (LegacyArchive archive in _legacySelectArchives.Archives)
                            {
                                actions.Add(new ImportDocumentsAction(_databaseDocs11, documentsRef.partableid, documentsRef.rowguid, (pg == null) ? (archive.Name) : (archive.Name + " -> " + pg.Caption), context, _objectAccess, item.NewGuid, count, archive.DocId, _listIds));
                            }
                        }
                    }
                }
                // Resulting order: all document actions, then technological processes, then
                // nomenclature from documents.
                if (techProcGroup != null)
                {
                    // Uses the old id and guid of the group found for TechnologicalProcesses, with
                    // a fixed caption.
                    actions.Add(new ImportTPObjectsAction(_databaseDocs11, techProcGroup.OldId, techProcGroup.OldGuid, "Технологические процессы", context, _objectAccess, techProcGroup.NewGuid, count, 0, _listIds));
                }
                if (nomenclatureObjectsAction != null)
                {
                    actions.Add(nomenclatureObjectsAction);
                }
            }
            refs.Clear();
            // Every reference that has its own pass is excluded here, so each one is queued only
            // once. TechnologicalProcesses is left out too, since its action comes from the
            // Documents mapping above.
            refs = refrencelist.References.FindAll(or => or.import && (or.rowguid != SystemParameterGroups.Users) && (or.rowguid != OldGroupsGuid.MessageInfo)
                    && (or.rowguid != OldGroupsGuid.Signatures) && (or.rowguid != SystemParameterGroups.Documents) && (or.rowguid != OldGroupsGuid.ChangingNotice)
                    && (or.rowguid != SystemParameterGroups.TechnologicalProcesses));
            foreach (ImportedRefrenceList.OLDRefrence item in refs)
            {
                List<Legacy.LegacyGroups.LegacyGroup> legacyList = legacyGroups.FindNewListAdd(item.rowguid);
                // pos is computed once per reference, so all groups of one reference share it.
                Int32 pos = legacyGroups.MultiDestinationCount(item.rowguid, true);
                foreach (Legacy.LegacyGroups.LegacyGroup legacyGroup in legacyList)
                {
                    // Groups marked skip or skipAndHide get no action. Groups mapped to
                    // Nomenclature are left for the later nomenclature pass.
                    if ((legacyGroup.Import != SourceImport.skip) && (legacyGroup.Import != SourceImport.skipAndHide) && (legacyGroup.NewGuid != SystemParameterGroups.Nomenclature))
                    {
                        string captionGroup = item.caption;
                        ParameterGroup pg = parameterGroupsGateway.GetParameterGroup(legacyGroup.NewGuid, true);
                        if (pg != null)
                            captionGroup += " -> " + pg.Caption;
                        // TechnologicalInstructions gets its own action type, and every other
                        // reference uses the generic reference-object action.
                        if (item.rowguid == OldGroupsGuid.TechnologicalInstructions)
                            actions.Add(new ImportTechnologicalInstructions(_databaseDocs11, item.partableid, item.rowguid, captionGroup, context, _objectAccess, legacyGroup.NewGuid, pos));
                        else actions.Add(new ImportRefrenceObjectsAction(_databaseDocs11, item.partableid, item.rowguid, captionGroup, context, _objectAccess, legacyGroup.NewGuid, pos));
                    }
                }
            }
            // Messages are queued after all ordinary reference objects, into the Messages group.
            documentsRef = refrencelist.References.Find(or => or.import && (or.rowguid == OldGroupsGuid.MessageInfo));
            if (documentsRef != null)
            {
                actions.Add(new ImportMessagesAction(_databaseDocs11, documentsRef.partableid, documentsRef.rowguid, documentsRef.caption, context, _objectAccess, SystemParameterGroups.Messages));
            }
            refs.Clear();
            // Same filter as the earlier pass, now keeping only the groups mapped to Nomenclature.
            refs = refrencelist.References.FindAll(or => or.import && (or.rowguid != SystemParameterGroups.Users) && (or.rowguid != OldGroupsGuid.MessageInfo)
                    && (or.rowguid != OldGroupsGuid.Signatures) && (or.rowguid != SystemParameterGroups.Documents) && (or.rowguid != OldGroupsGuid.ChangingNotice)
                    && (or.rowguid != SystemParameterGroups.TechnologicalProcesses));
            foreach (ImportedRefrenceList.OLDRefrence item in refs)
            {
                foreach (Legacy.LegacyGroups.LegacyGroup legacyGroup in legacyGroups.FindNewListAdd(item.rowguid).FindAll(ir => ir.NewGuid == SystemParameterGroups.Nomenclature))
                {
                    string captionGroup = item.caption;
                    ParameterGroup pg = parameterGroupsGateway.GetParameterGroup(legacyGroup.NewGuid, true);
                    // In this pass the only condition is that the Nomenclature group is found in
                    // the destination database.
                    if (pg != null)
                    {
                        captionGroup += " -> " + pg.Caption;
                        // The last argument is a fixed 2 here, rather than the count used for the
                        // nomenclature action from Documents.
                        actions.Add(new ImportNomenclatureObjectsAction(_databaseDocs11, item.partableid, item.rowguid, captionGroup, context, _objectAccess, legacyGroup.NewGuid, 2));
                    }
                }
            }
            documentsRef = refrencelist.References.Find(or => or.import && (or.rowguid == OldGroupsGuid.ChangingNotice));
            if (documentsRef != null)
            {
                // Change notices are queued last, into the ModificationNotices group.
                actions.Add(new ImportChangeNotificationsAction(_databaseDocs11, documentsRef.partableid, documentsRef.rowguid, documentsRef.caption, context, _objectAccess, SystemParameterGroups.ModificationNotices, 1));
            }
        }
    }
}
