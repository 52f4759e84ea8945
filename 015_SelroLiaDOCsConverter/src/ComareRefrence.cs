/*
 * Maps one legacy reference from the source database onto a destination parameter group tree, then
 * builds comparison lists that a caller can edit and save. Prepare loads the destination groups
 * and calls PrepareQueries, which reads the source table layout with raw SQL, builds SELECT, FROM
 * and WHERE text, and matches each source field to a destination parameter through LegacyGroups
 * records; PrepareQueries in turn calls PrepareClasses to match source classes. Prepare then fills
 * CompareParameters, CompareGroups and CompareClasses from the prepared group, and Save writes the
 * changed choices back into the same LegacyGroups records. CheckSimilar reuses the generated FROM
 * and WHERE text to count rows whose compared values repeat, per class. The fields _masterGroup,
 * _groups and _legacyGroups are shared by all of these, so Prepare has to run before Name,
 * ObjectCount, CheckSimilar or Save.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;

namespace SelroLia.DOCs.Converter
{
	/// <summary>
	/// Holds the prepared state for one source group; one instance covers one reference, and the
	/// constructor that takes a source group is the one Prepare needs.
	/// </summary>
	public class ComareRefrence
	{
        /// <summary>
        /// Cached result of GetNodeTypeRefrenceId; zero means not loaded yet. PrepareQueries
        /// compares each source parameter's IsLinked value against it to recognise links to the
        /// node type reference.
        /// </summary>
        int _nodeTypeRefrenceId = 0;
		/// <summary>
		/// Destination classes for the reference. PrepareClasses replaces this list object, and
		/// Prepare appends a placeholder class and sorts it, so a list returned by NewClasses
		/// before PrepareClasses runs is not the one used afterwards.
		/// </summary>
		List<ClassObject> _classes = new List<ClassObject>();
		/// <summary>
		/// Every parameter of every destination group, appended once per Prepare and emptied by
		/// Clear.
		/// </summary>
		List<ParameterInfo> _parameters = new List<ParameterInfo>();
		// Группа параметров справочника
		private GroupDocs11 _masterGroup;
		// Группы параметров справочника
		private ParameterGroupCollection _groups;

        /// <summary>
        /// Store of old-to-new group, parameter and class mappings. It is passed in by the
        /// constructor or created and loaded by Prepare, and every mapping lookup and write in this
        /// class goes through it.
        /// </summary>
        private LegacyGroups _legacyGroups = null;

        /// <summary>
        /// Legacy database; all reads from it are raw SQL through new SqlDatabaseGateway instances
        /// built from its server, database and login values.
        /// </summary>
        private DatabaseGateway _sourceDatabase;
        /// <summary>
        /// Destination database, used only through the parameter group and class gateways with an
        /// administrator session.
        /// </summary>
        private DatabaseGateway _destinationDatabase;

        /// <summary>
        /// Returns the current destination class list object, so it reflects Prepare's placeholder
        /// and sorting once Prepare has run.
        /// </summary>
        public List<ClassObject> NewClasses()
        { return _classes; }
        /// <summary>
        /// Returns the list filled by Prepare with the parameters of all destination groups.
        /// </summary>
        public List<ParameterInfo> NewParameters()
        { return _parameters; }

		/// <summary>
		/// Needs a prepared master group. The getter prefers the caption of the destination group
		/// whose guid equals the master group's new guid and falls back to the legacy caption; the
		/// setter changes only the legacy caption and does nothing when there is no master group.
		/// </summary>
		public string Name
		{
			get
			{
				if (_masterGroup.ObjID != null)
				{
					ParameterGroup o = _groups.Find(_masterGroup.ObjID.NewGuid);
					if (o != null)
						return o.Caption;
				}
				return _masterGroup.Caption;
			}
			set
			{
				if (_masterGroup != null)
					_masterGroup.Caption = value;
			}
		}

        /// <summary>
        /// Empties the comparison lists, the collected classes and parameters and the shared legacy
        /// store, but leaves the prepared flag alone; the Prepared setter resets that flag after
        /// calling this.
        /// </summary>
        public void Clear()
        {
            CompareParameters.Clear();
            CompareClasses.Clear();
            CompareGroups.Clear();
            _classes.Clear();
            _parameters.Clear();

            _legacyGroups.Clear(); 

        }

		public GroupDocs11 MasterGroup
		{
			get { return _masterGroup; }
		}

		/// <summary>
		/// Each call builds a new OldDatabase helper over the source gateway and queries again;
		/// nothing is cached, which is why PrepareQueries keeps the group it needs repeatedly in a
		/// local.
		/// </summary>
		public GroupDocs11 GetOldGroup(GuidKey key)
		{
			OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(_sourceDatabase);
			return od.GetOldGroup(key);
		}

		/// <summary>
		/// Delegates to a fresh OldDatabase helper on every call, with the source parameter guid as
		/// the key.
		/// </summary>
		public string GetShownParamererName(Guid mainParameter)
		{
			OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(_sourceDatabase);
			return od.GetShownParamererName(mainParameter);
		}

		/// <summary>
		/// Looks up the legacy group by a key with id zero and the given guid, and returns null
		/// rather than throwing when no group is found.
		/// </summary>
		public string GetOldTableName(Guid sourceGroupGuid)
		{
			GroupDocs11 g11 = GetOldGroup(new GuidKey(0, sourceGroupGuid));
			if (g11 != null)
				return g11.TableName;
			return null;
		}

        /// <summary>
        /// Loads the id from the source database on first use and caches it only when it is
        /// positive, so a zero or negative result is fetched again on each later access.
        /// </summary>
        public int GetNodeTypeRefrenceId
        {
            get
            {
                if (_nodeTypeRefrenceId > 0)
                    return _nodeTypeRefrenceId;
                OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(_sourceDatabase);
                _nodeTypeRefrenceId = od.GetNodeTypeRefrenceId();
                return _nodeTypeRefrenceId;
            }
            set
            {

            }
        }

		/// <summary>
		/// Translates a source parameter guid into its destination guid using the legacy parameter
		/// record for the group's PK. Guid.Empty from the lookup means no record, and then the
		/// input guid is returned unchanged.
		/// </summary>
		public Guid GetNewParameterGuid(LegacyGroups.LegacyGroup sourceGroup, Guid parameterGuid)
		{
			Guid o = _legacyGroups.legacyParameters.FindParameterGuid(sourceGroup.PK, parameterGuid);
			if (o != Guid.Empty)
				return o;
			return parameterGuid;
		}

		public ParameterGroupCollection Groups
		{
			get { return _groups; }
		}

		/// <summary>
		/// Finds the destination group by the source group's new guid, then the first parameter
		/// whose guid matches the translated guid. The translation runs inside the predicate, so
		/// the legacy lookup repeats for each parameter checked; null comes back when the group or
		/// parameter is missing.
		/// </summary>
		public ParameterInfo GetParameter(ParameterGroupCollection groups, LegacyGroups.LegacyGroup sourceGroup, Guid parameterGuid)
		{
			ParameterInfo pi = null;
			ParameterGroup pg = groups.Find(sourceGroup.NewGuid);
			if (pg != null)
			{
				// The cast requires the group's Parameters collection to be a List<ParameterInfo>
				// at run time; otherwise the cast throws.
				pi = ((List<ParameterInfo>)pg.Parameters).Find(delegate(ParameterInfo Parameter)
				{
					return Parameter.Key.Guid == GetNewParameterGuid(sourceGroup, parameterGuid);
				});
			}

			return pi;
		}

		/// <summary>
		/// Searches all groups in enumeration order and returns the first parameter whose caption
		/// matches ignoring case under the invariant culture, or null. PrepareQueries uses it as
		/// the last fallback when neither name nor guid matched.
		/// </summary>
		public ParameterInfo GetParameterByCaption(ParameterGroupCollection groups, string caption)
		{
            foreach (ParameterGroup pg1 in groups)
            {
                ParameterInfo parameter = pg1.Parameters.FirstOrDefault(info => String.Equals(info.Caption, caption, StringComparison.InvariantCultureIgnoreCase));
                if (parameter != null)
                    return parameter;
            }
            return null;
		}

        /// <summary>
        /// Same caption search limited to the destination group of the source group, but compared
        /// under the current culture rather than the invariant one, so the two overloads can
        /// disagree on culture-sensitive letters.
        /// </summary>
        public ParameterInfo GetParameterByCaption(ParameterGroupCollection groups, LegacyGroups.LegacyGroup sourceGroup, string caption)
        {
            ParameterGroup pg = groups.Find(sourceGroup.NewGuid);
            if (pg == null)
                return null;
            return pg.Parameters.FirstOrDefault(info => String.Equals(info.Caption, caption, StringComparison.CurrentCultureIgnoreCase));
        }

		/// <summary>
		/// Looks a parameter up by field name inside the source group's destination group; the
		/// as-cast yields null both when no item is found and when the item is not a ParameterInfo.
		/// </summary>
		public ParameterInfo GetParameter(ParameterGroupCollection groups, LegacyGroups.LegacyGroup sourceGroup, string name)
		{
			ParameterInfo pi = null;
			ParameterGroup pg = groups.Find(sourceGroup.NewGuid);
			if (pg != null)
			{
				pi = pg.Parameters.Find(name) as ParameterInfo;
			}

			return pi;
		}

		/// <summary>
		/// Returns the first group, in enumeration order, that holds a parameter with the given
		/// numeric id, or null when none does; the same List cast rule applies to each group.
		/// </summary>
		public static ParameterGroup GetParameterGroup(ParameterGroupCollection groups, int parameterId)
		{
			foreach (ParameterGroup pg in groups)
			{
				if (((List<ParameterInfo>)pg.Parameters).Find(delegate(ParameterInfo Parameter)
									{
										return Parameter.Key.Id == parameterId;
									}) != null)
					return pg;
			}
			return null;
		}

		/// <summary>
		/// Searches every group for a parameter with exactly this guid, with no legacy translation,
		/// and returns the first match or null.
		/// </summary>
		public ParameterInfo GetParameter(ParameterGroupCollection groups, Guid parameterGuid)
		{
			ParameterInfo pi = null;
			foreach (ParameterGroup pg in groups)
			{
				pi = ((List<ParameterInfo>)pg.Parameters).Find(delegate(ParameterInfo Parameter)
									{
										return Parameter.Key.Guid == parameterGuid;
									});
				if (pi != null)
					return pi;
			}
			return null;
		}

        /// <summary>
        /// Builds the source class list for a destination group and makes sure each class has a
        /// LegacyClass record. A first query on the source database decides the class table and its
        /// type, a second reads the class rows; returns null for a null group, and an empty list
        /// when the group does not support classes or is a link. When skip is true, classes whose
        /// record says skip are left out.
        /// </summary>
        public List<ClassDocs11> PrepareClasses(ParameterGroup destinationGroup, LegacyGroups legacyGroups, LegacyGroups.LegacyGroup legacyGroup, ReferenceClassesInfo classes, bool skip)
        {
            if (destinationGroup == null)
                return null;

            // With no class info passed in, the destination classes are loaded with an
            // administrator session and replace _classes; otherwise the caller's list object is
            // taken as is.
            if (classes == null)
            {
                ClassesGateway cg = new ClassesGateway(_destinationDatabase, ClientSessionData.CreateAdministratorSession(_destinationDatabase));

                _classes = cg.GetReferenceClasses(destinationGroup.Key.Id, true, false).Classes;
            }
            else
            {
                _classes = classes.Classes;
            }

            List<ClassDocs11> l = new List<ClassDocs11>();

            // Legacy group with the same old guid, used below to name and number the single class
            // built when the source has no class table.
            GroupDocs11 destination11Group = GetOldGroup(new GuidKey(0, legacyGroup.OldGuid));

            if (destinationGroup.SupportsClasses && !destinationGroup.IsLink)
            {
                using (DatabaseSession session = new DatabaseSession(SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600)))
                {
                    // поиск типа хранения для определения класса
                    string query = "";
                    // For three system groups the first query is a constant SELECT that returns a
                    // fixed table name and type, so the switch below chooses their class source
                    // without reading metadata.
                    if (legacyGroup.OldGuid == SystemParameterGroups.Documents)
                        // Документы ПДМ
                        query = string.Format("select 'ClassObjects' TableName, 0 TableType ");
                    else if (legacyGroup.OldGuid == SystemParameterGroups.Units)
                        // Классификаторы
                        query = string.Format("select '[913130E73A4444E09F49F0A1703F5750]' TableName, -1 TableType ");
                    else if (legacyGroup.OldGuid == SystemParameterGroups.Files)
                    {
                        // Файлы
                        query = string.Format(" Select 'dbo.DocTypes' TableName, -3 TableType ");
                    }
                    else
                    {
                        // For other groups the query finds the master table by the group guid,
                        // then a table reached through its nodetype or nodetypeid field with both
                        // a linked and a shown parameter, and lists the reference tables of that
                        // table from dbo.GetRefTables. One of the two reference type guids is
                        // reported as type -2.
                        query = string.Format(@"Declare @MasterRefID int
Select @MasterRefID = partableid from ParPlaces where ObjID = '{0}'
Declare @ClassesRefID int
SELECT TOP 1 @ClassesRefID = PP.ParTableID FROM ParPlaces PP Join
dbo.ParametersList Pl on pp.ParTableID = pl.ParTableID
Where pl.ParID in (Select LinkedParID From ParametersList Where partableid = @MasterRefID And ParFieldName in
('nodetype','nodetypeid') and IsNull(LinkedParID,0) > 0 and IsNull(ShownParID,0) > 0)
select TableName, case RefTypeGUID When '1345EA22-9E5F-4AFB-9882-FB963E0B2C9E' then -2 else TableType end TableType,
partableid from dbo.GetRefTables(@ClassesRefID,-1)
where RefTypeGUID in ('1345EA22-9E5F-4AFB-9882-FB963E0B2C9E','641025FC-AF20-4114-A0B0-DB4730C5FC9B')", legacyGroup.OldGuid.ToString("D"));
                    }
                    DbDataReader cursor = null;
                    string classQuery = "";
                    try
                    {
                        cursor = session.Database.ExecuteReader(query);

                        // An empty first result means the source has no class table. For a
                        // Reference group a single root class standing for the whole reference is
                        // built and returned; for any other group type the read loop below has no
                        // rows, classQuery stays empty and an empty list is returned.
                        if (!cursor.HasRows)
                        {
                            if (destinationGroup.GroupType == ParameterGroupType.Reference)
                            {
                                ClassDocs11 cd11 = new ClassDocs11();

                                // Class code is zero when the legacy group is missing and
                                // otherwise that group's table id, so an existing record with
                                // oldClassID zero can be filled in below.
                                cd11.NodeTypeID = 0;
                                if (destination11Group != null)
                                {
                                    cd11.NodeTypeID = destination11Group.ParTableID;
                                    cd11.s_Name = destination11Group.Caption;
                                    cd11.NodeComment = destination11Group.Caption;
                                }
                                else
                                {
                                    cd11.s_Name = destinationGroup.Caption;
                                    cd11.NodeComment = destinationGroup.Caption;
                                }

                                cd11.Root = true;
                                ClassObject co = null;
                                // The destination guid comes from the first non-abstract
                                // destination class when the list has any classes, and from a new
                                // random guid when it is empty.
                                if(_classes.Count > 0)
                                    co = _classes.Where(cl => cl.Abstract == false ).First();

                                if (co != null)
                                    cd11.s_Guid = co.Key.Guid;
                                else
                                    cd11.s_Guid = Guid.NewGuid();
                                // s_ClassID becomes 2 for a group with a nonzero hierarchy type
                                // and 0 for a flat one.
                                if(destinationGroup.HierarchyType != 0)
                                    cd11.s_ClassID = 2;
                                else
                                    cd11.s_ClassID = 0;

                                // The old group guid is passed as both the group key and the class
                                // key, because here the whole group counts as one class. A new
                                // record uses intoExisting; an existing record keeps its own
                                // destination class guid and gets its old class id filled in when
                                // it was still zero.
                                LegacyClasses.LegacyClass lcl = legacyGroups.legacyClasses.FindClass(legacyGroup.OldGuid, legacyGroup.OldGuid, destinationGroup.Key.Guid);
                                if (lcl == null)
                                {
                                    lcl = new LegacyClasses.LegacyClass(legacyGroup.OldGuid, legacyGroup.OldGuid, cd11.s_Guid, destinationGroup.Key.Guid, SelroLia.DOCs.Converter.Legacy.SourceImport.intoExisting, cd11.NodeTypeID);
                                    legacyGroups.legacyClasses.InsertOrUpdate(lcl);
                                }
                                else
                                {
                                    cd11.s_Guid = lcl.destinationClassGUID;
                                    if (lcl.oldClassID == 0 && cd11.NodeTypeID != 0)
                                    {
                                        lcl.oldClassID = cd11.NodeTypeID;
                                        legacyGroups.legacyClasses.InsertOrUpdate(lcl);
                                    }
                                }
                                // With skip requested and a record marked to skip, the empty list
                                // is returned, so no class at all is reported for this group.
                                if (skip && Legacy.SourceImport.Skip(lcl.import))
                                    return l;
                                cd11.legacyClass = lcl;
                                l.Add(cd11);
                                return l;
                            }
                        }

                        // Each row assigns classQuery again, so with several rows only the last
                        // row whose type the switch handles decides which class query runs.
                        while (cursor.Read())
                        {
                            string refTable;
                            int RefType;

                            // Some legacy groups are forced to type -2 with a table chosen by
                            // IsSpecialTypeTable, ignoring the table name and type columns of the
                            // row.
                            if (SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.IsSpecialTypeTable(legacyGroup.OldGuid, out refTable))
                                RefType = -2;
                            else
                            {
                                refTable = cursor.GetString(0);
                                RefType = cursor.GetInt32(1);
                            }

                            // A type not listed here leaves classQuery at the value set by an
                            // earlier row, or empty if there was none.
                            switch (RefType)
                            {
                                // Every class query returns NodeTypeID first and s_Guid sixth,
                                // because the reader below takes the guid from ordinal 5 and the
                                // code from ordinal 0. For file types, a name with no "(" gets the
                                // extension appended: TypeName "Drawing" with FileExtension "dwg"
                                // becomes "Drawing (dwg)".
                                case -3:
                                    // Стандартные форматы
                                    classQuery = "Select TypeID as NodeTypeID, " +
                                        "case when PATINDEX('%(%',TypeName) > 0 then TypeName else TypeName + ' ('+isNull(FileExtension,'')+')' end s_Name, " +
                                        "TypeDescription NodeComment, 1 Root, null s_Icon, rowguid s_Guid, 0 s_ClassID, FileTemplate, " +
										"isNull(FileExtension,'') FileExtension, isNull(FileServerPlace,0) FileServerPlace, isNull(IsMemoryFile,0) IsMemoryFile " +
                                        "from dbo.DocTypes dt";
                                    break;
                                case -2:
                                    // Типовые обозначения
                                    classQuery = string.Format("Select TypeID as NodeTypeID, name s_Name, '' NodeComment, 1 Root, 0x s_Icon, rowguid s_Guid, TypeID s_ClassID " +
															"from {0}", refTable);
                                    break;
                                case -1:
                                    // Классификаторы единиц измерения и документации
                                    classQuery = string.Format("Select id_object as NodeTypeID, UnitType s_Name, Comment NodeComment, 1 Root, 0x s_Icon, " +
                                        "rowguid s_Guid, 3 s_ClassID from {0}", refTable);
                                    break;
                                // Codes 700 and 900 are excluded from the class list here and are
                                // handled as special cases in PrepareQueries.
                                case 0:
                                    // Документы ПДМ
                                    classQuery = @"Select Code as NodeTypeID, isnull(Name,'') s_Name, isNull(Description,'') NodeComment, 
IsNull(CanBeRoot,1) Root, ClassPicture s_Icon, rowguid s_Guid, 0 s_ClassID 
From ClassObjects WHERE Code NOT IN (700,900)";
                                    break;
                                case 3:
                                    // ЕСИКД
                                    classQuery = string.Format("Select NodeTypeID, NodeName s_Name, NodeComment NodeComment, 1 Root, NodeIco s_Icon, " +
                                        "rowguid s_Guid, NodeType s_ClassID from {0}",
                                        refTable);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                            cursor.Close();
                    }

                    // The class rows are read on a new gateway and session; the first session is
                    // still open at this point because this block sits inside its using.
                    if (!String.IsNullOrEmpty(classQuery))
                    {
                        SqlDatabaseGateway gateway = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600);

                        using (DatabaseSession session2 = new DatabaseSession(gateway))
                        {
                            DbDataReader cursor2 = null;
                            try
                            {
                                cursor2 = session2.Database.ExecuteReader(classQuery);

                                while (cursor2.Read())
                                {
									ClassDocs11 cd11 = new ClassDocs11();

                                    Guid idGuid = cursor2.GetGuid(5);
                                    int idInt32 = cursor2.GetInt32(0);

                                    // Random guid used only when no LegacyClass exists yet; it
                                    // then becomes the destination class guid of the new record.
                                    Guid classGuid = Guid.NewGuid();
                                    // The source row guid, read from ordinal 5, is also the source
                                    // class key used in FindClass below.
                                    cd11.s_Guid = idGuid;

                                    // Columns are matched by exact, case-sensitive alias; NULL
                                    // columns are skipped, so the class keeps its default values
                                    // for them, and columns with other aliases are ignored.
                                    for (int i = 0; i < cursor2.FieldCount; i++)
                                    {
                                        if (cursor2.IsDBNull(i))
                                            continue;
                                        if (cursor2.GetName(i) == "NodeTypeID") // Код класса
                                            cd11.NodeTypeID = cursor2.GetInt32(i);
                                        else if (cursor2.GetName(i) == "s_Name") // Наименование класса
                                            cd11.s_Name = cursor2.GetString(i);
                                        else if (cursor2.GetName(i) == "NodeComment") // Описание класса
                                            cd11.NodeComment = cursor2.GetString(i);
                                        else if (cursor2.GetName(i) == "Root") // Признак корневого класса
                                            cd11.Root = (cursor2.GetInt32(i) == 0 ? false : true);
                                        else if (cursor2.GetName(i) == "s_Icon") // Иконка класса
                                            cd11.Icon = (byte[])cursor2.GetValue(i);
                                        else if (cursor2.GetName(i) == "s_ClassID") // Вид справочника класса
                                            cd11.s_ClassID = cursor2.GetInt32(i);
										else if (cursor2.GetName(i) == "FileExtension")
											cd11.FileExtension = cursor2.GetString(i);
									}

                                    // The record is keyed by old group guid, source class guid and
                                    // destination group guid. A missing record is created with
                                    // auto import, and an existing one with oldClassID zero gets
                                    // the class code stored.
                                    LegacyClasses.LegacyClass lcl = legacyGroups.legacyClasses.FindClass(legacyGroup.OldGuid, cd11.s_Guid, destinationGroup.Key.Guid);
                                    if (lcl == null)
                                    {
                                        lcl = new LegacyClasses.LegacyClass(legacyGroup.OldGuid, cd11.s_Guid, classGuid, destinationGroup.Key.Guid, SelroLia.DOCs.Converter.Legacy.SourceImport.auto, cd11.NodeTypeID);
                                        legacyGroups.legacyClasses.InsertOrUpdate(lcl);
                                    }
                                    else if (lcl.oldClassID == 0)
                                    {
                                        lcl.oldClassID = cd11.NodeTypeID;
                                        legacyGroups.legacyClasses.InsertOrUpdate(lcl);
                                    }
                                    // A class is kept unless skipping is requested and its record
                                    // says to skip; records are created or updated even for
                                    // classes that are not kept.
                                    if (!skip || Legacy.SourceImport.Skip(lcl.import) == false)
                                    {
                                        cd11.legacyClass = lcl;
                                        l.Add(cd11);
                                    }
                                }
                            }
                            finally
                            {
                                if (cursor2 != null)
                                    cursor2.Close();
                            }
                        }
                        gateway.Dispose();
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Last count read by GetObjectsCount. PrepareQueries overwrites it for each table it
        /// processes, recursive calls included, and ObjectCount treats any value below one as not
        /// yet known.
        /// </summary>
        int _recordCount;

        /// <summary>
        /// Counts rows of a source table by its key field through a new OldDatabase helper and
        /// stores the result in _recordCount before returning it.
        /// </summary>
        private int GetObjectsCount(string keyField, string tableName)
        {
            OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(_sourceDatabase);
            _recordCount = od.GetObjectsCount(keyField, tableName);
            return _recordCount;
        }

        /// <summary>
        /// Counts the master group's table using the key field and table name that PrepareQueries
        /// stored on it.
        /// </summary>
        private int GetObjectsCount(GroupDocs11 masterGroup)
        {
            return GetObjectsCount(masterGroup.KeyField, masterGroup.TableName);
        }

        /// <summary>
        /// Returns the cached count when it is at least one; otherwise it queries the master
        /// group's table, so an empty table is counted again on every access.
        /// </summary>
        public int ObjectCount
        {
            get
            {
                if (_recordCount >= 1)
                    return _recordCount;
                return GetObjectsCount(_masterGroup);
            }
        }

        /// <summary>
        /// Checks a source table column through a new OldDatabase helper; PrepareQueries calls it
        /// once for each metadata row it reads.
        /// </summary>
        public bool FieldExists(string tableName, string fieldName)
        {
            OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(_sourceDatabase);
            return od.FieldExists(tableName, fieldName);
        }

        /// <summary>
        /// True for the caption "GUID", for a field named exactly "rowguid", or for a field named
        /// objid in any case with ParType 27 or 2. Only the literal "rowguid" is lowercased, so the
        /// second test needs an already lowercase field name, which PrepareQueries provides.
        /// </summary>
        public bool IsRowGuidParameter(ParameterDocs11 par)
        {
            return par.Caption == "GUID" || par.ParFieldName == "rowguid".ToLower() ||
                (par.ParFieldName.ToLower() == "ObjId".ToLower() && (par.ParType == 27 || par.ParType == 2));
        }

        /// <summary>
        /// Counts source rows whose compared values repeat, per class. It builds a CheckCount CTE
        /// that groups rows by the class field and every compared column and keeps groups where
        /// each compared column occurs more than once, then sums those counts per class. Returns
        /// the total and fills classCounts; parameters must not be empty, because First() throws on
        /// an empty list.
        /// </summary>
        public int CheckSimilar(List<CompareParameter> parameters, List<ClassDocs11> checkClasses, LegacyGroups.LegacyGroup sourceGroup,
            ReferenceGateway referenceGateway, ParameterGroupCollection groups, out Dictionary<int, int> classCounts, List<int> ParentIds)
        {
            classCounts = new Dictionary<int, int>();
            string queryHead = " With CheckCount as (";
            // The class column is the TypeField expression saved by PrepareQueries, or the master
            // table id as a constant when there is none, so all rows then count under that single
            // id. Only the first parameter's column is counted.
            string queryTop =
                string.Format(
                    "Select {0} as classId, Count (tbl{1}.{2}) countValue ",
                    MasterGroup.TypeField != string.Empty ? MasterGroup.TypeField : MasterGroup.ParTableID.ToString(),
                    parameters.First().OldParameter.ParTableID, parameters.First().OldParameter.ParFieldName);
            int j = 0;

            string queryGroup = "";
            string queryHaving = "";
            // For compared columns tbl12.name and tbl12.code with no group field this yields "
            // Group By tbl12.name,tbl12.code" and " Having Count(tbl12.name) > 1  and
            // Count(tbl12.code) > 1 ".
            foreach (CompareParameter par in parameters)
            {
                if (j > 0)
                {
                    queryGroup += ",";
                    queryHaving += " and  ";
                }
                else
                {
                    // The first pass opens the GROUP BY, placing the GroupField expressions first
                    // when PrepareQueries set any, and opens the HAVING; j only distinguishes the
                    // first pass from later ones.
                    queryGroup = " Group By " + (MasterGroup.GroupField != string.Empty ? MasterGroup.GroupField + "," : "");
                    queryHaving = " Having ";
                    j++;
                }
                queryGroup += string.Format("tbl{0}.{1}", par.OldParameter.ParTableID, par.OldParameter.ParFieldName);
                queryHaving += string.Format("Count(tbl{0}.{1}) > 1 ", par.OldParameter.ParTableID, par.OldParameter.ParFieldName);
            }
            // Adds " and <TypeField> in (5,7)" for classes with codes 5 and 7 to the stored master
            // group's WHERE text. It changes the master group itself, so each call appends the
            // clause again, and the clause reaches only the query built without parent ids.
            if (_masterGroup.TypeField != string.Empty)
            {
                string qClasses = " in (";
                j = 0;
                foreach (ClassDocs11 lc in checkClasses)
                {
                    if (j != 0)
                        qClasses += ",";
                    j++;
                    qClasses = String.Format("{0}{1}", qClasses, lc.NodeTypeID);
                }
                qClasses += ")";

                _masterGroup.SelectWhere += " and " + _masterGroup.TypeField + qClasses;
            }
			string querylast = " ) select classId, SUM (countValue) from CheckCount group by classId;";

            int res = 0;
            string query = string.Empty;
            using (SqlDatabaseGateway gateway = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
            {
                using (DatabaseSession session3 = new DatabaseSession(gateway))
                {
					// The do-while runs at least once. With no parent ids it runs one query over
					// the master group; with parent ids it runs one query per id, each over FROM
					// and WHERE text rebuilt for that parent.
					IEnumerator<int> parentEnumerator = ParentIds.GetEnumerator();
					bool hasNext = parentEnumerator.MoveNext();
					do
					{
						if (hasNext)
						{
							var queryQ = string.Empty;

							// The field keeps the last parent id after the loop, so a later
							// Prepare builds its queries for that parent.
							ParentId = parentEnumerator.Current;

                            // Rebuilds the group's query text for one parent so the hierarchy join
                            // limits rows to that parent's children; forCompare is true, so a
                            // missing destination group does not make it return null.
                            GroupDocs11 valGroup = PrepareQueries(sourceGroup, 0, referenceGateway, groups, false, true, ParentId);

                            queryQ = String.Format(" {0} {1} {2} {3} {4} {5}",
								queryQ, queryQ == string.Empty ? "" : " UNION ALL ",
								queryTop, valGroup.SelectFrom, valGroup.SelectWhere, queryGroup);

							query = queryHead + " " + queryQ + " " + queryHaving + " " + querylast;
						}
						else
						{
							// Parameterless form: the CTE body is the master group's own FROM and
							// WHERE text, including any class restriction added above.
							query = queryHead + queryTop + " " + _masterGroup.SelectFrom + " " + _masterGroup.SelectWhere + " " + queryGroup + " " + queryHaving + " " + querylast;
						}

						using (var cursor = session3.Database.ExecuteReader(query))
						{
							while (cursor.Read())
							{
								// Sums per class across queries: two parents each returning class
								// 5 with count 3 give classCounts[5] = 6 and a total of 6.
								int classId = cursor.GetInt32(0);
								int count = cursor.GetInt32(1);
								res += count;

								if (classCounts.ContainsKey(classId))
									classCounts[classId] += count;
								else
									classCounts.Add(classId, count);
							}
						}
						hasNext = parentEnumerator.MoveNext();
					} while (hasNext);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the query text and parameter list for one legacy group. Source metadata gives
        /// every table of the group; the main table starts FROM, other tables become LEFT OUTER
        /// JOINs, and each existing field becomes a ParameterDocs11 mapped to a destination
        /// parameter and stored in the legacy store. Classes are attached through PrepareClasses
        /// and linked tables are prepared recursively; returns null for skipped or excluded groups,
        /// and for a missing destination group unless forCompare is true.
        /// </summary>
        public GroupDocs11 PrepareQueries(LegacyGroups.LegacyGroup sourceGroup, int hasParameter, ReferenceGateway referenceGateway,
            ParameterGroupCollection groups, bool recursive, bool forCompare, int parentId)
        {
            GroupDocs11 g11 = new GroupDocs11();

            ParameterGroup destinationGroup = groups.Find(sourceGroup.NewGuid);
            // The Documents group is exempt from its own import skip flag, while the exclusion
            // list rejects a group regardless of its flag.
            if ((sourceGroup.OldGuid != SystemParameterGroups.Documents && Legacy.SourceImport.Skip(sourceGroup.Import)) ||
				OldDatabaseMetods.OldGroupsGuid.ExcludeFromImport(sourceGroup.OldGuid))
                return null;
            // hasParameter is honoured only on recursive calls; otherwise the WHERE clause filters
            // by key range instead of leaving a value placeholder.
            if (!recursive)
                hasParameter = 0;

            // The stored query is formatted with the old guid in D format. Its rows are read by
            // position: table id, table name, key field, master field, table type, group guid,
            // master table id, many-groups flag, has-parent flag and caption, plus GuidFieldName
            // by name.
            string query = string.Format(SelroLia.DOCs.Queries.Repository.GetQuery(SelroLia.DOCs.Common.DatabaseServerType.SqlServer, "Converter.GetReferenceTables"), sourceGroup.OldGuid.ToString("D"));

            // Aliases follow fixed patterns: "tbl" plus the table id for source tables and
            // "link_tbl" plus the parameter id for lookup joins; later column text and joins refer
            // to these names.
            StringBuilder sbSelect = new StringBuilder("Select "), sbFrom = new StringBuilder("From  ");
            string sbWhere = string.Empty;
            string sbOrder = string.Empty;

            string type = string.Empty;
            string type2 = string.Empty;

            // Counts columns already written to SELECT. A nonzero count makes the next column
            // start with a comma, and after four columns a line break is added and the count goes
            // back to one.
            int j = 0;
            string tableName = "";
            string mainTableName = "";
            string caption = "";
            string shownField = "";
            string keyField = "";
            int TableId = 0;
            int hasParent = 0;
            // Placeholder legacy group; each metadata row replaces it with the group that owns
            // that row's table.
            LegacyGroups.LegacyGroup g = new LegacyGroups.LegacyGroup(Guid.Empty, Guid.Empty, Guid.Empty, 0, SourceImport.auto);
            int hasManyGroups = 0;

            string masterField = "";
            string mainMasterField = "";
            int masterTableId = 0;
            int tableType = 3;
            int tableType2 = 3;
            int folderId = 0;

            int objCount = 0;
            string GuidFieldName = String.Empty;
            StringBuilder sbWith = new StringBuilder();

            // Stays true unless the main table's group is marked to skip or any row belongs to an
            // excluded group; false makes the method return null once all rows are read.
            bool skip = true;
            // Cached legacy group for the document main parameters, loaded the first time an
            // expression below needs its table alias.
            GroupDocs11 g32 = null;
            using (SqlDatabaseGateway gateway2 = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
            {
                using (DatabaseSession session2 = new DatabaseSession(gateway2))
                {
                    using (DbDataReader cursor = session2.Database.ExecuteReader(query))
                    {

                        while (cursor.Read())
                        {
                            int ParTableId = cursor.GetInt32(0);

                            tableName = cursor.GetString(1);
                            shownField = cursor.GetString(2);
                            masterField = cursor.GetString(3);
                            tableType = cursor.GetInt32(4);
                            string realTable = tableName;
                            // Type 21 tables, other than document signatures, are wrapped in a
                            // derived table that numbers rows by DocId into an int rowId and keeps
                            // only DocId > 0. realTable keeps the plain name for the column checks
                            // below.
                            if (tableType == 21 && sourceGroup.OldGuid != SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocSignatures)
                                tableName = String.Format("(select cast(ROW_NUMBER() over (ORDER BY DocId) as int) as rowId, * from {0} WHERE DocId > 0)", tableName);

                            // The row's group is looked up under the new guid of the group passed
                            // to the constructor, including during recursive calls for linked
                            // groups.
                            g = _legacyGroups.FindNew(cursor.GetGuid(5), _sourceGroup.NewGuid);
                            // Rows of groups marked to skip add nothing to the query; only when
                            // that group is the one being prepared does the whole result turn into
                            // null.
                            if (SourceImport.Skip(g.Import))
                            {
                                if (g.OldGuid == sourceGroup.OldGuid)
                                {
                                    skip = false;
                                }
                            }
                            else if (OldDatabaseMetods.OldGroupsGuid.ExcludeFromImport(g.OldGuid))
                                skip = false;
                            else
                            {
                                folderId = cursor.GetInt32(6);
                                // The row for the group being prepared is the main table: its id,
                                // key field, master field, type, master table id, hierarchy flag,
                                // caption and guid field are stored and returned on the result.
                                if (g.OldGuid == sourceGroup.OldGuid)
                                {
                                    TableId = ParTableId;
                                    mainTableName = tableName;
                                    keyField = shownField;
                                    mainMasterField = masterField;
                                    tableType2 = tableType;
                                    masterTableId = folderId;
                                    hasParent = cursor.GetInt32(8);
                                    caption = cursor.GetString(9);
                                    GuidFieldName = cursor.GetString(cursor.GetOrdinal("GuidFieldName"));

                                    sbFrom.Append(" " + tableName + " tbl" + ParTableId.ToString());

                                    bool banObjectFunction = false;

                                    // Also overwrites _recordCount, so ObjectCount reflects the
                                    // table processed most recently.
                                    objCount = GetObjectsCount(shownField, tableName);

                                    // For a hierarchical table the object helper is asked for the
                                    // recursive function of this table before the join that calls
                                    // it. With table 15, key field ID and parent 0 the FROM gains
                                    // "JOIN dbo.GetChildObjectList15(0) myCTE ON myCTE.ID =
                                    // tbl15.ID", which limits rows to that parent's children.
                                    if (hasParent > 0)
                                    {
                                        string subWith = string.Empty;
                                        OldDatabaseMetods.OldDatabase od = new OldDatabaseMetods.OldDatabase(this._sourceDatabase);
                                        od.RecursiveFunction(TableId, false, tableName, shownField);

                                        string childObjectList = String.Format("dbo.GetChildObjectList{0}({1})", TableId, parentId);
                                        if (banObjectFunction)
                                        {
                                            sbWith.Append(subWith);
                                            sbWith.Append(childObjectList);
                                        }
                                        else
                                        {
                                            sbSelect.Append(subWith);

                                            sbFrom.AppendFormat(" JOIN {2} myCTE ON myCTE.{0} = tbl{1}.{0}\n", shownField, TableId, childObjectList);
                                        }

                                    }

                                    // Если пришли с параметром то в фильтр добавляем соответствующий rowID
                                    // Иначе если пришли с корневой группой справочника
                                    // Иначе показываем только отмеченые записи документов ПДМ
                                    if (hasParameter !=0)
                                        sbWhere = " Where tbl" + ParTableId.ToString() + "." + shownField + "= {0}";
                                    else if (sourceGroup.OldGuid == SystemParameterGroups.Documents)
                                        sbWhere = " Where tbl" + ParTableId.ToString() + ".DociD > 0 and tbl" + ParTableId.ToString() + ".ObjectClass > 0 and IsNull(tbl" + ParTableId.ToString() + ".Deleted,0) = 0";
                                    else
                                        sbWhere = " Where tbl" + ParTableId.ToString() + "." + shownField + " > 0";

                                    if (hasParent > 0 && !banObjectFunction)
                                    {
                                        sbOrder = " Order By myCTE.[level]\n";
                                    }

                                    // A positive value makes the end of this method prepare every
                                    // linked table whose master table is this one.
                                    hasManyGroups = cursor.GetInt32(7);

                                    // Classifier tables get a join to the table of another legacy
                                    // group on MasterID; its SlaveID is selected later as
                                    // pn_s_ClassID.
                                    if (g.OldGuid == SystemParameterGroups.Units) // Классификаторы
                                    {
                                        string refName = this.GetOldTableName(new Guid("0697A783-CCB5-4F15-BBAA-AFE0B157CC7C"));
                                        sbFrom.AppendLine(" Left Outer Join " + refName + " tbllink On tbl" + ParTableId.ToString() + "." + shownField +
                                            " = tbllink.MasterID");
                                    }
                                }
                                else
                                {
                                    // Joined tables hang off their master table: with folderId 15,
                                    // master field MasterID and table 20 keyed by ID this yields "
                                    // Left Outer Join T tbl20 On tbl20.ID = tbl15.MasterID".
                                    sbFrom.AppendLine(" Left Outer Join " + tableName + " tbl" + ParTableId.ToString() + " On tbl" + ParTableId.ToString() + "." + shownField + " = tbl" +
                                        folderId.ToString() + "." + masterField);
                                }

                                // Separator for the next SELECT column: empty while j is zero,
                                // then a comma.
                                var doClass = "";

                                // A new gateway and session are opened for each source table to
                                // read its parameter metadata.
                                using (SqlDatabaseGateway gateway = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
                                {
                                    using (DatabaseSession session = new DatabaseSession(gateway))
                                    {
                                        var queryParPlace = string.Empty;
                                        // Both metadata queries return the same ten columns in the
                                        // same order. For link tables only MasterID and SlaveID
                                        // are listed, with SlaveID marked as the key; other tables
                                        // list all fields plus a synthetic GUID row of ParType 27,
                                        // and type 21 tables have RecID renamed rowId and marked
                                        // as key while DocID is unmarked.
                                        if (GroupDocs11.IsLink(tableType2))
                                        {
                                            queryParPlace = string.Format("Select pl.ParID, pl.parfieldname,\n" +
                                                "case When pl.parfieldname = 'SlaveID' then 1 else 0 end pkey,\n" +
                                                "case When pl.parfieldname = 'SlaveID' then ppl.objid else pl.objid end objid, pl.ParType,\n" +
                                                "case when pl.ParType = 3 and pl.parfieldname = 'SlaveID' then IsNull(pp.partableid,0) else 0 end LinkedGroupID,\n" +
                                                " pl.Caption, pl.LinkedParID,\n" +
                                                " case when pl.ParType = 3 and pl.parfieldname = 'SlaveID' then IsNull(pp.objid,'00000000-0000-0000-0000-000000000000')\n" +
                                                "else cast('00000000-0000-0000-0000-000000000000' as uniqueidentifier) end shownGroupGuid,pl.ParTableID\n" +
                                                "From ParametersList pl join ParPlaces ppl ON ppl.partableid = pl.ParTableID\n" +
                                                "left outer join ParametersList Lpar on Lpar.ParID = pl.LinkedParID\n" +
                                                "full outer Join ParPlaces pp ON pp.partableid = Lpar.ParTableID\n" +
                                                "Where pl.ParTableID = {0} and pl.parfieldname in ('MasterID','SlaveID')", ParTableId);
                                        }
                                        else
                                        {
                                            queryParPlace = string.Format("Select pl.ParID, case WHEN pp1.TableType = 21 and pl.parfieldname ='RecID' then 'rowId' else pl.parfieldname end parfieldname,\n" +
                                                "case WHEN pp1.TableType = 21 and pl.parfieldname ='RecID' then 1\n" +
                                                "WHEN pp1.TableType = 21 and pl.parfieldname ='DocID' then 0 else pl.pkey end pkey,\n" +
                                                "pl.objid, pl.ParType,\n" +
                                                " case when pl.ParType = 3 then IsNull(pp.partableid,0) else 0 end LinkedGroupID,\n" +
                                                "pl.Caption, pl.ShownParID,\n" +
                                                " case when pl.ParType = 3 then IsNull(pp.objid,'00000000-0000-0000-0000-000000000000') else\n" +
                                                "cast('00000000-0000-0000-0000-000000000000' as uniqueidentifier) end shownGroupGuid, pl.ParTableID\n" +
                                                "From ParametersList pl join ParPlaces pp1 ON pl.ParTableID = pp1.ParTableID\n" +
                                                "left outer join ParametersList Lpar on Lpar.ParID = pl.ShownParID\n" +
                                                "full outer Join ParPlaces pp ON pp.partableid = Lpar.ParTableID Where pl.ParTableID = {0}\n" +
                                                "UNION\nSELECT 0, dbo.GetTableGUIDfield(dbo.GetBracketOFF(tablename)), 0, newid()," +
                                                " 27, 0 LinkedGroupID, 'GUID', 0 ShownParID,\n cast('00000000-0000-0000-0000-000000000000' as uniqueidentifier) shownGroupGuid, pp.ParTableID\n" +
                                                "from ParPlaces pp Where ParTableID = {0}", ParTableId);
                                        }

                                        // Type 39 tables and document signatures get a fixed
                                        // column list, and their metadata query is not run, so no
                                        // parameters are collected for them.
                                        if (tableType2 == 39)
                                        {
                                            sbSelect.AppendLine(" [RecID], [Object_ID], [SignatureID], [SignatureDate], [SignatureUser], [SignatureText], " +
                                                "IsNull([signed],0) signed, [RouteNumber], [post], [Nmbr], [OperID], [LotSize]");
                                        }
                                        else if (sourceGroup.OldGuid == SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.DocSignatures) //подписи документов
                                        {
                                            sbSelect.AppendLine(" [RecID], [DocID] as [Object_ID], [SignatureID], [SignatureDate], [SignatureUser], [SignatureText], " +
                                                "IsNull([signed],0) signed, [RouteNumber], [post], [Nmbr], [OperID], [LotSize]");
                                        }
                                        else
                                        {
                                                // Uses the destination group id when the group
                                                // exists, otherwise the source table id; without a
                                                // destination group the whole method returns null
                                                // unless forCompare is set. The absolute value keeps
                                                // the id usable inside column aliases.
                                                int dstGroupId = ParTableId;
                                                ParameterGroup destinationGroup1 = groups.Find(sourceGroup.NewGuid);
                                                if (destinationGroup1 != null)
                                                    dstGroupId = destinationGroup1.Key.Id;
                                                else
                                                {
                                                    if(!forCompare)
                                                        return null; // группа назначения не найдена
                                                }

                                                dstGroupId = Math.Abs(dstGroupId);
                                                
                                                DbDataReader cursor2a2 = null;
                                                try
                                                {
                                                    cursor2a2 = session.Database.ExecuteReader(queryParPlace);

                                                    while (cursor2a2.Read())
                                                    {
                                                        // Starts at one for each field and is passed to a
                                                        // newly created legacy parameter; it is set to zero
                                                        // further down whenever the field is written under
                                                        // one of the special roles.
                                                        int pkey = 1;
                                                        // Rows with a NULL field name, possible through the
                                                        // full outer join, are skipped before any field is
                                                        // read.
                                                        if (cursor2a2.IsDBNull(1))
                                                            continue;

                                                        ParameterDocs11 p = new ParameterDocs11();

                                                        p.ParID = cursor2a2.GetInt32(0);
                                                        // Field names are lowercased here, so every later
                                                        // comparison with "rowguid", "objid" and "rowid" is
                                                        // against lowercase text.
                                                        p.ParFieldName = cursor2a2.GetString(1).ToLower();
                                                        p.GroupCaption = caption;
                                                        p.ObjID = cursor2a2.GetGuid(3);
                                                        p.ParType = cursor2a2.GetInt32(4);
                                                        p.IsLinked = cursor2a2.GetInt32(5);
                                                        p.Caption = cursor2a2.GetString(6);
                                                        p.shownParID = cursor2a2.GetInt32(7);
                                                        p.shownGroupGuid = cursor2a2.GetGuid(8);
                                                        p.ParTableID = cursor2a2.GetInt32(9);

                                                        // && binds tighter than ||, so the synthetic rowId
                                                        // of a type 21 main table is accepted without a
                                                        // column check, while every other field must exist
                                                        // in realTable.
                                                        if (tableType2 == 21 && p.ParFieldName == "rowId".ToLower() || FieldExists(realTable, p.ParFieldName))
                                                        {
                                                            FieldMap.NewFieldInfo newField = null;
                                                            // objid fields of other types are not mapped through
                                                            // FieldMap, and a field linked to the node type
                                                            // reference is mapped as NodeType whatever its name.
                                                            if (String.Compare(p.ParFieldName, "ObjId", true) != 0 || p.ParType == 27 || p.ParType == 2)
                                                            {
                                                                newField = FieldMap.FindNewField(p.ParFieldName);
                                                            }
                                                            if (p.IsLinked > 0 && p.IsLinked == GetNodeTypeRefrenceId)
                                                            {
                                                                newField = FieldMap.FindNewField("NodeType");
                                                            }

                                                            // The destination parameter is looked up by mapped
                                                            // name or field name in the row's group, then by the
                                                            // source guid across all groups, then by caption
                                                            // across all groups.
                                                            ParameterInfo destinationParameter = null;
                                                            int destinationParameterId = 0;
                                                            if (newField == null)
                                                                destinationParameter = GetParameter(groups, g, p.ParFieldName);
                                                            else
                                                                destinationParameter = GetParameter(groups, g, newField.Name);
                                                            if (destinationParameter == null)
																destinationParameter = GetParameter(groups, p.ObjID);
                                                            if (destinationParameter == null) // check by parameter name
                                                                destinationParameter = GetParameterByCaption(groups, p.Caption);

                                                            LegacyParameters.LegacyParameter par = null;
                                                            // Every GUID-like field is keyed by one fixed guid,
                                                            // so each group has at most one legacy record for
                                                            // it, whichever column holds the value.
                                                            if (IsRowGuidParameter(p))
                                                                par = _legacyGroups.legacyParameters.FindParameter(g.PK, new Guid("616640DF-72FC-4816-AB42-5724DD1B760C"));
                                                            else
                                                                par = _legacyGroups.legacyParameters.FindParameter(g.PK, p.ObjID);
                                                            // Without a record, a new one with auto import is
                                                            // created and pointed at the matched destination
                                                            // parameter or a new guid; for GUID-like fields the
                                                            // fixed guid serves as source and destination. The
                                                            // record returned by InsertOrUpdate replaces the
                                                            // local one.
                                                            if (par == null)
                                                            {
                                                                Guid dpg = Guid.NewGuid();
                                                                if (destinationParameter != null)
                                                                    dpg = destinationParameter.Key.Guid;
                                                                if (IsRowGuidParameter(p))
                                                                {
                                                                    dpg = new Guid("616640DF-72FC-4816-AB42-5724DD1B760C");

                                                                    par = new LegacyParameters.LegacyParameter(g.OldGuid, dpg,
                                                                        dpg, g.NewGuid, g.PK, SourceImport.auto, pkey, 0);
                                                                }
                                                                else
                                                                par = new LegacyParameters.LegacyParameter(g.OldGuid, p.ObjID,
                                                                        dpg, g.NewGuid, g.PK, SourceImport.auto, pkey, 0);
                                                                                         
                                                                par = _legacyGroups.legacyParameters.InsertOrUpdate(par);
                                                            }
                                                            // Fields whose record says skip get no SELECT column
                                                            // and no ParameterDocs11.
                                                            if (!SourceImport.Skip(par.import))
                                                            {
                                                                // The destination is looked up again from the
                                                                // record, in the row's group first and then
                                                                // anywhere, so a mapping chosen earlier overrides
                                                                // the name matching above; destinationParameterId
                                                                // stays zero when nothing is found.
                                                                destinationParameter = GetParameter(groups, g, par.destinationParameterGUID);
                                                                if (destinationParameter == null)
                                                                    destinationParameter = GetParameter(groups, par.destinationParameterGUID);
                                                                if (destinationParameter != null)
                                                                    destinationParameterId = destinationParameter.Key.Id;

																// The key column of the main table is selected as
																// refrencePK unless the group is listed as having no
																// key field; j still counts the field either way.
																if (cursor2a2.GetInt32(2) == 1 && g.OldGuid == sourceGroup.OldGuid)
																{
																	if (j != 0)
																		doClass = ",";
																	p.QueryFieldName = "refrencePK";

																	if (!SelroLia.DOCs.Converter.OldDatabaseMetods.OldGroupsGuid.IsTablesHasNoPKField(sourceGroup.OldGuid))
																		sbSelect.AppendFormat("{0} tbl{1}.[{2}] as {3}", doClass, ParTableId, p.ParFieldName, p.QueryFieldName);

																	pkey = 0;
																	j++;
																}

																// The main table's key field is selected again under
																// the alias mster_refrence_id, even when it is also
																// the key column.
																if (keyField.ToLower() == p.ParFieldName.ToLower() && g.OldGuid == sourceGroup.OldGuid)
                                                                {
                                                                    if (j != 0)
                                                                        doClass = ",";
                                                                    p.QueryFieldName = "mster_refrence_id";
                                                                    sbSelect.AppendFormat("{0} tbl{1}.[{2}] as {3}", doClass, ParTableId, p.ParFieldName, p.QueryFieldName);
                                                                    j++;
                                                                    pkey = 0;
                                                                }
                                                                // && binds tighter than ||, so a field named rowguid
                                                                // from any table qualifies, while objid needs type
                                                                // 27 or 2 and the main group. Link tables get their
                                                                // guidPK from the lookup join instead.
                                                                if (p.ParFieldName == "rowguid" ||
                                                                    p.ParFieldName.ToLower() == "ObjId".ToLower() && (p.ParType == 27 || p.ParType == 2) &&
                                                                    g.OldGuid == sourceGroup.OldGuid)
                                                                {
                                                                    if (!GroupDocs11.IsLink(tableType2))
                                                                    {
                                                                        if (j != 0)
                                                                            doClass = ",";
                                                                        p.QueryFieldName = "guidPK";

                                                                        // For documents imported into Nomenclature, except
                                                                        // type 4 tables, rows of class 700 or 900 take the
                                                                        // OBJID of the referenced document from
                                                                        // archivestruct unless ObjectClassEx is 3001.
                                                                        if (sourceGroup.OldGuid == SystemParameterGroups.Documents && sourceGroup.NewGuid == SystemParameterGroups.Nomenclature
																			&& tableType != 4)
																		{
																			if (g32 == null)
																				g32 = GetOldGroup(new GuidKey(0, OldDatabaseMetods.OldGroupsGuid.DocMainParams));
                                                                            sbSelect.AppendFormat("{0} Case When tbl{1}.[OBJECTCLASS] In (700,900) And tbl{3}.ObjectClassEx <> 3001 Then (Select Top 1 rguid.[OBJID] From archivestruct rguid Where rguid.DocID = tbl{1}.RefDocID) Else tbl{1}.[OBJID] End As {2}\n", doClass, ParTableId, p.QueryFieldName, g32.ParTableID);
                                                                        }
                                                                        else
                                                                            sbSelect.AppendFormat("{0} tbl{1}.[{2}] As {3}", doClass, ParTableId, p.ParFieldName, p.QueryFieldName);

                                                                        j++;
                                                                        pkey = 0;
                                                                    }
                                                                }
                                                                // Once a column exists the separator becomes a
                                                                // comma, and when j reaches four a line break is
                                                                // added unless the text already ends with one, and j
                                                                // restarts at one.
                                                                if (j != 0)
                                                                {
                                                                    doClass = ",";
                                                                    if (j >= 4)
                                                                    {
                                                                        if (!EndsWith(sbSelect, "\n"))
                                                                            sbSelect.AppendLine();
                                                                        j = 1;
                                                                    }
                                                                }
                                                                
                                                                // Fields with no FieldMap entry take the default
                                                                // branch.
                                                                switch (newField == null? SystemFields.None: newField.FieldType)
                                                                {
                                                                    // Parent fields get no SELECT column here.
                                                                    case SystemFields.ParentId:
                                                                        {
                                                                            pkey = 0;
                                                                        }
                                                                        break;
                                                                    // The class field gets the alias pn_ plus the mapped
                                                                    // name. For documents, class codes 700 and 900 are
                                                                    // replaced by RefDocClass, always for Nomenclature
                                                                    // and otherwise only when ObjectClassEx is 3001;
                                                                    // structural units and equipment use isNull(Type,0).
                                                                    case SystemFields.NodeType:
                                                                        {
                                                                            p.QueryFieldName = "pn_" + newField.Name;
                                                                            string fieldRef = string.Format("tbl{0}.[{1}]", ParTableId, p.ParFieldName);
                                                                            string queryClassDescription = fieldRef;

                                                                            if (sourceGroup.OldGuid == SystemParameterGroups.Documents) // Документы ПДМ, свойство ClassObject
                                                                            {
                                                                                if (g32 == null)
                                                                                    g32 = GetOldGroup(new GuidKey(0, OldDatabaseMetods.OldGroupsGuid.DocMainParams));
                                                                                if (sourceGroup.NewGuid == SystemParameterGroups.Nomenclature)
                                                                                {
                                                                                    fieldRef = string.Format(" case When {0} in (700,900) Then tbl{1}.[RefDocClass] else {0} end ", fieldRef, ParTableId);
                                                                                }
																				else
																				{
																					fieldRef = string.Format(" case When {0} in (700,900) and tbl{2}.ObjectClassEx = 3001 Then tbl{1}.[RefDocClass] else {0} end ", fieldRef, ParTableId, g32.ParTableID);
																				}
																				// The class expression and the columns it depends on
																				// are saved as TypeField and GroupField, which
																				// CheckSimilar uses as its class and grouping
																				// columns.
																				queryClassDescription = string.Format(" {0},{1},{2} ", queryClassDescription, String.Format("tbl{0}.[RefDocClass]", ParTableId), String.Format("tbl{0}.ObjectClassEx", g32.ParTableID));
                                                                            }
                                                                            else if (sourceGroup.OldGuid == OldDatabaseMetods.OldGroupsGuid.StructuralUnits
                                                                                ||
                                                                                sourceGroup.OldGuid == OldDatabaseMetods.OldGroupsGuid.TechnologicalEquipment)
                                                                            {
                                                                                fieldRef = string.Format("isNull(tbl{0}.Type,0)", ParTableId);
                                                                                queryClassDescription = string.Format("tbl{0}.Type", ParTableId);
                                                                            }
                                                                            // A field linked to the node type reference defaults
                                                                            // to class 2 when the expression is NULL.
                                                                            if (p.IsLinked == GetNodeTypeRefrenceId)
                                                                            {
                                                                                sbSelect.Append(doClass);
                                                                                sbSelect.AppendFormat("IsNull({0},2) as {1}{2}", fieldRef, p.QueryFieldName, Environment.NewLine);
                                                                            }
                                                                            else
                                                                            {
                                                                                sbSelect.Append(doClass);
                                                                                sbSelect.AppendFormat("{0} as {1}{2}", fieldRef, p.QueryFieldName, Environment.NewLine);
                                                                            }
                                                                            pkey = 0;
                                                                            type = fieldRef;
                                                                            type2 = queryClassDescription;
                                                                        }
                                                                        break;
                                                                    // These mapped fields are selected unchanged under
                                                                    // the alias pn_ plus the mapped name.
                                                                    case SystemFields.D1:
                                                                    case SystemFields.D2:
                                                                    case SystemFields.D3:
                                                                    case SystemFields.D4:
                                                                    case SystemFields.D5:
                                                                    case SystemFields.D6:
                                                                    case SystemFields.D7:
                                                                    case SystemFields.D8:
                                                                    case SystemFields.D9:
                                                                        {
                                                                            pkey = 0;
                                                                            p.QueryFieldName = "pn_" + newField.Name;
                                                                            sbSelect.Append(doClass);
                                                                            sbSelect.Append(" tbl" + ParTableId.ToString() + ".[" + p.ParFieldName + "] as " + p.QueryFieldName);
                                                                        }
                                                                        break;
                                                                    default:
                                                                        {
                                                                            // Linked fields are joined to the linked legacy
                                                                            // group's table, found by id; the guid passed with
                                                                            // it is a random value. A convertToList field with a
                                                                            // shown parameter and a destination gets p_ plus the
                                                                            // destination id, a status link gets its guid
                                                                            // column, and any other link gets lin_x_ plus the
                                                                            // linked destination group id.
                                                                            if (p.IsLinked > 0)
                                                                            {
                                                                                GroupDocs11 g3 = GetOldGroup(new GuidKey(p.IsLinked, Guid.NewGuid()));
                                                                                if (g3 != null)
                                                                                {
                                                                                    if (p.shownParID > 0 && par.import == SourceImport.convertToList && destinationParameterId > 0)
                                                                                    {
                                                                                        p.QueryFieldName = "p_" + destinationParameterId.ToString();

                                                                                        string shownParameter = GetShownParamererName(p.ObjID);

                                                                                        // A string destination receives the shown column of
                                                                                        // the linked table when its name is known, otherwise
                                                                                        // the linked key value.
                                                                                        if (destinationParameter != null && destinationParameter.ParameterType.IsString()
                                                                                            && shownParameter != string.Empty)
                                                                                            sbSelect.Append(doClass + " link_tbl" + p.ParID.ToString() + ".[" + shownParameter + "] as [" + p.QueryFieldName + "]");
                                                                                        else
                                                                                            sbSelect.Append(doClass + " link_tbl" + p.ParID.ToString() + ".[" + g3.KeyField + "] as [" + p.QueryFieldName +
                                                                                                "]");
                                                                                    }
                                                                                    else if (g3.ObjID.OldGuid == OldDatabaseMetods.OldGroupsGuid.RefrenceStatus)
                                                                                    {
                                                                                        p.QueryFieldName = "status_x_link_guid";
                                                                                        if (g3.GuidFieldName != string.Empty)
                                                                                        {
                                                                                            sbSelect.Append(doClass + " isNull(link_tbl" + p.ParID.ToString() + ".[" + g3.GuidFieldName + "], '00000000-0000-0000-0000-000000000000') as [" + p.QueryFieldName + "]");
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        ParameterGroup g3pg = null;
                                                                                        // While Prepare is still building the master group,
                                                                                        // the parent guid comes from the constructor's
                                                                                        // source group; afterwards it comes from the master
                                                                                        // group's legacy key.
                                                                                        Guid g3Guid = _masterGroup == null? 
                                                                                            _legacyGroups.Find(p.ObjID, _sourceGroup.ParentGuid).NewGuid : _legacyGroups.Find(p.ObjID,_masterGroup.ObjID.ParentGuid).NewGuid;
                                                                                        g3pg = groups.Find(g3Guid);
                                                                                        // When no group matches that guid, the record's
                                                                                        // destination parameter guid is tried as a group
                                                                                        // guid.
                                                                                        if (g3pg == null && par != null && g3Guid != par.destinationParameterGUID)
                                                                                            g3pg = groups.Find(par.destinationParameterGUID);
                                                                                        if (g3pg != null)
                                                                                        {
                                                                                            p.QueryFieldName = "lin_x_" + g3pg.Key.Id;
                                                                                            if (g3.GuidFieldName != string.Empty)
                                                                                            {
                                                                                                sbSelect.Append(doClass + " IsNull(link_tbl" + p.ParID.ToString() + ".[" + g3.GuidFieldName +
                                                                                                    "], '00000000-0000-0000-0000-000000000000') as [" + p.QueryFieldName + "]");
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                sbSelect.Append(doClass + " link_tbl" + p.ParID.ToString() + ".[" + g3.KeyField + "] as [" + p.QueryFieldName + "]");
                                                                                            }

                                                                                            // Rows of link tables have no guid column of their
                                                                                            // own, so the linked row's guid, or its key field
                                                                                            // when it has none, also becomes guidPK.
                                                                                            if (GroupDocs11.IsLink(tableType2))
                                                                                            {
                                                                                                if (g3.GuidFieldName != string.Empty)
                                                                                                {
                                                                                                    sbSelect.Append(doClass + " IsNull(link_tbl" + p.ParID.ToString() + ".[" + g3.GuidFieldName +
                                                                                                        "], '00000000-0000-0000-0000-000000000000') as [guidPK]");
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    sbSelect.Append(doClass + " link_tbl" + p.ParID.ToString() + ".[" + g3.KeyField + "] as [guidPK]");
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    // The join is added for any linked group found, even
                                                                                    // when no column was selected from it: ParID 77 on
                                                                                    // field unit of tbl15, linked to table Units keyed
                                                                                    // by ID, gives " Left Outer Join Units link_tbl77 on
                                                                                    // tbl15.[unit] = link_tbl77.[ID]".
                                                                                    sbFrom.AppendLine(" Left Outer Join " + g3.TableName + " link_tbl" + p.ParID.ToString() + " on tbl" + ParTableId + ".[" + p.ParFieldName + "] = link_tbl" + p.ParID.ToString() + ".[" +
                                                                                        g3.KeyField + "]");
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Plain fields use the expression built by
                                                                                // OldGroupsGuid.Concat from the source guid, field
                                                                                // name and table alias; the mapped branch below may
                                                                                // wrap it before it is written with its alias.
                                                                                string ff2 = OldDatabaseMetods.OldGroupsGuid.Concat(par.sourceParameterGUID, p.ParFieldName, "tbl" + ParTableId);

                                                                                string ff21 = "", ff22 = "";

                                                                                // A positive id means destinationParameter was found
                                                                                // above. A non-nullable destination wraps the value
                                                                                // in IsNull with a default for its type: a
                                                                                // non-nullable Int mapped to parameter 301 gives "
                                                                                // IsNull(X,0) as p_301", with X the Concat result.
                                                                                if (destinationParameterId > 0)
                                                                                {
                                                                                    ff21 = " IsNull(";
                                                                                    ff22 = ",'')";
                                                                                    pkey = 0;
                                                                                    if (!destinationParameter.Nullable)
                                                                                        switch (destinationParameter.ParameterType)
                                                                                        {
                                                                                            case ParameterTypeId.Boolean:
                                                                                            case ParameterTypeId.Int:
                                                                                                ff22 = ",0)";
                                                                                                break;
                                                                                            case ParameterTypeId.BigInt:
                                                                                                ff22 = ",0)";
                                                                                                break;
                                                                                            // For these types the stored 1900-01-01 value and
                                                                                            // NULL are both replaced by the source database's
                                                                                            // MinDateTimeValue.
                                                                                            case ParameterTypeId.Double:
                                                                                            case ParameterTypeId.Time:
                                                                                            case ParameterTypeId.DateTime:
                                                                                                ff21 += " case when ";
                                                                                                ff22 = string.Format(" = '1900-01-01 00:00:00.000' then '{1}' else {0} end, '{1}') ", ff2, _sourceDatabase.ValuesManager.MinDateTimeValue);
                                                                                                break;
                                                                                                ff22 = ",0)";
                                                                                                break;
                                                                                            case ParameterTypeId.VarBinary:
                                                                                            case ParameterTypeId.File:
                                                                                            case ParameterTypeId.Image:
                                                                                            case ParameterTypeId.Binary:
                                                                                                ff22 = ",0x)";
                                                                                                break;
                                                                                            case ParameterTypeId.Guid:
                                                                                                ff22 = ",newid())";
                                                                                                break;
                                                                                            default:
                                                                                                ff22 = ",'')";
                                                                                                break;
                                                                                        }
                                                                                    else
                                                                                    {
                                                                                        // Nullable destinations of these types get zero
                                                                                        // replaced by MinDateTimeValue and keep NULL; other
                                                                                        // types are selected unchanged.
                                                                                        ff21 = "";
                                                                                        ff22 = "";
                                                                                        p.QueryFieldName = p.ParFieldName;
                                                                                        switch (destinationParameter.ParameterType)
                                                                                        {
                                                                                            case ParameterTypeId.DateTime:
                                                                                            case ParameterTypeId.Time:
                                                                                            case ParameterTypeId.Double:
                                                                                                ff21 = " case When ";
                                                                                                ff22 = string.Format(" = 0 then '{1}' else {0} end ", ff2, _sourceDatabase.ValuesManager.MinDateTimeValue);
                                                                                                break;
                                                                                            default:
                                                                                                break;
                                                                                        }
                                                                                    }
                                                                                    p.QueryFieldName = "p_" + destinationParameterId.ToString();
                                                                                    // VERNUMBER values of zero or less become NULL; for
                                                                                    // documents the value is also NULL unless
                                                                                    // DocCategory is 3 or 10, and this replaces any
                                                                                    // IsNull wrapper built above.
                                                                                    if (newField != null && newField.Name == "VERNUMBER")//если VERNUMBER
                                                                                    {
                                                                                        ff2 = String.Format("case when {0} <= 0 then null else {0} end", ff2);
                                                                                        if (sourceGroup.OldGuid == SystemParameterGroups.Documents) 
                                                                                        {
                                                                                            ff21 = String.Format("case When tbl{0}.DocCategory not in (3,10) then null else ", ParTableId);
                                                                                            ff22 = " end";
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            ff21 = string.Empty;
                                                                                            ff22 = string.Empty;
                                                                                        }
                                                                                    }

                                                                                    sbSelect.Append(doClass + ff21 + ff2 + ff22 + " as " + p.QueryFieldName);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Fields with no destination parameter are still
                                                                                    // selected under a per-group alias: field name in
                                                                                    // group 12 gives g_12_pname.
                                                                                    p.QueryFieldName = "g_" + dstGroupId.ToString() + "_p" + p.ParFieldName;
                                                                                    sbSelect.Append(doClass + ff21 + ff2 + ff22 + " as " + p.QueryFieldName);
                                                                                }
                                                                            }
                                                                        }
                                                                        break;
                                                                }
                                                                // The record is saved again for every kept field, so
                                                                // each parameter's legacy record is written once
                                                                // more here.
                                                                p.legacyParameter = par;
                                                                    _legacyGroups.legacyParameters.InsertOrUpdate(par);
                                                                
                                                                g11.Parameters.Add(p);
                                                                j++;
                                                            }
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    if (cursor2a2 != null)
                                                        cursor2a2.Close();
                                                }
												// Only classifier groups select the SlaveID of the
												// extra join as pn_s_ClassID.
												if (g.NewGuid == SystemParameterGroups.Units)
												{
													sbSelect.Append(doClass + " tbllink.SlaveID as pn_s_ClassID");
												}
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }


            // Checked only after every metadata row is read, so a skip or exclusion anywhere in
            // the group discards the whole result.
            if (!skip)
                return null;

            // The result holds the values of the main table row; if no row matched the prepared
            // group these keep their start values, with zero table id and empty names.
            g11.hasManyGroups = hasManyGroups;
            g11.ParTableID = TableId;
            g11.TableName = mainTableName;
            g11.Caption = caption;
            g11.KeyField = keyField;
            g11.MasterField = mainMasterField;
            g11.MasterTableID = masterTableId;
            g11.TableType = tableType2;
            // The legacy group itself is stored as ObjID, which Name, Prepare and CheckSimilar use
            // to reach the destination group guid.
            g11.ObjID = sourceGroup;
            g11.hasParent = hasParent;
            g11.SelectFrom = sbFrom.ToString();
            g11.SelectWhere = sbWhere;
            g11.SelectOrder = sbOrder;
            g11.Select = sbSelect.ToString();
            g11.hasQueryParameter = hasParameter;
            g11.CTEQuery = sbWith.Length == 0 ? null : sbWith.ToString();
			g11.ObjectsCount = objCount;
			g11.GuidFieldName = GuidFieldName;
            g11.TypeField = type;
            g11.GroupField = type2;

			// A missing destination group rejects the result only outside compare mode; type 39
			// tables and document signatures are accepted without one and get no classes.
			if (destinationGroup == null && g11.TableType != 39 && sourceGroup.OldGuid != OldDatabaseMetods.OldGroupsGuid.DocSignatures
                && !forCompare)
                return null; // группа назначения не найдена
			// skip false attaches every class, including those marked to skip; the call also
			// replaces _classes with the destination classes of this group.
			if (destinationGroup != null && g11.TableType != 39 && sourceGroup.OldGuid != OldDatabaseMetods.OldGroupsGuid.DocSignatures)
				g11.Classes.AddRange(PrepareClasses(destinationGroup, _legacyGroups, sourceGroup, null, false));
            // Child tables of the listed types whose master table is this one are prepared
            // recursively with hasParameter 1 and parent 0; hasParameter is zeroed again inside
            // unless recursive is true, and null results are dropped.
            if (g11.hasManyGroups > 0)
            {
                using (SqlDatabaseGateway gateway = SqlDatabaseGateway.CreateSqlGateway(_sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password, 1433, 600))
                {
                    using (DatabaseSession session = new DatabaseSession(gateway))
                    {
                        DbDataReader cursor = null;
                        try
                        {
                            string queryLinkStr = string.Format(
                                "select ObjID From ParPlaces where TableType in (32,21,41,5,13,330,331,33,34,35,36,37,38,39,7) and MasterTableID = {0}", TableId);

                            cursor = session.Database.ExecuteReader(queryLinkStr);

                            while (cursor.Read())
                            {
                                Guid objId = cursor.GetGuid(0);
                                GroupDocs11 g112 = PrepareQueries(_legacyGroups.FindNew(objId, _sourceGroup.NewGuid), 1, referenceGateway, groups, recursive, forCompare, 0);
                                if (g112 != null)
                                {
                                    g11.LinkedParPlacesInfo.Add(g112);
                                    
                                }
                            }
                        }
                        finally
                        {
                            if (cursor != null)
                                cursor.Close();
                        }
                    }
                }
            }
            return g11;
        }

        /// <summary>
        /// Compares the tail of the builder with test using ordinal string equality: "abc\n" with
        /// "\n" compares ToString(3, 1) and returns true; a null test or a shorter builder gives
        /// false.
        /// </summary>
        private static bool EndsWith(StringBuilder sb, string test)
        {
            if (test == null) return (false);
            if (sb.Length < test.Length) return (false);

            return (sb.ToString(sb.Length - test.Length, test.Length).Equals(test));
        }

		/// <summary>
		/// Filled by Prepare and read by Save; edits made by a caller between the two decide what
		/// Save writes.
		/// </summary>
		public List<CompareParameter> CompareParameters = new List<CompareParameter>();
		public List<CompareClass> CompareClasses = new List<CompareClass>();
		public List<CompareGroup> CompareGroups = new List<CompareGroup>();

		/// <summary>
		/// Display snapshot of a destination parameter with its group caption; a null parameter
		/// leaves every property at its default.
		/// </summary>
		public class ParameterInfoCaption
		{
			public Int32 GroupId { get; set; }
			public String FieldName { get; set; }
			public ParameterTypeId ParameterType { get; set; }
			public String Caption { get; set; }
			public String GroupCaption { get; set; }
			public Boolean IsRequired { get; set; }
			public String DefaultValue { get; set; }
			public Boolean IsVisible { get; set; }
			public Boolean Nullable { get; set; }
			public ParameterEditType EditType { get; set; }
			public Int32 Length { get; set; }
			public String Format { get; set; }
			public Boolean IsIndexed { get; set; }
			public ParameterActivityStatus ActivityStatus { get; set; }
			public Int32 UnitId { get; set; }
			public ParameterValueListType ListType { get; set; }
			public ParameterListValueCollection ListValues { get; set; }
			public SystemObjectType SystemType { get; set; }
			public GuidKey Key { get; set; }
			/// <summary>
			/// VarChar can be indexed only with a positive length, so Length 0 gives false; the
			/// listed binary, boolean and table types give false, and all other types give true.
			/// </summary>
			public bool CanBeIndexed
			{
				get
				{
					switch (this.ParameterType)
					{
						case ParameterTypeId.Boolean:
						case ParameterTypeId.DataTable:
						case ParameterTypeId.VarBinary:
						case ParameterTypeId.File:
						case ParameterTypeId.Image:
							return false;
						case ParameterTypeId.VarChar:
							return this.Length > 0;
						default:
							return true;
					}
				}
			}

			public ParameterInfoCaption(ParameterInfo pi, ParameterGroupCollection groups)
			{
				if (pi == null)
					return;

				Key = pi.Key;
				this.EditType = pi.EditType;
				this.IsVisible = pi.IsVisible;
				this.Length = pi.Length;
				this.ListType = pi.ListType;

				this.GroupId = pi.GroupId;
				this.FieldName = pi.FieldName;
				this.ParameterType = pi.ParameterType;
				this.Caption = pi.Caption;
				this.IsRequired = pi.IsRequired;
				this.DefaultValue = pi.DefaultValue;
				this.IsVisible = pi.IsVisible;
				this.Nullable = pi.Nullable;
				this.Format = pi.Format;
				this.IsIndexed = pi.IsIndexed;
				this.ActivityStatus = pi.ActivityStatus;
				this.UnitId = pi.UnitId;
				this.ListType = pi.ListType;
				this.ListValues = pi.ListValues;
				this.SystemType = pi.SystemType;

				// The group caption is filled only when the parameter's group id is found in the
				// given collection; ToString appends it in brackets, as "Weight [Main]".
				var pg = groups.Find(pi.GroupId);
				if (pg != null)
					this.GroupCaption = pg.Caption;
			}

			public override String ToString()
			{
				if (!String.IsNullOrEmpty(GroupCaption))
					return String.Format("{0} [{1}]", Caption, GroupCaption);
				return Caption;
			}
		}

		/// <summary>
		/// Returns the interface import setting of the source group passed to the constructor.
		/// </summary>
		public SelroLia.DOCs.Converter.Legacy.SourceImportRec IsVisible
		{
			get { return _sourceGroup.ShowInterfaceImport; }
		}

        /// <summary>
        /// Sets no source group or databases, so Prepare and every member that reads them need the
        /// other constructor.
        /// </summary>
        public ComareRefrence()
        {
        }

		private SelroLia.DOCs.Converter.Legacy.LegacyGroups.LegacyGroup _sourceGroup;
		private bool _allPars;
        private ParameterGroupsGateway _groupsGateway;
        /// <summary>
        /// Parent id used for hierarchical tables; Prepare passes it to PrepareQueries and
        /// CheckSimilar overwrites it.
        /// </summary>
        private int ParentId;

        /// <summary>
        /// legacyGroups may be null, in which case Prepare creates and loads a store from the
        /// destination database.
        /// </summary>
        public ComareRefrence(SelroLia.DOCs.Converter.Legacy.LegacyGroups.LegacyGroup sourceGroup, DatabaseGateway sourceDatabase, DatabaseGateway destinationDatabase, SelroLia.DOCs.Converter.Legacy.LegacyGroups legacyGroups, bool allPars, int parentId)
        {
            _sourceGroup = sourceGroup;
			_sourceDatabase = sourceDatabase;
			_legacyGroups = legacyGroups;
			_destinationDatabase = destinationDatabase;
			_allPars = allPars;
            ParentId = parentId;
        }

        private bool _prepared;

        /// <summary>
        /// Setting true runs Prepare once with the stored allPars; setting false clears all
        /// collected state, the shared legacy store included, so the next true prepares again.
        /// </summary>
        public bool Prepared
        {
            get
            {
                return _prepared;
            }
            set
            {
                if (value)
                {
                    if (!_prepared)
                        _prepared = Prepare(_allPars);
                }
                else
                {
                    Clear();
                    _prepared = value;
                }
            }
        }

        public bool Prepare()
        {
            return Prepare(_allPars);
        }

        /// <summary>
        /// Does nothing when already prepared. Otherwise loads the destination tree under the
        /// source group's new guid, prepares the master group in compare mode and fills the
        /// comparison lists; returns false, leaving the flag unset, when the tree is empty, and
        /// true otherwise even when no master group could be built.
        /// </summary>
        public bool Prepare(bool allPars)
        {
            if (!_prepared)
            {
                _allPars = allPars;
                _groupsGateway = new ParameterGroupsGateway(_destinationDatabase, ClientSessionData.CreateAdministratorSession(_destinationDatabase));

                if (_legacyGroups == null)
                {
                    _legacyGroups = new LegacyGroups(_destinationDatabase);
                    _legacyGroups.Load();
                }

                GuidKey gk = new GuidKey(0, _sourceGroup.NewGuid);
                _groups = _groupsGateway.GetParameterGroupTree(gk, LoadChildParameterGroupsMode.All, true, true);
                if (_groups.Count == 0)
                    return false;

                // The reference gateway is built on the master group of the loaded tree and is
                // passed to PrepareQueries and to the class gateway.
                ReferenceGateway rg = new ReferenceGateway(_groupsGateway, _groups.GetMasterGroup());

				if (rg == null)
					return false;

                _masterGroup = null;
                
                // forCompare is true so that a missing destination group still yields a master
                // group that can be compared.
                _masterGroup = PrepareQueries(_sourceGroup, 0, rg, _groups, false, true, ParentId);

				if (_masterGroup != null)
				{
					// Only fields with a legacy record are compared, and of those only ones marked
					// shown unless allPars is true; a destination guid that matches no parameter
					// gives an empty ParameterInfoCaption.
					foreach (ParameterDocs11 par11 in _masterGroup.GetAllParameters(false))
					{
						if (par11.legacyParameter != null)
						{
							if (_allPars || par11.legacyParameter.show == 1)
							{
								ParameterInfoCaption pic = new ParameterInfoCaption(GetParameter(_groups, par11.legacyParameter.destinationParameterGUID), _groups);
								CompareParameter cp = new CompareParameter(par11, pic);
								CompareParameters.Add(cp);
                            }
                        }
					}


                    foreach (ParameterGroup pg in _groups)
                        _parameters.AddRange(pg.Parameters);

					// A comparison entry is added for each prepared group whose new guid exists in
					// the destination tree; the rest are left out.
					foreach (GroupDocs11 g11 in _masterGroup.GetAllGroups(false))
					{
						ParameterGroup pg = _groups.Find(delegate(ParameterGroup ParameterGroup)
																{
																	return ParameterGroup.Key.Guid == g11.ObjID.NewGuid;
																});
                        if (pg != null)
                            CompareGroups.Add(new CompareGroup(g11, pg));
					}
                    // Placeholder class; legacy classes whose destination guid is empty are
                    // compared against it.
                    ClassObject co = new ClassObject();
                    co.Name = "<Новый класс>";
                    co.GroupId = _groups.GetMasterGroup().Key.Id;
                    _classes.Add(co);

                    ClassesGateway classesGateway = new ClassesGateway(rg);
                    ReferenceClassesInfo refClasses = classesGateway.GetReferenceClasses(_groups.GetMasterGroup().Key.Id, true, false);

                    if (_classes.Count == 0)
                    {
						_classes.AddRange(refClasses.Classes);
                    }
                    // Sorting uses ClassObject's default comparer, so the placeholder's position
                    // follows from that comparison.
                    _classes.Sort();

                    // Classes marked skipAndHide are not shown. Others are matched by destination
                    // guid, then by name ignoring case; a name match stores that guid in the
                    // record and adds it to the store. A class can still end up compared against
                    // null.
                    foreach (ClassDocs11 cc in _masterGroup.Classes)
                    {
						if (cc.legacyClass != null && cc.legacyClass.import != SourceImport.skipAndHide)
						{
							ClassObject t = refClasses.Classes.Find(delegate(ClassObject ClassObject)
							{
								return ClassObject.Key.Guid == cc.legacyClass.destinationClassGUID;
							});
							if (cc.legacyClass.destinationClassGUID == Guid.Empty)
								t = co;
							if (t == null) // для создания глобальных документов
							{
								t = refClasses.Classes.Find(delegate(ClassObject ClassObject)
								{
									return ClassObject.Name.ToLower() == cc.s_Name.ToLower();
								});
								if (t != null)
								{
									cc.legacyClass.destinationClassGUID = t.Key.Guid;
									_legacyGroups.legacyClasses.Add(cc.legacyClass);
								}
							}
							CompareClasses.Add(new CompareClass(cc, t));
						}
                    }

                }
                _prepared = true;
            }
            return _prepared;
        }

        /// <summary>
        /// Writes the changed comparison choices back into the legacy store. A changed class takes
        /// the group of its chosen class, or the master group when none is chosen; a changed
        /// parameter takes a group only when its record has none yet, falling back to the master
        /// group when its chosen group is missing.
        /// </summary>
        public void Save()
        {
            foreach(CompareClass cc in CompareClasses)
            {
                if (cc.Changed)
                {
                    LegacyClasses.LegacyClass lcl = cc.OldClass.legacyClass;
                    ParameterGroup pg;
                    if (cc.NewClass == null)
                        pg = _groups.GetMasterGroup();
                    else
                        pg = _groups.Find(cc.NewClass.GroupId);
                    if (pg != null)
                    {
                        lcl.destinaitionGroupGUID = pg.Key.Guid;
                        _legacyGroups.legacyClasses.InsertOrUpdate(lcl);
                    }
                }
            }

            foreach(CompareParameter cp in CompareParameters)
            {
                if (cp.Changed)
                {
                    LegacyParameters.LegacyParameter lp = cp.OldParameter.legacyParameter;

                    ParameterGroup pg;
                    if (cp.NewParameter == null)
                        pg = _groups.GetMasterGroup();
                    else
                        pg = _groups.Find(cp.NewParameter.GroupId);
                    if (pg == null)
                        pg = _groups.GetMasterGroup();
                    if (pg != null)
                    {
						if (lp.destinaitionGroupGUID == Guid.Empty)
							lp.destinaitionGroupGUID = pg.Key.Guid;
                        _legacyGroups.legacyParameters.InsertOrUpdate(lp);
                    }
                }
            }
        }
    }
}
