/*
 * Imports one legacy reference, a parameter group tree, into the destination database and records
 * how old GUIDs map to new ones. Run loads the legacy group and parameter mapping tables, then
 * finds or stores the mapping row for the source group. It then reads the destination group tree
 * under the mapped GUID. Four system groups (messages, file servers, users, units) are attached to
 * groups that already exist: they are registered in the import context, fixed parameter mappings
 * are stored, and Run returns. Any other group goes through ImportGroups and then
 * ImportParameters, with the parameter group cache cleared around that step.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Import action for a legacy reference, built on the base import action whose fields and
    /// helpers Run uses.
    /// </summary>
    class ReferenceActionLegacy : ImportRefrenceAction
    {
        /// <summary>
        /// Passes a new empty list in the base constructor's list slot; ConvertToList is kept in
        /// convertToList.
        /// </summary>
        public ReferenceActionLegacy(
            DatabaseGateway sourceDatabase,
            int sourceRefrence,
            Guid sourceGroupGuid,
            string caption,
            ImportContext context,
            ParameterGroupCollection importedGroups,
            bool tablesNameLeave,
            bool fieldsNameLeave,
            bool convertVarcharToNvarchar,
            Guid destinationGroupGuid,
            bool ConvertToList,
            bool setReferenceCaptionFromAction)
            : base(
            sourceDatabase,
            sourceRefrence,
            sourceGroupGuid,
            caption,
            context,
            importedGroups,
            tablesNameLeave,
            fieldsNameLeave,
            convertVarcharToNvarchar,
            destinationGroupGuid,
            new List<int>(),
            setReferenceCaptionFromAction
            )
        {
            this.convertToList = ConvertToList;
        }

        /// <summary>
        /// Fills the caption into the LegacyStructures resource template.
        /// </summary>
        public override string ToString()
        {
            return string.Format(Properties.Resources.LegacyStructures, _caption);
        }

        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            // Both mapping tables are loaded from the destination session before the lookups and
            // inserts below use them.
            _legacyGroups = new LegacyGroups(destinationDatabaseSession);
            _legacyGroups.Load();

            _legacyParameters = new LegacyParameters(destinationDatabaseSession);
            _legacyParameters.Load();

            // An empty destination GUID means the group is imported under the same GUID it has in
            // the source.
            if (_destinationGroupGuid == Guid.Empty)
            {
                this._destinationGroupGuid = this._sourceGroupGuid;
            }
            // The candidate mapping starts with PK 0. If FindNew gives back a row whose PK is
            // still 0, the row is inserted, so _legacySourceRefrenceId gets the key of a stored
            // row.
            LegacyGroups.LegacyGroup currentLegacyGroup = new LegacyGroups.LegacyGroup(_sourceGroupGuid, _destinationGroupGuid, _destinationGroupGuid, 0, SourceImport.auto);
            currentLegacyGroup = _legacyGroups.FindNew(currentLegacyGroup);
            if (currentLegacyGroup.PK == 0)
                currentLegacyGroup = _legacyGroups.Insert(currentLegacyGroup);

            _legacySourceRefrenceId = currentLegacyGroup.PK;

            // Clearing the cache before the gateways are built makes the tree below come from the
            // database rather than from earlier entries.
            ParameterGroupCache.Clear();

            this.groupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
            this.parametersGateway = new ParametersGateway(groupsGateway);

            // Key id 0 with the mapped new GUID; the whole subtree is loaded
            // (LoadChildParameterGroupsMode.All).
            GuidKey key = new GuidKey(0, currentLegacyGroup.NewGuid);
            _destinationRefrenceGroups = groupsGateway.GetParameterGroupTree(key, LoadChildParameterGroupsMode.All, true, true);

            #region STANDARD
            // Messages: the source group is registered as completely imported onto the existing
            // destination group's id, and its mapping is stored as intoExisting. Nothing else is
            // imported.
            if (currentLegacyGroup.NewGuid == SystemParameterGroups.Messages)
            {
                _context.RegisterCompleteImportedObject(new GuidKey(_legacySourceRefrenceId, currentLegacyGroup.OldGuid), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, ImportedObjectType.ParameterGroup);
                _legacyGroups.Insert(new GuidKey(_sourceRefrenceId, currentLegacyGroup.OldGuid), new GuidKey(_destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, currentLegacyGroup.NewGuid), new GuidKey(0, currentLegacyGroup.NewGuid), 0, SourceImport.intoExisting);
                return;
            }

            // File servers follow the same steps as messages, plus one fixed parameter mapping.
            if (currentLegacyGroup.NewGuid == SystemParameterGroups.FileServers)
            {
                _context.RegisterCompleteImportedObject(new GuidKey(_legacySourceRefrenceId, currentLegacyGroup.OldGuid), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, ImportedObjectType.ParameterGroup);
                _legacyGroups.Insert(new GuidKey(_sourceRefrenceId, currentLegacyGroup.OldGuid), new GuidKey(_destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, currentLegacyGroup.NewGuid), new GuidKey(0, currentLegacyGroup.NewGuid), 0, SourceImport.intoExisting);

                //Новый набор параметров получает название "Сервер"
                ///////Имя
                LegacyParameters.LegacyParameter currentLegacyParameter = _legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(currentLegacyGroup.OldGuid, new Guid("61E8CA12-19B1-4A8E-9C0E-154830767D45"), new Guid("B2E48C9E-0E76-42D1-BD60-1541BC9580FB"), currentLegacyGroup.NewGuid, currentLegacyGroup.PK, SourceImport.auto, 1, 0));
                // The stored parameter row's PK and source GUID form the key, bound to the id of
                // the destination parameter named "Name".
                _context.RegisterCompleteImportedObject(new GuidKey(currentLegacyParameter.PK, currentLegacyParameter.sourceParameterGUID), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Parameters.Find("Name").Key.Id, ImportedObjectType.Parameter);

                return;
            }

            if (currentLegacyGroup.NewGuid == SystemParameterGroups.Users)
            {
                // Users are mapped only while the context has no object for the new GUID
                // (FindNewObject returns 0). Otherwise Run returns without registering anything.
                if (_context.FindNewObject(currentLegacyGroup.NewGuid) == 0)
                {
                    _context.RegisterCompleteImportedObject(new GuidKey(_legacySourceRefrenceId, currentLegacyGroup.OldGuid), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, ImportedObjectType.ParameterGroup);
                    _legacyGroups.Insert(new GuidKey(_sourceRefrenceId, currentLegacyGroup.OldGuid), new GuidKey(_destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, currentLegacyGroup.NewGuid), new GuidKey(0, currentLegacyGroup.NewGuid), 0, SourceImport.intoExisting);

					//Новый набор параметров получает название "Пользователь"
					///////BEB2D7D1-07EF-40AA-B45B-23EF3D72E5AA //Полное имя
					LegacyParameters.LegacyParameter currentParameter = _legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(currentLegacyGroup.OldGuid, new Guid("B2C4C5C7-358B-4A3B-BEF5-82BCDF4CF1FA"), new Guid("BEB2D7D1-07EF-40AA-B45B-23EF3D72E5AA"), currentLegacyGroup.NewGuid, currentLegacyGroup.PK, SourceImport.auto, 1, 0));
					// Bound to the users group's parameter named "FullName".
					_context.RegisterCompleteImportedObject(new GuidKey(currentParameter.PK, currentParameter.sourceParameterGUID), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Parameters.Find("FullName").Key.Id, ImportedObjectType.Parameter);
                    ///////7AC986DD-CBB4-4C0B-819E-7BDAA756C6A8 //Имя
                    currentParameter = _legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(currentLegacyGroup.OldGuid, new Guid("7AC986DD-CBB4-4C0B-819E-7BDAA756C6A8"), new Guid("7AC986DD-CBB4-4C0B-819E-7BDAA756C6A8"), currentLegacyGroup.NewGuid, currentLegacyGroup.PK, SourceImport.auto, 1, 0));
                    // This parameter is looked up by its own GUID inside the destination group
                    // with the fixed GUID given here, not the current users group.
                    _context.RegisterCompleteImportedObject(new GuidKey(currentParameter.PK, currentParameter.sourceParameterGUID), _destinationRefrenceGroups.Find(new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C")).Parameters.Find(currentParameter.sourceParameterGUID).Key.Id, ImportedObjectType.Parameter);
                }
                return;
            }

            // Units: the group mapping is stored as for messages, and two parameters are bound by
            // name, to "Shorts_Name" and to "name".
            if (currentLegacyGroup.NewGuid == SystemParameterGroups.Units)
            {
                _context.RegisterCompleteImportedObject(new GuidKey(_legacySourceRefrenceId, currentLegacyGroup.OldGuid), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, ImportedObjectType.ParameterGroup);
                _legacyGroups.Insert(new GuidKey(_sourceRefrenceId, currentLegacyGroup.OldGuid), new GuidKey(_destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Key.Id, currentLegacyGroup.NewGuid), new GuidKey(0, currentLegacyGroup.NewGuid), 0, SourceImport.intoExisting);

                //Новый набор параметров получает название "Единица измерения"
                ///////Сокращенное наименование
                LegacyParameters.LegacyParameter currentLegacyParameter = _legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(currentLegacyGroup.OldGuid, new Guid("57877A1F-7763-4583-952C-BBFD92ED2055"), new Guid("57877A1F-7763-4583-952C-BBFD92ED2055"), currentLegacyGroup.NewGuid, currentLegacyGroup.PK, SourceImport.auto, 1, 0));
                _context.RegisterCompleteImportedObject(new GuidKey(currentLegacyParameter.PK, currentLegacyParameter.sourceParameterGUID), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Parameters.Find("Shorts_Name").Key.Id, ImportedObjectType.Parameter);
                
                ///////BA399FC6-FFB4-4D77-8614-DA89C670AFD8 //Наименование единицы измерения
                currentLegacyParameter = _legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(currentLegacyGroup.OldGuid, new Guid("BA399FC6-FFB4-4D77-8614-DA89C670AFD8"), new Guid("BA399FC6-FFB4-4D77-8614-DA89C670AFD8"), currentLegacyGroup.NewGuid, currentLegacyGroup.PK, SourceImport.auto, 1, 0));
                _context.RegisterCompleteImportedObject(new GuidKey(currentLegacyParameter.PK, currentLegacyParameter.sourceParameterGUID), _destinationRefrenceGroups.Find(currentLegacyGroup.NewGuid).Parameters.Find("name").Key.Id, ImportedObjectType.Parameter);
                return;
            }
            #endregion

            // Receives the groups created by ImportGroups; parameters are imported only if at
            // least one group was added.
            ParameterGroupCollection importedGroups = new ParameterGroupCollection();

            if (currentLegacyGroup.NewGuid == SystemParameterGroups.TechnologicalProcesses)
            {
                using (DatabaseSession SourceDatabaseSession = new DatabaseSession(_sourceDatabase))
                {

                    // Technological processes first run three named SQL Server queries on the
                    // source database, in this order, each fetched from the repository with syntax
                    // validation.
                    String query = Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.TP.RegisterClassReference", Server.Common.Validators.SqlValidatorMode.Syntax);
                    _sourceDatabase.ExecuteNonQuery(query);

                    query = Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.TP.RegisterTPReference", Server.Common.Validators.SqlValidatorMode.Syntax);
                    _sourceDatabase.ExecuteNonQuery(query);

                    query = Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.TP.CreateAllStructs", Server.Common.Validators.SqlValidatorMode.Syntax);
                    _sourceDatabase.ExecuteNonQuery(query);
                }
            }

            // The cache is cleared on both sides of ImportGroups, so neither the group import nor
            // the parameter import reads entries cached by the step before it.
            ParameterGroupCache.Clear();

            ImportGroups(importedGroups, currentLegacyGroup, destinationDatabaseSession, false);

            ParameterGroupCache.Clear();

            //import params 
            if (importedGroups.Count > 0)
                ImportParameters(importedGroups, false);
        }
    }
}
