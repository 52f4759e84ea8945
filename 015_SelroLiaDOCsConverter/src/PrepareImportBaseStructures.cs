/*
 * Prepares the structures an import needs before objects are copied. It queues setup actions for
 * the system reference books chosen for import, registers legacy group mappings for change-notice
 * tables, and returns the nomenclature group mappings whose old group is being imported. The
 * constructor opens a session on the destination database, which Run uses to load and extend the
 * LegacyGroups table. On the source database, Run first creates a helper function and finally
 * executes the Converter.Indexes query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.Common;

using SelroLia.DOCs.Converter.Actions;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.SqlExpression;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Converter
{
    /// <summary>
    /// Подготовка базовых структур на основе данных файловой конфигурации первой версии системы
    /// </summary>
    internal class PrepareImportBaseStructures
    {
        private SqlDatabaseGateway _databaseDocs11 = null;
        private DatabaseGateway _destinationDatabase = null;
        
        public PrepareImportBaseStructures(SqlDatabaseGateway sourceDatabase, DatabaseGateway destinationDatabase)
        {
            _databaseDocs11 = sourceDatabase;
            _destinationDatabase = destinationDatabase;
            // The session is begun here, and nothing in this class ends it.
            _destinationDatabase.BeginSession();
        }

        /// <summary>
        /// Подготовка структур
        /// </summary>
        /// <param name="context">Контекст импорта</param>
        /// <param name="importedgroups">Куда импортируются</param>
        /// <param name="actions">Коллекция с действиями по подготовке атрибутов</param>
        public void Run(ImportContext context, ParameterGroupCollection importedgroups, SetupActionGroup actions, ImportedRefrenceList refrencelist, bool tablesNameLeave, bool fieldsNameLeave, bool convertToVarchar, bool convertToList, out List<Legacy.LegacyGroups.LegacyGroup> nomenclatureRefList)
        {
            // The out list is created up front, so callers get an empty list rather than null when
            // nothing matches.
            nomenclatureRefList = new List<Legacy.LegacyGroups.LegacyGroup>();
            SelroLia.DOCs.Converter.Legacy.LegacyGroups legacyGroups = new SelroLia.DOCs.Converter.Legacy.LegacyGroups(_destinationDatabase);
            legacyGroups.Load();
            // A leftover importedcontext.xml in the temp folder is removed at the start of each
            // preparation run.
            string tempFilePath = Path.Combine(Path.GetTempPath(), "importedcontext.xml");
            if (File.Exists(tempFilePath))
                File.Delete(tempFilePath);
            OldDatabase oldDatabase = new OldDatabase(_databaseDocs11);
            oldDatabase.CreateFindRevertLinkFunction();
            // Only references marked for import that are either system reference books or the
            // change-notice reference are handled in this loop.
            foreach (ImportedRefrenceList.OLDRefrence reference in refrencelist.References.FindAll
                (or => or.import && (OldGroupsGuid.IsSystemReference(or.rowguid) || or.rowguid == OldGroupsGuid.ChangingNotice)))
            {
                if (OldGroupsGuid.IsSystemReference(reference.rowguid))
                {
                    Guid systemGroupGuid = reference.rowguid;
                    // StructuralUnits is the one system reference redirected to a different new
                    // group, the Users group. Every other system reference keeps its own guid as
                    // the target.
                    if (reference.rowguid == OldGroupsGuid.StructuralUnits)
                        systemGroupGuid = SystemParameterGroups.Users;
                    // Two actions are queued per system reference, in this order, both targeting
                    // the same group guid. The second action gets an empty id list.
                    actions.Add(new ReferenceActionLegacy(_databaseDocs11, reference.partableid, reference.rowguid, reference.caption, context, importedgroups, tablesNameLeave, fieldsNameLeave, convertToVarchar, systemGroupGuid, convertToList, false));
                    actions.Add(new ImportRefrenceAction(_databaseDocs11, reference.partableid, reference.rowguid, reference.caption, context, importedgroups, tablesNameLeave, fieldsNameLeave, convertToVarchar, systemGroupGuid, new List<int>(), false));
                }
                else if (reference.rowguid == OldGroupsGuid.ChangingNotice)
                {
                    // Lists each distinct table id used by the change-notice register together
                    // with its object guid. The condition ParTableID > 0 drops entries without a
                    // positive table id.
                    string query = "select Distinct l.PartableID,pp.ObjID,pp.TableCaption from NFCRegTable_New l join ParPlaces pp on l.PartableID = pp.ParTableID where pp.ParTableID > 0";
                    using (new DatabaseSession(_databaseDocs11))
                    {
                        using (DbDataReader reader = _databaseDocs11.ExecuteReader(query))
                        {
                            while (reader.Read())
                            {
                                if (!reader.IsDBNull(0))
                                {
                                    // Each row with a non-null table id becomes a legacy group
                                    // that maps the old object guid onto the Nomenclature group
                                    // and imports into the existing group.
                                    Legacy.LegacyGroups.LegacyGroup tmp = new Legacy.LegacyGroups.LegacyGroup
                                        (reader.GetGuid(1), SystemParameterGroups.Nomenclature, SystemParameterGroups.Nomenclature, 0, SourceImport.intoExisting);
                                    legacyGroups.Insert(tmp);
                                }
                            }
                        }
                    }
                }
            }
            // This runs after the insertions above, so the change-notice groups just added are
            // included. Only groups whose old guid is itself marked for import are returned to the
            // caller.
            foreach (Legacy.LegacyGroups.LegacyGroup item in legacyGroups.FindNomenclatureCorrespondents(Guid.Empty))
            {
                if (refrencelist.IsImport(item.OldGuid))
                    nomenclatureRefList.Add(item);
            }

            using (DatabaseSession session = new DatabaseSession(_databaseDocs11))
            {
                // The index script is taken from the query repository for the source server type
                // and executed without SQL validation.
                var addIndexExpression = Repository.GetQuery(session.Database.DatabaseServer, "Converter.Indexes", SelroLia.DOCs.Server.Common.Validators.SqlValidatorMode.None);
                _databaseDocs11.ExecuteNonQuery(addIndexExpression);
            }
        }
    }
}
