using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Actions;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.Converter
{
    /// <summary>
    /// Plans the structures of the user references chosen for import (the ones that are not
    /// system references, nor documents, messages, signatures, change notices or technological
    /// processes, which other steps take): for each destination group of the reference the
    /// structure action and the reference import action, as PrepareImportBaseStructures does for
    /// the system references. Groups marked to be skipped and nomenclature destinations are left
    /// out.
    /// </summary>
    internal class PrepareImportUserStructures
    {
        private SqlDatabaseGateway _databaseDocs11 = null;
        private DatabaseGateway _destinationDatabase = null;

        public PrepareImportUserStructures(SqlDatabaseGateway sourceDatabase, DatabaseGateway destinationDatabase, bool checkByHieracyTree, LegacySelectArchives legacySelectArchives)
        {
            _databaseDocs11 = sourceDatabase;
            _destinationDatabase = destinationDatabase;
        }

        public void Run(ImportContext context, ParameterGroupCollection importedgroups, SetupActionGroup actions, ImportedRefrenceList refrencelist, bool tablesNameLeave, bool fieldsNameLeave, bool convertToVarchar, bool convertToList, bool objectAccess)
        {
            LegacyGroups legacyGroups = new LegacyGroups(_destinationDatabase);
            legacyGroups.Load();
            foreach (ImportedRefrenceList.OLDRefrence reference in refrencelist.References.FindAll(or => or.import && !OldGroupsGuid.IsSystemReference(or.rowguid)
                && or.rowguid != OldGroupsGuid.MessageInfo && or.rowguid != OldGroupsGuid.Signatures && or.rowguid != OldGroupsGuid.ChangingNotice))
            {
                foreach (LegacyGroups.LegacyGroup legacyGroup in legacyGroups.FindNewListAdd(reference.rowguid))
                {
                    if (SourceImport.Skip(legacyGroup.Import) || legacyGroup.NewGuid == SystemParameterGroups.Nomenclature)
                        continue;
                    actions.Add(new ReferenceActionLegacy(_databaseDocs11, reference.partableid, reference.rowguid, reference.caption, context, importedgroups, tablesNameLeave, fieldsNameLeave, convertToVarchar, legacyGroup.NewGuid, convertToList, false));
                    actions.Add(new ImportRefrenceAction(_databaseDocs11, reference.partableid, reference.rowguid, reference.caption, context, importedgroups, tablesNameLeave, fieldsNameLeave, convertToVarchar, legacyGroup.NewGuid, new List<int>(), false));
                }
            }
        }
    }
}
