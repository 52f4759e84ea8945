/*
 * Copies the structure of one reference from a legacy source database into the destination schema,
 * as parameter groups and their parameters. Run loads the legacy group and parameter mapping
 * tables from the destination session, resolves the mapping row for the source group, and loads
 * the destination group tree that lookups search later. ImportGroups then reads group rows from
 * the source and fills a ParameterGroupCollection. Run creates those groups through ImportGateway,
 * and ImportParameters fills each group from the source parameter list before the parameters and
 * groups are updated. Ids of groups and parameters already in the destination are carried negated,
 * while new ones take their legacy mapping PK as id. groupsGateway, parametersGateway,
 * _legacyGroups and _destinationRefrenceGroups are set only in Run, so the import methods work
 * only after Run has set them.
 */
using System;
using Index = SelroLia.DOCs.Data.Index;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.Properties;

namespace SelroLia.DOCs.Converter.Actions
{
    internal class ImportRefrenceAction : SetupAction
    {
        /// <summary>
        /// Only stores its arguments. An empty destinationGroupGuid is replaced by sourceGroupGuid
        /// in Run, and an empty sourceMasterGroupList is given sourceRefrence as its only entry by
        /// ImportGroups.
        /// </summary>
        public ImportRefrenceAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid,
            string caption, ImportContext context, ParameterGroupCollection importedGroups,
            bool tablesNameLeave, bool fieldsNameLeave, bool convertVarcharToNvarchar, Guid destinationGroupGuid,
            List<int> sourceMasterGroupList, bool setReferenceCaptionFromAction)
        {
            this._sourceDatabase = sourceDatabase;
            this._context = context;
            this._sourceRefrenceId = sourceRefrence;
            this._caption = caption;
            this._sourceGroupGuid = sourceGroupGuid;
            this._allImportedGroups = importedGroups;
            this._convertVarcharToNvarchar = convertVarcharToNvarchar;

            this.TablesNameLeave = tablesNameLeave;
            this.FieldsNameLeave = fieldsNameLeave;
            this._destinationGroupGuid = destinationGroupGuid;
            this.SourceMasterGroupList = sourceMasterGroupList;
            this._setReferenceCaptionFromAction = setReferenceCaptionFromAction;
        }

        /// <summary>
        /// When true, Run overwrites the master group's caption with _caption, but only if the
        /// reference supports nomenclature and a master group was collected.
        /// </summary>
        private bool _setReferenceCaptionFromAction;
        /// <summary>
        /// Read only in the analysis pass (withCreation false): linked parameters that pass
        /// IsValidToListConversion are marked convertToList, and all others are marked auto.
        /// </summary>
        protected bool convertToList;
        protected DatabaseGateway _sourceDatabase;
        /// <summary>
        /// Source reference ids that ImportGroups queries one after another; each id is written
        /// into _sourceRefrenceId before its query runs.
        /// </summary>
        public List<int> SourceMasterGroupList = new List<int>();

        /// <summary>
        /// Selects which of the two type-mapping switches ImportParametersInGroup applies to a
        /// source parameter type.
        /// </summary>
        protected bool _convertVarcharToNvarchar = true;
        /// <summary>
        /// Formatted into ToString and, if _setReferenceCaptionFromAction is set, used as the
        /// master group caption.
        /// </summary>
        protected string _caption;
        protected ImportContext _context;

        /// <summary>
        /// Collection owned by the caller; Run appends every group it collected, including groups
        /// that already existed in the destination.
        /// </summary>
        private ParameterGroupCollection _allImportedGroups;

        /// <summary>
        /// Id that is formatted into the GetParPlaces query. After ImportGroups it holds the last
        /// entry of SourceMasterGroupList.
        /// </summary>
        protected int _sourceRefrenceId;
        /// <summary>
        /// PK of the legacy mapping row for the source group, found or inserted in Run.
        /// </summary>
        protected int _legacySourceRefrenceId;
        protected Guid _sourceGroupGuid;
        /// <summary>
        /// Scope guid passed to the legacy group lookups (FindNew, FindOld, Find), so mappings are
        /// resolved per destination reference.
        /// </summary>
        protected Guid _destinationGroupGuid;

        /// <summary>
        /// Destination groups under the mapped reference, loaded in Run. FindParmeterByGUID
        /// searches it to detect parameters that already exist.
        /// </summary>
        protected ParameterGroupCollection _destinationRefrenceGroups;

        /// <summary>
        /// The import methods read parameter mappings through _legacyGroups.legacyParameters, not
        /// through the separately loaded _legacyParameters.
        /// </summary>
        protected LegacyGroups _legacyGroups;
        protected LegacyParameters _legacyParameters;

        /// <summary>
        /// Filled only by SetSourceConnectionProp.
        /// </summary>
        private string _sourceServerName { get; set; }
        private string _sourceDatabaseName { get; set; }
        private string _sourceUserLogin { get; set; }
        private string _sourceUserPassword { get; set; }

        /// <summary>
        /// When false, new groups get an empty TableName and new parameters an empty FieldName
        /// instead of the source names.
        /// </summary>
        private bool TablesNameLeave { get; set; }
        private bool FieldsNameLeave { get; set; }

        /// <summary>
        /// Both gateways are created in Run over the destination database; every destination lookup
        /// and save in this class goes through them.
        /// </summary>
        protected ParameterGroupsGateway groupsGateway;
        protected ParametersGateway parametersGateway;

        /// <summary>
        /// Each OldDatabase helper here wraps _sourceDatabase in a new OldDatabase per call; no
        /// state is kept between calls.
        /// </summary>
        private GroupDocs11 GetOldGroup(GuidKey key)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.GetOldGroup(key);
        }

        /// <summary>
        /// Passes a length of 0 to the shared OldDatabase query.
        /// </summary>
        private bool ExistsZeroValues(Guid parameterGuid, ParameterTypeId parameterType)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.ExistsZeroValues(parameterGuid, parameterType, 0);
        }

        /// <summary>
        /// Uses the same OldDatabase.ExistsZeroValues query as ExistsZeroValues but passes the
        /// destination column length. FixParameterLength widens a parameter only when this returns
        /// true.
        /// </summary>
        private bool ExistsLongValues(Guid parameterGuid, ParameterTypeId parameterType, int length)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.ExistsZeroValues(parameterGuid, parameterType, length);
        }

        /// <summary>
        /// Widens an existing destination parameter when the source declares a larger length.
        /// Example: destination Length 50, source 255, and ExistsLongValues true: ids are negated,
        /// Length becomes 255, and if the owning group is found and is in groups, the ids are
        /// restored to positive and the parameter is saved. The result is true whenever
        /// ExistsLongValues was true, even without a save, and the caller then drops the row. A
        /// destination Length of 0 or below returns false without a query. parameterInfo is changed
        /// in place and keeps negated ids if no group matches.
        /// </summary>
        private bool FixParameterLength(ParameterInfo parameterInfo, ParameterGroupCollection groups,
            LegacyParameters.LegacyParameter destinationLegacyParameter, int parameterLength)
        {
            if (parameterInfo.Length > 0)
            {
                if ((parameterLength > parameterInfo.Length) || ((parameterLength == -1) && (parameterInfo.Length != -1)))
                {
                    if (ExistsLongValues(destinationLegacyParameter.sourceParameterGUID, parameterInfo.ParameterType, parameterInfo.Length))
                    {
                        parameterInfo.Key.Id = -Math.Abs(parameterInfo.Key.Id);
                        parameterInfo.GroupId = -Math.Abs(parameterInfo.GroupId);
                        parameterInfo.Length = (parameterLength);

                        var group = GetParameterGroup(_destinationRefrenceGroups, parameterInfo.Key.Id);
                        if (group != null && groups.Find(group.Key.Guid) != null)
                        {
                            parameterInfo.Key.Id = Math.Abs(parameterInfo.Key.Id);
                            parameterInfo.GroupId = Math.Abs(parameterInfo.GroupId);
                            parametersGateway.SaveParameterInfo(parameterInfo);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first match in the order of the destination tree, or null when no group
        /// holds the guid.
        /// </summary>
        private ParameterInfo FindParmeterByGUID(Guid parameterGuid)
        {
            ParameterInfo parameterInfo = null;

            foreach (ParameterGroup group in _destinationRefrenceGroups)
            {
                ParameterInfo currentParameterInfo = group.Parameters.Find(parameterGuid);
                if (currentParameterInfo != null)
                {
                    parameterInfo = currentParameterInfo;
                    break;
                }
            }

            return parameterInfo;
        }

        /// <summary>
        /// Reads the group from the destination by guid; the parameters flag is passed on as the
        /// second argument of GetParameterGroup.
        /// </summary>
        private ParameterGroup FindNewGroup(Guid groupGuid, bool parameters)
        {
            return groupsGateway.GetParameterGroup(groupGuid, parameters, true, true, true);
        }

        protected ParameterGroup GetParameterGroup(ParameterGroupCollection groups, int parameterId)
        {
            return ComareRefrence.GetParameterGroup(groups, parameterId);
        }

        /// <summary>
        /// Returns 0 when no destination group has this guid.
        /// </summary>
        private int FindNewGroupID(Guid groupGuid, bool parameters)
        {
            ParameterGroup group = FindNewGroup(groupGuid, parameters);
            if (group != null)
                return group.Key.Id;
            return 0;
        }

        /// <summary>
        /// Builds parameters for one collected group from every legacy group mapped to it. It is
        /// used with withCreation false for an analysis pass that only updates import modes, and
        /// with true to add parameters and save mappings. groups is passed on to
        /// FixParameterLength.
        /// </summary>
        private void ImportParametersInGroup(ParameterGroup group, bool withCreation, ParameterGroupCollection groups)
        {
            // Link groups get no parameters here, and their DefaultParameterId is not touched.
            if (group.IsLink)
                return;
            int id = group.Key.Id;
            Guid guid = group.Key.Guid;

            // Holds the mapping PK of the source parameter whose id equals the group's
            // DefaultParameterId; 0 if no such row is read.
            int defParam = 0;
            ParameterGroupCache.Clear();

            // Prefers the group as stored in the destination, which exists once Run has created
            // the groups; otherwise the in-memory group is used. Field-name matches and the
            // negated GroupId of new parameters come from this group.
            ParameterGroup destinationGroup = groupsGateway.GetParameterGroup(guid, true, true, true, true);
            if (destinationGroup == null)
                destinationGroup = group;

            string query = "";
            // Starts at 2 and is reassigned when a row's parameterType column is read; the
            // DefaultValue switch converts by the value it holds at that moment.
            int parameterType = 2;

            // Each legacy group whose new guid maps to this destination group, within the
            // _destinationGroupGuid scope, adds its parameters.
            foreach (LegacyGroups.LegacyGroup legacyGroup in _legacyGroups.FindOld(destinationGroup.Key.Guid, _destinationGroupGuid, LegacyGroups.GetDefaultImportList))
            {
                // Selects every parameter of one legacy group except fields starting with Lre_.
                // Ordinals 0 to 5 are read by position below (field name, guid, id, pkey flag,
                // table type, master field), so these columns must keep their order. IsNull gives
                // defaults such as length 255 and AllowNull 1.
                query =
@"Select IsNull(dbo.GetBracketOFF(Plist.[ParFieldName]),'') ParameterFieldName,
IsNull(Plist.[ObjID],NewID()) parameterGuid, Plist.[ParID] ParameterId, IsNull(Plist.[pkey],0) UsedInPrimaryKey,
PP.tabletype, pp.MasterField, IsNull(Plist.[ParType],2) parameterType,	Plist.[ParTableID] GroupID, Plist.[caption] caption,
IsNull(Plist.[AlwaysPresent],0) AlwaysPresent, IsNull(Plist.[AllowNull],1) AllowNull, IsNull(LTRIM(Plist.[DefaultValue]),'') DefaultValue,
IsNull(Plist.[VisiblePar],1) IsVisible, IsNull(Plist.[VersionNumber],0) s_Version, IsNull([SerchingPar],1) IsSearching,
IsNull(Plist.[AllowEdit],1) AllowEdit, IsNull(Plist.[Define_ParType],'varchar') DefineParameterType,
IsNull(Plist.[Define_ParLength],255) ParameterLength, IsNull(Plist.[ExtDescription],'') ExtensionDescription,
IsNull(Plist.[ParFormat],'') ParameterFormat, 0 ActivityStatus, 0 IsObjectParameter, 0 Indexed, 0 UnitID, [ControlTypeID],
isNull(LinkedParID,0) LinkedParID, isNull (ShownParID,0) ShownParID
From ParametersList Plist Join ParPlaces PP On Plist.ParTableID = PP.ParTableID and PP.ObjID ='{0}'
Where ParFieldName Not Like 'Lre_%'";
                // The old guid is written in the "D" format, 32 hex digits with hyphens, inside
                // the quoted literal.
                query = String.Format(query, legacyGroup.OldGuid.ToString("D"));

                using (new DatabaseSession(_sourceDatabase))
                using (DbDataReader reader = _sourceDatabase.ExecuteReader(query))
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0))
                            continue;

                        FieldMap.NewFieldInfo field = null;
                        // Drops the row when the table type is 32 and the field name equals the
                        // master field, compared case-sensitively. Example: table type 32, field
                        // "ParentID", MasterField "ParentID" gives a skip; "parentid" does not.
                        if (reader.GetInt32(4) != 32 || string.Compare(reader.GetString(0), reader.GetString(5), false) != 0)
                        {
                            int linkedBandID = reader.GetInt32(reader.GetOrdinal("LinkedParID"));
                            int shownFieldID = reader.GetInt32(reader.GetOrdinal("ShownParID"));
                            int parameterLength = reader.GetInt32(reader.GetOrdinal("ParameterLength"));

                            // FieldMap relates the source column to a known field; a row flagged
                            // as primary key uses the object ID field info instead.
                            field = FieldMap.FindNewField(reader.GetString(0));
                            Guid legacySourceParameterGuid = reader.GetGuid(1);
                            int legacyParameterId = reader.GetInt32(2);
                            int objectIDField = reader.GetInt32(3);
                            int destinationNumberID = 0;

                            if (objectIDField == 1)
                                field = FieldMap.ObjectIDFieldInfo;

                            // Mappings are keyed by legacy group PK and source guid. A missing
                            // mapping is inserted with a fresh destination guid and the import
                            // type OldGroupsGuid gives for the group; an existing one supplies the
                            // saved destination guid.
                            LegacyParameters.LegacyParameter legacyParameter = _legacyGroups.legacyParameters.FindParameter(legacyGroup.PK, legacySourceParameterGuid);
                            Guid destinationGuid = Guid.NewGuid();
                            bool parameterDetected = false;
                            if (legacyParameter == null)
                            {
                                legacyParameter = _legacyGroups.legacyParameters.InsertOrUpdate(new LegacyParameters.LegacyParameter(legacyGroup.OldGuid, legacySourceParameterGuid, destinationGuid, legacyGroup.NewGuid, legacyGroup.PK, OldGroupsGuid.DefaultImportType(legacyGroup.NewGuid), 1, 0));
                            }
                            else
                            {
                                destinationGuid = legacyParameter.destinationParameterGUID;
                                parameterDetected = true;
                            }

                            GuidKey legacyKey = new GuidKey(legacyParameter.PK, destinationGuid);
                            // skip drops the row only in the creating pass, while skipAndHide
                            // drops it in both passes.
                            if ((legacyParameter.import == SourceImport.skip && withCreation) || legacyParameter.import == SourceImport.skipAndHide)
                                continue;

                            bool revertParameter = false;
                            // Lookup-style parameters with a linked or shown id: the analysis pass
                            // records convertToList or auto for them unless they are skipped. The
                            // creating pass skips those left at auto or intoExisting and creates
                            // the others with their list type cleared.
                            if (linkedBandID > 0 || shownFieldID > 0)
                            {
                                if (!withCreation && !SourceImport.Skip(legacyParameter.import))
                                {
                                    legacyParameter.import = convertToList && IsValidToListConversion(linkedBandID, shownFieldID, _legacyGroups.legacyParameters) ? SourceImport.convertToList : SourceImport.auto;
                                    _legacyGroups.legacyParameters.InsertOrUpdate(legacyParameter);
                                }

                                if (withCreation && (legacyParameter.import == SourceImport.auto || legacyParameter.import == SourceImport.intoExisting))
                                    continue;

                                revertParameter = true;
                            }


                            if (field != null)
                            {
                                // Fields FieldMap marks as system fields are not imported. A
                                // non-system field is matched by name in the destination group
                                // only when no mapping existed and it is not the name field.
                                if (field.FieldType != SystemFields.NonSystemField)
                                    continue;

                                ParameterInfo parameterInfo = null;

                                if (!parameterDetected && !field.IsNameField)
                                    parameterInfo = destinationGroup.Parameters.Find(field.Name);

                                if (parameterInfo != null)
                                {
                                    destinationNumberID = parameterInfo.Key.Id;
                                    destinationGuid = parameterInfo.Key.Guid;
                                    legacyParameter.destinationParameterGUID = destinationGuid;
                                }
                            }

                            // Without a match by field name, the lookup runs first by the mapped
                            // destination guid and then by the source guid. Each lookup tries the
                            // destination tree, which gives a negated id for an existing
                            // parameter, and then the in-memory group, which gives its own id.
                            if (destinationNumberID == 0)
                            {
                                ParameterInfo parameterInfo = FindParmeterByGUID(destinationGuid);
                                if (parameterInfo != null)
                                {
                                    destinationNumberID = -Math.Abs(parameterInfo.Key.Id);
                                    legacyParameter.destinationParameterGUID = parameterInfo.Key.Guid;

                                    // In the creating pass an existing parameter may only need
                                    // widening; once FixParameterLength handles it, the row needs
                                    // nothing more.
                                    if (withCreation && FixParameterLength(parameterInfo, groups, legacyParameter, parameterLength))
                                        continue;
                                }
                                else
                                {
                                    parameterInfo = group.Parameters.Find(destinationGuid);
                                    if (parameterInfo != null)
                                    {
                                        destinationNumberID = parameterInfo.Key.Id;
                                        legacyParameter.destinationParameterGUID = parameterInfo.Key.Guid;
                                    }
                                }
                            }

                            if (destinationNumberID == 0)
                            {
                                ParameterInfo parameterInfo = FindParmeterByGUID(legacySourceParameterGuid);
                                if (parameterInfo != null)
                                {
                                    destinationNumberID = -Math.Abs(parameterInfo.Key.Id);
                                    legacyParameter.destinationParameterGUID = parameterInfo.Key.Guid;
                                    if (withCreation && FixParameterLength(parameterInfo, groups, legacyParameter, parameterLength))
                                        continue;
                                }
                                else
                                {
                                    parameterInfo = group.Parameters.Find(legacySourceParameterGuid);
                                    if (parameterInfo != null)
                                    {
                                        destinationNumberID = parameterInfo.Key.Id;
                                        legacyParameter.destinationParameterGUID = parameterInfo.Key.Guid;
                                    }
                                }
                            }

                            // Mode intoExisting imports only into parameters that are already
                            // there, so a row without a match is dropped.
                            if (destinationNumberID == 0 && legacyParameter.import == SourceImport.intoExisting)
                                continue;

                            if (destinationNumberID != 0)
                            {
                                // A negative id means the parameter already exists in the
                                // destination. It is registered with the import context once, when
                                // FindOldObject returns 0 for its guid.
                                if (withCreation && destinationNumberID < 0)
                                {
                                    if (_context.FindOldObject(legacyKey.Guid) == 0)
                                        _context.RegisterExistingImportedObject(legacyKey, destinationNumberID, ImportedObjectType.Parameter);
                                }
                                legacyParameter = _legacyGroups.legacyParameters.InsertOrUpdate(legacyParameter);
                            }
                            else
                            {
                                // New parameter: each column of the row is applied by name, so the
                                // order of columns in the query does not matter here except where
                                // noted.
                                ParameterInfo parameter = new ParameterInfo();

                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    if (reader.GetName(i) == "ParameterId")
                                    {
                                        // The source ParameterId is compared with the group's
                                        // DefaultParameterId, which comes from ShowRefName; the
                                        // mapping PK recorded here is resolved after the loop.
                                        if (reader.GetInt32(i) == group.DefaultParameterId)
                                            defParam = legacyParameter.PK;
                                        // New parameters take the mapping PK as a positive id.
                                        parameter.Key.Id = legacyParameter.PK;
                                    }
                                    else if (reader.GetName(i) == "ParameterFieldName")
                                        parameter.FieldName = FieldsNameLeave ? reader.GetString(i) : string.Empty;
                                    else if (reader.GetName(i) == "caption")
                                        parameter.Caption = reader.GetString(i);
                                    else if (reader.GetName(i) == "DefaultValue")
                                    {
                                        // Empty defaults and expressions containing "()" or
                                        // f_GetDateTimeOffset are dropped and DefaultValue stays
                                        // unset. Otherwise the value is reduced to a literal for
                                        // the type: Int "42" stays "42" and "x" gives "0"; BigInt
                                        // is parsed as Int32, so a value outside that range also
                                        // gives "0"; Float "2.50" gives "2.5"; Boolean "да",
                                        // "true" or "1", trimmed and in any case, gives "1";
                                        // Binary and Guid give an empty string; all other types
                                        // give "0".
                                        string tmp = reader.GetString(i);
                                        if (!String.IsNullOrEmpty(tmp) && !tmp.Contains("()") && !tmp.Contains("f_GetDateTimeOffset")) //для значений по умолчанию поля idDate и dateCreate выдавалась ошибка о некорректных символах
                                        {
                                            switch ((ParameterTypeId)parameterType)
                                            {
                                                case ParameterTypeId.Date:
                                                case ParameterTypeId.Image:
                                                case ParameterTypeId.DataTable:
                                                case ParameterTypeId.Text:
                                                case ParameterTypeId.Time:
                                                    tmp = "0";
                                                    parameter.DefaultValue = tmp;
                                                    break;
                                                case ParameterTypeId.Int:
                                                case ParameterTypeId.BigInt:
                                                    int sint = 0;
                                                    if (Int32.TryParse(tmp, NumberStyles.Any, CultureInfo.InvariantCulture, out sint))
                                                        parameter.DefaultValue = sint.ToString();
                                                    else
                                                        parameter.DefaultValue = "0";
                                                    break;
                                                case ParameterTypeId.Float:
                                                case ParameterTypeId.Money:
                                                case ParameterTypeId.Decimal:
                                                    double sfloat = 0;
                                                    if (Double.TryParse(tmp, NumberStyles.Any, CultureInfo.InvariantCulture, out sfloat))
                                                        parameter.DefaultValue = sfloat.ToString(CultureInfo.InvariantCulture);
                                                    else
                                                        parameter.DefaultValue = "0";
                                                    break;
                                                case ParameterTypeId.Binary:
                                                case ParameterTypeId.Guid:
                                                    parameter.DefaultValue = "";
                                                    break;
                                                case ParameterTypeId.Boolean:
                                                    if (tmp.Trim().ToLower() == "да" || tmp.Trim().ToLower() == "true" || tmp.Trim().ToLower() == "1")
                                                        parameter.DefaultValue = "1";
                                                    else
                                                        parameter.DefaultValue = "0";
                                                    break;
                                                default:
                                                    tmp = "0";
                                                    parameter.DefaultValue = tmp;
                                                    break;
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "ParameterLength")
                                        parameter.Length = reader.GetInt32(i);
                                    else if (reader.GetName(i) == "ParameterFormat")
                                        parameter.Format = reader.GetString(i);
                                    else if (reader.GetName(i) == "parameterGuid")
                                        parameter.Key.Guid = destinationGuid;
                                    else if (reader.GetName(i) == "parameterType")
                                    {
                                        // With conversion on, VarChar and Char become NVarChar.
                                        // With it off, VarChar becomes Char and Text becomes
                                        // NVarChar. All other types keep their value.
                                        parameterType = reader.GetInt32(i);

                                        if (_convertVarcharToNvarchar)
                                        {
                                            switch ((ParameterTypeId)parameterType)
                                            {
                                                case ParameterTypeId.VarChar:
                                                case ParameterTypeId.Char:
                                                    parameter.ParameterType = ParameterTypeId.NVarChar;
                                                    break;
                                                case ParameterTypeId.VarBinary:
                                                    parameter.ParameterType = ParameterTypeId.VarBinary;
                                                    break;
                                                case ParameterTypeId.Image:
                                                    parameter.ParameterType = ParameterTypeId.Image;
                                                    break;
                                                default:
                                                    parameter.ParameterType = (ParameterTypeId)parameterType;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            switch ((ParameterTypeId)parameterType)
                                            {
                                                case ParameterTypeId.VarChar:
                                                    parameter.ParameterType = ParameterTypeId.Char;
                                                    break;
                                                case ParameterTypeId.Text:
                                                    parameter.ParameterType = ParameterTypeId.NVarChar;
                                                    break;
                                                case ParameterTypeId.VarBinary:
                                                    parameter.ParameterType = ParameterTypeId.VarBinary;
                                                    break;
                                                default:
                                                    parameter.ParameterType = (ParameterTypeId)parameterType;
                                                    break;
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "GroupID")
                                        parameter.GroupId = -destinationGroup.Key.Id;
                                    else if (reader.GetName(i) == "AlwaysPresent")
                                        parameter.IsRequired = reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "IsVisible")
                                        parameter.IsVisible = reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "AllowEdit")
                                        parameter.EditType = (ParameterEditType)reader.GetInt32(i);
                                    else if (reader.GetName(i) == "AllowNull")
                                    {
                                        // A source column marked NOT NULL becomes nullable when
                                        // ExistsZeroValues reports true for the source parameter.
                                        parameter.Nullable = (reader.GetInt32(i) != 0);
                                        if (!parameter.Nullable && ExistsZeroValues(legacySourceParameterGuid, parameter.ParameterType))
                                        {
                                            parameter.Nullable = true;
                                        }
                                    }
                                }

                                // Lookup parameters that reach creation are imported as plain
                                // values without a list type.
                                if (revertParameter)
                                    parameter.ListType = ParameterValueListType.None;

                                parameter.ActivityStatus = Model.Structure.ParameterActivityStatus.Normal;
                                parameter.UnitGuid = Guid.Empty;
                                parameter.IsIndexed = false;
                                // String columns longer than 4000 become -1. Example: 8000 gives
                                // -1, while 4000 stays 4000.
                                if (ParameterTypeInfo.IsString(parameter.ParameterType) && parameter.Length > 4000)
                                    parameter.Length = -1;

                                // The mapping is saved only in the creating pass; the analysis
                                // pass keeps new mappings from the earlier insert only.
                                if (withCreation)
                                    _legacyGroups.legacyParameters.InsertOrUpdate(legacyParameter);

                                // field may be null here when FieldMap knows no field of that
                                // name.
                                FieldMap.SetDefaultParameterProperties(field, parameter);

                                group.Parameters.Add(parameter);
                            }
                        }
                    }
                    reader.Close();
                }

                // After each legacy group's rows, the default parameter is resolved through
                // defParam to the id of the parameter just added, or reset to 0 when it was not
                // imported. The group is saved in the creating pass.
                if (group.DefaultParameterId > 0)
                {
                    if (!group.IsLink)
                    {
                        ParameterInfo defaultParameterInfo = group.Parameters.Find(defParam);
                        group.DefaultParameterId = defaultParameterInfo != null ? defaultParameterInfo.Key.Id : 0;
                    }
                    else
                        group.DefaultParameterId = 0; //для ссылок не назначаем параметр отображения

                    if (withCreation)
                        groupsGateway.SaveParameterGroup(group, 0, 0, _context);
                }
            }
        }

        /// <summary>
        /// Runs ImportParametersInGroup for each collected group, passing the whole collection for
        /// FixParameterLength.
        /// </summary>
        protected void ImportParameters(ParameterGroupCollection groups, bool withCreation)
        {
            foreach (ParameterGroup group in groups)
            {
                ImportParametersInGroup(group, withCreation, groups);
            }
        }

        /// <summary>
        /// Reads group rows for each source reference in SourceMasterGroupList and adds to groups
        /// the groups to create or reuse, updating the legacy group mappings as it goes. Groups
        /// already in the destination are added with negated ids and no other changes.
        /// masterLegacyGroup and destinationDatabaseSession are not read.
        /// </summary>
        protected void ImportGroups(ParameterGroupCollection groups, LegacyGroups.LegacyGroup masterLegacyGroup,
            DatabaseSession destinationDatabaseSession, bool withCreation)
        {
            // The source-side function is created before any GetParPlaces query runs.
            CreateTableMasterFunction();

            if (SourceMasterGroupList.Count == 0)
                SourceMasterGroupList.Add(_sourceRefrenceId);

            foreach (int sourceRefrenceId in SourceMasterGroupList)
            {
                _sourceRefrenceId = sourceRefrenceId;
                string query = "";
                // Query text comes from the repository with the reference id formatted in. Columns
                // 0, 1, 3 and 4 are read by position as group guid, group PK, group type and field
                // name.
                query = string.Format(SelroLia.DOCs.Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.GetParPlaces", SqlValidatorMode.None), _sourceRefrenceId);
                using (new DatabaseSession(_sourceDatabase))
                using (DbDataReader reader = _sourceDatabase.ExecuteReader(query))
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0))
                            continue;

                        int groupId = 0;
                        int groupType = reader.GetInt32(3);
                        int groupPK = reader.GetInt32(1);
                        Guid groupGuid = reader.GetGuid(0);

                        // Guids listed by OldGroupsGuid.ExcludeFromImport are not imported.
                        if (OldGroupsGuid.ExcludeFromImport(groupGuid))
                            continue;

                        LegacyGroups.LegacyGroup legacyGroup = _legacyGroups.FindNew(groupGuid, _destinationGroupGuid);
                        // A mapping found without an old id is given the source PK, so later
                        // lookups by old id can find it.
                        if (legacyGroup.OldId == 0)
                        {
                            legacyGroup.OldId = groupPK;
                            _legacyGroups.Update(legacyGroup);
                        }

                        // For type 128, the group belongs to a parameter of its master group with
                        // the same guid. If that parameter is converted to a list, or the
                        // parameter or master group is skipped, the group is dropped. Otherwise it
                        // takes the parameter's destination guid.
                        if (groupType == 128)
                        {

                            Guid legacyMasterGroupGuid = reader.GetGuid(reader.GetOrdinal("MasterGuid"));
                            LegacyGroups.LegacyGroup masterGroup = _legacyGroups.FindNew(legacyMasterGroupGuid, _destinationGroupGuid);
                            LegacyParameters.LegacyParameter masterParameter = _legacyGroups.legacyParameters.FindParameter(masterGroup.PK, groupGuid);

                            if ((masterParameter != null && (masterParameter.import == SourceImport.convertToList || SourceImport.Skip(masterParameter.import)))
                                || SourceImport.Skip(masterGroup.Import))
                                continue;

                            if (masterParameter != null)
                            {
                                legacyGroup.NewGuid = masterParameter.destinationParameterGUID;
                                legacyGroup = _legacyGroups.Update(legacyGroup);
                            }
                        }

                        // A group is imported when it is not skipped and not fully
                        // list-convertible. Example: Import convertToList, ConvertibleToList true
                        // and IsValidToListConversion true drops the group; if any of these is
                        // false, it is imported as a group.
                        if ((!SourceImport.Skip(legacyGroup.Import)) && ((legacyGroup.Import != SourceImport.convertToList || !OldGroupsGuid.ConvertibleToList(legacyGroup.OldGuid) || !IsValidToListConversion(groupPK, _legacyGroups.legacyParameters))))
                        {
                            int linkedGroup = 0;
                            // Link types 34 to 36 with a reverse link: in the creating pass, an
                            // existing counterpart only gets "<->" plus this row's column 5 added
                            // to its caption, and this row is not imported. A counterpart is one
                            // already collected with the same master, one in the destination as a
                            // link group, or this group already in the destination.
                            if (groupType == 34 || groupType == 35 || groupType == 36)
                            {
                                linkedGroup = FindRevertLink(groupPK);
                                if (linkedGroup != 0)
                                {
                                    //Есть прямая ссылка
                                    if (withCreation)
                                    {
                                        GroupDocs11 group = GetOldGroup(new GuidKey(linkedGroup, Guid.Empty));
                                        bool found = false;

                                        string revertCaption = "<->" + reader.GetString(5);

                                        foreach (LegacyGroups.LegacyGroup revertLink in _legacyGroups.FindList(linkedGroup))
                                        {
                                            if (reader.GetInt32(reader.GetOrdinal("MasterGroupID")) == group.MasterTableID && groups.Find(revertLink.NewGuid) != null)
                                            {
                                                //Новая обратная ссылка. Две пустых не могут быть обратными
                                                string caption = groups.Find(revertLink.NewGuid).Caption;
                                                if (!caption.Contains("<->"))
                                                    groups.Find(revertLink.NewGuid).Caption = caption + revertCaption;
                                                found = true;
                                            }
                                            else
                                            {
                                                ParameterGroup currentGroup = FindNewGroup(legacyGroup.NewGuid, false);
                                                ParameterGroup revertGroup = FindNewGroup(revertLink.NewGuid, false);
                                                if (revertGroup != null && revertGroup.IsLink)
                                                {
                                                    if (!revertGroup.Caption.Contains("<->"))
                                                    {
                                                        revertGroup.Caption = revertGroup.Caption + revertCaption;
                                                        groupsGateway.SaveParameterGroup(revertGroup, 0, 0, null);
                                                    }
                                                    found = true;
                                                }
                                                if (currentGroup != null)
                                                {
                                                    //Уже существуют, и у этого узла пустая ссылка обратная...
                                                    found = true;
                                                }
                                            }
                                        }
                                        if (found)
                                            continue;
                                    }
                                }
                            }

                            // A destination group with the mapped guid is reused rather than
                            // recreated.
                            ParameterGroup parameterGroup = FindNewGroup(legacyGroup.NewGuid, false);

                            FieldMap.NewFieldInfo field = FieldMap.FindNewField(reader.GetString(4));
                            // Type 128 groups whose column 4 name is a system field are not
                            // imported.
                            if (field != null && reader.GetInt32(3) == 128 && field.FieldType != SystemFields.NonSystemField)
                                continue;

                            if (parameterGroup != null) // группа с таким guid существует  
                            {
                                // An existing group is added with negated ids and empty
                                // collections filled in, and the mapping records both ids. No
                                // source properties are copied onto it.
                                parameterGroup.MakeIdsNegative();
                                legacyGroup.NewId = Math.Abs(parameterGroup.Key.Id);
                                legacyGroup.OldId = groupPK;

                                legacyGroup = _legacyGroups.Update(legacyGroup);

                                if (parameterGroup.Parameters == null)
                                    parameterGroup.Parameters = new ParameterInfoCollection();

                                if (parameterGroup.Indexes == null)
                                    parameterGroup.Indexes = new List<Index>();

                                if (groups.Find(parameterGroup.Key.Guid) == null)
                                    groups.Add(parameterGroup);

                                continue;
                            }
                            else if (legacyGroup.Import == SourceImport.intoExisting)
                                continue;
                            else
                            {
                                parameterGroup = new ParameterGroup();
                                parameterGroup.Parameters = new ParameterInfoCollection();
                                parameterGroup.Indexes = new List<Index>();
                            }

                            LegacyGroups.LegacyGroup linkedLegacyGroup = null;
                            ParameterGroup linkedgroup = null;
                            bool skipGroupForImport = false;
                            string revertCaption2 = string.Empty;
                            // Properties are applied by column name; NULL columns leave the
                            // defaults of a new ParameterGroup.
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                if (!reader.IsDBNull(i))
                                {
                                    if (reader.GetName(i) == "GroupID")
                                    {
                                        groupId = reader.GetInt32(i);
                                        // A new group takes the mapping PK as a positive id; NewId
                                        // is cleared because no destination id exists yet.
                                        parameterGroup.Key.Id = legacyGroup.PK;
                                        legacyGroup.OldId = groupId;
                                        legacyGroup.NewId = 0;
                                    }
                                    else if (reader.GetName(i) == "groupGuid")
                                        parameterGroup.Key.Guid = legacyGroup.NewGuid;
                                    else if (reader.GetName(i) == "SourceName")
                                        parameterGroup.TableName = TablesNameLeave && parameterGroup.IsTable ? reader.GetString(i) : string.Empty;
                                    else if (reader.GetName(i) == "caption")
                                        parameterGroup.Caption = reader.GetString(i);
                                    else if (reader.GetName(i) == "GroupType")
                                    {
                                        int goupType = reader.GetInt32(i);
                                        // continue here only moves on to the next column, so for
                                        // type 39 or the signatures group GroupType keeps its
                                        // default.
                                        if (goupType == 39 | legacyGroup.OldGuid == OldGroupsGuid.DocSignatures)
                                            continue;
                                        else
                                        {
                                            int linkedMasterTable = 0;
                                            // For types 34 to 36, linkedMasterTable takes the
                                            // reverse link's table type. Type 35 uses it: 35 < 40
                                            // gives OneToMany, and no reverse link (0) gives
                                            // ManyToOne.
                                            if (goupType == 34 || goupType == 35 || goupType == 36)
                                            {
                                                parameterGroup.GroupType = ParameterGroupType.Link;
                                                parameterGroup.LinkVisibility = LinkVisibility.Anywhere;

                                                if (linkedGroup != 0)
                                                {
                                                    GroupDocs11 group = GetOldGroup(new GuidKey(linkedGroup, Guid.Empty));
                                                    if (group != null)
                                                        linkedMasterTable = group.TableType;
                                                }
                                            }

                                            // Maps the legacy type number to group type, link type
                                            // and link visibility. Unlisted numbers become Table.
                                            switch (goupType)
                                            {
                                                case 0:
                                                case 3:
                                                    parameterGroup.GroupType = ParameterGroupType.Table;
                                                    break;
                                                case 1:
                                                case 2:
                                                case 4:
                                                case 14:
                                                case 31:
                                                case 40:
                                                case 110:
                                                    parameterGroup.GroupType = ParameterGroupType.TableOneToMany;
                                                    break;
                                                case 5:
                                                case 13:
                                                case 21:
                                                case 32:
                                                case 39:
                                                case 41:
                                                case 61:
                                                case 100:
                                                case 120:
                                                case 330:
                                                case 331:
                                                case 332:
                                                case 333:
                                                case 334:
                                                    parameterGroup.GroupType = ParameterGroupType.HierarchyTable;
                                                    break;
                                                case 33:
                                                case 38:
                                                    parameterGroup.Caption = " Документы";
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkType = LinkType.OneToMany;
                                                    parameterGroup.LinkVisibility = LinkVisibility.None;
                                                    break;
                                                case 37:
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkType = LinkType.ManyToMany;
                                                    parameterGroup.LinkVisibility = LinkVisibility.None;
                                                    break;
                                                case 128:
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkType = LinkType.ManyToMany;
                                                    parameterGroup.LinkVisibility = LinkVisibility.None;
                                                    break;
                                                case 34:
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkVisibility = LinkVisibility.Anywhere;
                                                    parameterGroup.LinkType = goupType < linkedMasterTable ? LinkType.ManyToMany : LinkType.ManyToMany;
                                                    break;
                                                case 35:
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkVisibility = LinkVisibility.Anywhere;
                                                    parameterGroup.LinkType = goupType < linkedMasterTable ? LinkType.OneToMany : LinkType.ManyToOne;
                                                    break;
                                                case 36:
                                                    parameterGroup.GroupType = ParameterGroupType.Link;
                                                    parameterGroup.LinkType = LinkType.OneToMany;
                                                    parameterGroup.LinkVisibility = LinkVisibility.Anywhere;
                                                    break;
                                                default:
                                                    parameterGroup.GroupType = ParameterGroupType.Table;
                                                    break;
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "MasterGroupID")
                                    {
                                        // Parent resolution: a skipped parent passes its import
                                        // mode on and the group is dropped. Otherwise the parent's
                                        // destination id is used negated, then its id in the
                                        // collection, then its mapping PK. A parent set to
                                        // intoExisting that exists nowhere also drops the group.
                                        if (reader.GetInt32(i) > 0)
                                        {
                                            LegacyGroups.LegacyGroup fG = _legacyGroups.Find(reader.GetInt32(i), _destinationGroupGuid);
                                            if (fG != null)
                                            {
                                                if (SourceImport.Skip(fG.Import))
                                                {
                                                    legacyGroup.Import = fG.Import;
                                                    _legacyGroups.Update(legacyGroup);
                                                    skipGroupForImport = true;
                                                }
                                                else
                                                {
                                                    ParameterGroup newParentGroup = FindNewGroup(fG.NewGuid, false);
                                                    if (newParentGroup != null)
                                                        parameterGroup.MasterGroupId = -Math.Abs(newParentGroup.Key.Id);
                                                    else
                                                    {
                                                        newParentGroup = groups.Find(fG.NewGuid);
                                                        parameterGroup.MasterGroupId = newParentGroup != null ? newParentGroup.Key.Id : fG.PK;

                                                        if (newParentGroup == null && fG.Import == SourceImport.intoExisting)
                                                        {
                                                            legacyGroup.Import = fG.Import;
                                                            _legacyGroups.Update(legacyGroup);
                                                            skipGroupForImport = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "ShowRefName")
                                    {
                                        // Only non-link groups keep a source default parameter.
                                        // The column may be Int32 or text, and text that fails to
                                        // parse yields 0, which leaves it unset.
                                        if (!parameterGroup.IsLink)
                                        {
                                            int showRefName;
                                            if (reader.GetFieldType(i).Name == "Int32")
                                                showRefName = reader.GetInt32(i);
                                            else
                                                Int32.TryParse(reader.GetString(i), out showRefName);
                                            if (showRefName > 0)
                                                parameterGroup.DefaultParameterId = showRefName;
                                        }
                                    }
                                    else if (reader.GetName(i) == "IsVisible")
                                        parameterGroup.Visibility = parameterGroup.Key.Guid == SystemParameterGroups.Documents || reader.GetInt32(i) != 0 ? Model.Structure.ParameterGroupVisibility.Visible : Model.Structure.ParameterGroupVisibility.Invisible;
                                    else if (reader.GetName(i) == "LinkedGroup")
                                    {
                                        // Target of the link by old group id. A remapped guid must
                                        // exist in the destination, and skipped, status or
                                        // signatures targets drop the group. The Documents target
                                        // uses the destination Documents group and is dropped if
                                        // that group is missing. SlaveGroupId is the negated
                                        // destination id, or the mapping PK when the target is
                                        // new.
                                        if (reader.GetInt32(i) > 0)
                                        {
                                            linkedLegacyGroup = _legacyGroups.Find(reader.GetInt32(i));
                                            if (linkedLegacyGroup != null)
                                            {
                                                linkedgroup = null;
                                                if (OldGroupsGuid.RemapLink(linkedLegacyGroup.OldGuid) != linkedLegacyGroup.OldGuid)
                                                {
                                                    linkedgroup = FindNewGroup(OldGroupsGuid.RemapLink(linkedLegacyGroup.OldGuid), false);
                                                    if (linkedgroup == null)
                                                        skipGroupForImport = true;
                                                    else
                                                        parameterGroup.SlaveGroupId = -Math.Abs(linkedgroup.Key.Id);
                                                }
                                                else if (SourceImport.Skip(linkedLegacyGroup.Import))
                                                    skipGroupForImport = true;
                                                else if (linkedLegacyGroup.OldGuid == OldGroupsGuid.RefrenceStatus)
                                                    skipGroupForImport = true;
                                                else if (linkedLegacyGroup.OldGuid == OldGroupsGuid.Signatures)
                                                    skipGroupForImport = true;
                                                else
                                                {
                                                    if (linkedLegacyGroup.OldGuid == SystemParameterGroups.Documents)
                                                    {
                                                        linkedgroup = FindNewGroup(SystemParameterGroups.Documents, false);
                                                        parameterGroup.Caption = "Документы";
                                                    }
                                                    else
                                                        linkedgroup = FindNewGroup(linkedLegacyGroup.NewGuid, false);

                                                    parameterGroup.SlaveGroupId = linkedgroup != null ? -Math.Abs(linkedgroup.Key.Id) : linkedLegacyGroup.PK;

                                                    if (linkedLegacyGroup.OldGuid == SystemParameterGroups.Documents && linkedgroup == null)
                                                        skipGroupForImport = true;
                                                }
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "LinkGuid")
                                    {
                                        // Same rules as LinkedGroup, with the target found by new
                                        // guid: the first mapping from FindNewList, or else
                                        // FindNew with the guid as both arguments.
                                        if (!reader.IsDBNull(i) && reader.GetGuid(i) != Guid.Empty)
                                        {
                                            linkedLegacyGroup = null;
                                            List<LegacyGroups.LegacyGroup> findLinkedGroup = _legacyGroups.FindNewList(reader.GetGuid(i));
                                            linkedLegacyGroup = findLinkedGroup.Count == 0 ? _legacyGroups.FindNew(reader.GetGuid(i), reader.GetGuid(i)) : findLinkedGroup[0];

                                            if (linkedLegacyGroup != null)
                                            {
                                                if (OldGroupsGuid.RemapLink(linkedLegacyGroup.OldGuid) != linkedLegacyGroup.OldGuid)
                                                {
                                                    linkedgroup = FindNewGroup(OldGroupsGuid.RemapLink(linkedLegacyGroup.OldGuid), false);
                                                    if (linkedgroup == null)
                                                        skipGroupForImport = true;
                                                    else
                                                        parameterGroup.SlaveGroupId = -Math.Abs(linkedgroup.Key.Id);
                                                }
                                                else if (SourceImport.Skip(linkedLegacyGroup.Import))
                                                    skipGroupForImport = true;
                                                else if (linkedLegacyGroup.OldGuid == OldGroupsGuid.Signatures)
                                                    skipGroupForImport = true;
                                                else if (linkedLegacyGroup.OldGuid == OldGroupsGuid.RefrenceStatus)
                                                    skipGroupForImport = true;
                                                else
                                                {
                                                    if (linkedLegacyGroup.OldGuid == SystemParameterGroups.Documents)
                                                    {
                                                        linkedgroup = FindNewGroup(SystemParameterGroups.Documents, false);
                                                        parameterGroup.Caption = "Документы";
                                                    }
                                                    else
                                                        linkedgroup = FindNewGroup(linkedLegacyGroup.NewGuid, false);

                                                    parameterGroup.SlaveGroupId = linkedgroup != null ? -Math.Abs(linkedgroup.Key.Id) : linkedLegacyGroup.PK;

                                                    if (linkedLegacyGroup.OldGuid == SystemParameterGroups.Documents && linkedgroup == null)
                                                        skipGroupForImport = true;
                                                }
                                            }
                                        }
                                    }
                                    else if (reader.GetName(i) == "Icon")
                                    {
                                        // The legacy icon bytes are converted by IconConverter
                                        // before storing.
                                        if (!reader.IsDBNull(i))
                                            parameterGroup.Icon = IconConverter.ConvertLegacyIcon((byte[])reader.GetValue(i));
                                    }
                                    else if (reader.GetName(i) == "Comment")
                                        parameterGroup.Description = reader.GetString(i);
                                    else if (reader.GetName(i) == "TreeType")
                                        parameterGroup.HierarchyType = (ParameterGroupHierarchyType)reader.GetInt32(i);
                                    else if (reader.GetName(i) == "SupportsDesktop")
                                        parameterGroup.SupportsDesktop = parameterGroup.Key.Guid == SystemParameterGroups.Documents || reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "SupportsNodeType")
                                        parameterGroup.SupportsClasses = parameterGroup.Key.Guid == SystemParameterGroups.Documents || parameterGroup.GroupType == ParameterGroupType.Table || parameterGroup.GroupType == ParameterGroupType.HierarchyTable || reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "SupportsSystemObjects")
                                        parameterGroup.SupportsSystemObjects = reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "DirectAccess")
                                        parameterGroup.CheckAccess = ((parameterGroup.Key.Guid == SystemParameterGroups.Documents || reader.GetInt32(i) != 0) != false ? 1 : 0);
                                    else if (reader.GetName(i) == "SupportsSignaturesList")
                                        parameterGroup.SupportsSignature = parameterGroup.Key.Guid == SystemParameterGroups.Documents || reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "SupportsObjectStageID")
                                        parameterGroup.SupportsStages = reader.GetInt32(i) != 0;
                                    else if (reader.GetName(i) == "revertCaption")
                                        revertCaption2 = reader.GetString(i);
                                }
                            }

                            // Link captions name both ends. Example: caption "Orders" and
                            // revertCaption "Clients" give "Orders<->Clients"; a caption already
                            // containing "<->" is left as it is.
                            if (parameterGroup.IsLink && !parameterGroup.Caption.Contains("<->"))
                                parameterGroup.Caption = string.Format("{0}{1}{2}", parameterGroup.Caption, "<->", revertCaption2);

                            legacyGroup = _legacyGroups.Update(legacyGroup);

                            if (parameterGroup.Parameters == null)
                                parameterGroup.Parameters = new ParameterInfoCollection();
                            if (parameterGroup.Indexes == null)
                                parameterGroup.Indexes = new List<Index>();

                            // A group is added only when its guid is not yet collected and no rule
                            // above flagged it for skipping.
                            if (groups.Find(parameterGroup.Key.Guid) == null)
                            {
                                if (!skipGroupForImport)
                                    groups.Add(parameterGroup);
                            }
                        }
                    }

                    reader.Close();
                }
            }
        }

        public void SetSourceConnectionProp(string sourceServerName, string sourceDatabaseName, string sourceUserLogin, string sourceUserPassword)
        {
            this._sourceServerName = sourceServerName;
            this._sourceDatabaseName = sourceDatabaseName;
            this._sourceUserLogin = sourceUserLogin;
            this._sourceUserPassword = sourceUserPassword;
        }

        /// <summary>
        /// ImportGroups treats a result of 0 as no reverse link.
        /// </summary>
        private int FindRevertLink(int groupId)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.FindRevertLink(groupId);
        }

        protected int GetSourceParameterID(Guid SourceGroupGuid, Guid SourceParameterGuid)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.GetSourceParameterID(SourceGroupGuid, SourceParameterGuid);
        }

        private bool IsValidToListConversion(int partableID, LegacyParameters legacyParameters)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.IsValidToListConversion(partableID, legacyParameters);
        }

        private bool IsValidToListConversion(int linkedParID, int shownParID, LegacyParameters legacyParameters)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.IsValidToListConversion(linkedParID, shownParID, legacyParameters);
        }

        private int GetMasterGroupID(int groupId)
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            return destinationDatabase.GetMasterGroupID(groupId);
        }

        private void CreateTableMasterFunction()
        {
            OldDatabase destinationDatabase = new OldDatabase(_sourceDatabase);
            destinationDatabase.CreateTableMasterFunction();
        }

        /// <summary>
        /// Single creating pass: mappings are loaded, the destination tree is read, groups are
        /// collected and created, and then parameters are filled and both are updated. The imported
        /// groups are handed to the caller.
        /// </summary>
        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            _legacyGroups = new LegacyGroups(destinationDatabaseSession);
            _legacyGroups.Load();
            _legacyParameters = new LegacyParameters(destinationDatabaseSession);
            _legacyParameters.Load();

            // An empty destination guid means the reference keeps its source guid.
            if (_destinationGroupGuid == Guid.Empty)
                _destinationGroupGuid = _sourceGroupGuid;

            // A mapping PK of 0 means no row was found, so one is inserted with import mode auto.
            LegacyGroups.LegacyGroup oldGroup = _legacyGroups.FindNew(new LegacyGroups.LegacyGroup(_sourceGroupGuid, _destinationGroupGuid, _destinationGroupGuid, 0, SourceImport.auto));
            if (oldGroup.PK == 0)
                oldGroup = _legacyGroups.Insert(oldGroup);

            _legacySourceRefrenceId = oldGroup.PK;

            ParameterGroupCache.Clear();

            groupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
            parametersGateway = new ParametersGateway(groupsGateway);

            GuidKey tKey = new GuidKey(0, oldGroup.NewGuid);
            // Loads every child group of the mapped destination reference. FindParmeterByGUID and
            // FixParameterLength rely on this tree to detect parameters that already exist.
            _destinationRefrenceGroups = groupsGateway.GetParameterGroupTree(tKey, LoadChildParameterGroupsMode.All, true, true);

            {
                // These system references are not imported. Because && binds tighter than ||, the
                // Documents exception applies only to Nomenclature.
                if (oldGroup.NewGuid == SystemParameterGroups.Nomenclature && oldGroup.OldGuid != SystemParameterGroups.Documents
                    || oldGroup.NewGuid == SystemParameterGroups.Messages || oldGroup.NewGuid == SystemParameterGroups.FileServers || oldGroup.NewGuid == SystemParameterGroups.Users || oldGroup.NewGuid == SystemParameterGroups.Units)
                    return;
            }

            ParameterGroupCollection groups = new ParameterGroupCollection();
            _sourceDatabase.BeginSession();
            // For technological processes, two repository scripts are run on the source before its
            // groups are read.
            if (oldGroup.NewGuid == SystemParameterGroups.TechnologicalProcesses)
            {
                string query = SelroLia.DOCs.Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.TP.PrepareTPTables", SqlValidatorMode.None);
                _sourceDatabase.ExecuteNonQuery(query);

                query = SelroLia.DOCs.Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.TP.CopyDataFromDocsToReference", SqlValidatorMode.None);
                _sourceDatabase.ExecuteNonQuery(query);
            }

            ParameterGroupCache.Clear();

            ImportGroups(groups, oldGroup, destinationDatabaseSession, true);

            if (groups.Count > 0)
            {
                ImportGateway targetDatabase = new ImportGateway(groupsGateway);

                ParameterGroupCache.Clear();

                // Only the master group gets desktop support, and the action caption when
                // _setReferenceCaptionFromAction is set.
                if (_legacyGroups.SupportNomenclature(oldGroup) && groups.GetMasterGroup() != null)
                {
                    groups.GetMasterGroup().SupportsDesktop = true;

                    if (_setReferenceCaptionFromAction)
                        groups.GetMasterGroup().Caption = this._caption;
                }

                // Groups are created before parameters are imported, because
                // ImportParametersInGroup reads each group back from the destination by guid.
                targetDatabase.CreateParameterGroups(groups, _context);

                ImportParameters(groups, true);

                targetDatabase.UpdateParameters(groups, _context);
                targetDatabase.UpdateParameterGroups(groups, _context);
            }

            {
                // Runs also when nothing was collected, in which case an empty collection is
                // appended.
                _allImportedGroups.AddRange(groups);
            }
        }

        public override string ToString()
        {
            // The caption is formatted into a resource string for display.
            return String.Format(Properties.Resources.ReferenceStructureImport, _caption);
        }
    }
}
