/*
 * Builds a bill-of-materials report for a CAD document. GetSchema widens a selection-based content
 * type to its all-objects form and lays out three tables: the master table, a BomSections lookup
 * table, and a Versions table joined to the master by two relations. From the filled data set,
 * rows are grouped by designation and name with one quantity slot per version. They are then
 * written into the BOM object as records whose version number is 0 when the quantity is identical
 * in every version, or the 1-based index of the row's version otherwise. Columns are routed into
 * standard or user fields through marks kept in their extended properties, and section paths are
 * resolved against BomSections with a per-run cache. A document with a "$i_00" fragment variable
 * is treated as form B, where one record per item carries a quantity field for each version, and
 * title-block variables are filled from the selected row, the author and the page counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

using SelroLia;
using SelroLia.Model;
using SelroLia.Model.WPF.Graphics2D;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model2D.Resources;
using SelroLia.DOCs.Model.Macros.Common;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.Bom.Versions;
using SelroLia.Reporting.Bom.Resources;
using SelroLia.Reporting;

using SelroLia.Reporting.Utils;
using SelroLia.DOCsFilePreview;
using MacrosTexts = SelroLia.DOCs.Resources.Strings.Texts;
using BomObject = SelroLia.Model.Model2D.BOMObject;
using SelroLia.Model.Document2D;
using SelroLia.Model.Model2D.Base;

namespace SelroLia.Reporting.CAD
{
    /// <summary>
    /// Process reads the columns, marks and relations that GetSchema creates, so the schema must be
    /// built first; the fields below carry state between those calls.
    /// </summary>
    public class LegacyBomGenerator : DataSetReportGenerator
    {
        #region Поля и константы

        /// <summary>
        /// Set by GetSchema when a selected-content type was widened; Process and GroupVersions
        /// then drop rows whose s_Selected column is true.
        /// </summary>
        private Boolean _skipSelected = false;

        /// <summary>
        /// Holds -1 until GetSchema stores the caller's content type; GetVersionsSchema writes it
        /// onto the Versions relation, so it must be saved before that call.
        /// </summary>
        private ReportContentType _originalReportContentType = (ReportContentType)(-1);

        /// <summary>
        /// Stays null until StandardFields is first read and builds the array.
        /// </summary>
        private StandardField[] _standardFields = null;

        /// <summary>
        /// Cache from a section path to its section code for FindBomSection; cleared at the start
        /// of each Process run, and misses are cached as 0 too.
        /// </summary>
        Dictionary<String, UInt32> _bomSections = new Dictionary<String, UInt32>();

        /// <summary>
        /// Master-table column names: GetMasterSchema adds each one, and Process reads them per
        /// row.
        /// </summary>
        private const String _includeParameter = "c2fd9563-b002-4463-a466-ef5bca9e0c48";
        private const String _objectQuantityParameter = "4df97cb4-ad87-4272-94a9-be0a2a8b9810";
        private const String _relationQuantityParameter = "3f5fc6c8-d1bf-4c3d-b7ff-f3e636603818";
        private const String _position = "ab34ef56-6c68-4e23-a532-dead399b2f2e";
        private const String _manualPosition = "205b60d4-747a-4b7e-8b90-b743692a9d5a";
        /// <summary>
        /// Extended-property key on master columns; its value is the BomObject.StandardField the
        /// column fills.
        /// </summary>
        private const String _standardFieldMark = "SelroLiaCADBomStandardField";

        // Раздел спецификации
        private const String _bomSectionsReference = "80bf50ce-c4f8-4e15-8f54-254174d2b4eb";
        /// <summary>
        /// Column names of the BomSections table that FindBomSection filters on and reads the code
        /// from.
        /// </summary>
        private const String _sectionNameParameter = "f769bbbe-9b88-4224-a2c5-2a55d0b9570f";
        private const String _sectionCodeParameter = "bb292c4a-ae05-4c71-9c48-bfa3ed0dbded";

        // Версии состава по обозначению
        private const String _nomenclatureBaseVersionLink = "~dd112a77-29b1-4914-802a-0ece94346ea0";
        private const String _nomenclatureVersionParameter = "0bf50eb0-42ab-410d-a9d5-b335d9c60e47";
        /// <summary>
        /// Extended-property key whose value is the name of the user field the column is written
        /// to.
        /// </summary>
        private const String _userFieldMark = "SelroLiaCADBomUserField";
        private const String _nomenclatureDenotationParameter = "ae35e329-15b4-4281-ad2b-0e8659ad2bfb";
        private const String _nomenclatureLetterParameter = "07e8794b-37fc-4b9a-8072-da8bdbcb62c0";
        /// <summary>
        /// Used both as the versions table name and as the name of the relation that makes a
        /// version row the parent of master rows.
        /// </summary>
        private const String _versionsName = "Versions";

        #endregion

        /// <summary>
        /// Получает схему формировки отчета.
        /// </summary>
        /// <param name="masterTable">Таблица, содержащая данные согласно основным условиям выборки.</param>
        /// <param name="context">Контекст формирования.</param>
        public override void GetSchema(DataTable masterTable, IReportGenerationContext context)
        {
            // Инициализация SelroLia.API состояние после вызова которой доступна приложение SelroLia.Cad (Compass)
            APILoader.Initialize(true, false, true);

            // Saved before the switch below may overwrite context.ContentType.
            _originalReportContentType = context.ContentType;
            // Each selected-content type is widened to its all-content counterpart so the data set
            // holds the whole set, and _skipSelected tells later passes to drop the rows carrying
            // the selection flag; any other content type passes through unchanged.
            switch (context.ContentType)
            {
                case ReportContentType.SelectedObjects:
                    context.ContentType = ReportContentType.AllObjects;
                    _skipSelected = true;
                    break;
                case ReportContentType.SelectedStructures:
                    context.ContentType = ReportContentType.AllStructures;
                    _skipSelected = true;
                    break;
                case ReportContentType.SelectedRelations:
                    context.ContentType = ReportContentType.AllRelations;
                    _skipSelected = true;
                    break;
            }
            GetMasterSchema(masterTable);
            GetBomSectionsSchema(masterTable);
            GetVersionsSchema(masterTable);
        }

        /// <summary>
        /// Writes BOM records into bomObject. GroupVersions first gathers each item's quantity in
        /// every version; the rows are then walked again with the same filters, choosing per item
        /// between one shared record (version 0) and one record per version. versions is the sorted
        /// list that contains baseVersion. In form B the per-version quantities become user fields
        /// instead.
        /// </summary>
        private void Process(DataTable dataTable, BomObject bomObject, Version baseVersion, List<Version> versions)
        {
            // Section codes are cached only for this run, since they come from this data set's
            // BomSections table.
            _bomSections.Clear();

            var versionsInfo = GroupVersions(dataTable, baseVersion, versions);

            Boolean isFormB = IsFormB(bomObject.Document);

            // In form B, versions appear as quantity fields, so the BOM object gets no version
            // list; otherwise version IDs 1..n match the indices computed below.
            if (!isFormB)
            {
                SetVersions(bomObject, versions);
            }

            foreach (DataRow row in dataTable.Rows)
            {
                // These two filters must match GroupVersions exactly, because versionsInfo[key]
                // below throws for a key that was never grouped.
                if (!(Boolean)row[_includeParameter])
                {
                    continue;
                }

                if (_skipSelected && (Boolean)row["s_Selected"])
                {
                    continue;
                }

                var key = GetVersionKey(row);

                // Processed turns true once a version-0 record for this key is written, so later
                // rows of the same item are skipped.
                var info = versionsInfo[key];
                if (info.Processed)
                {
                    continue;
                }

                // A row with no parent version row is taken as the base version, since GetVersion
                // then returns baseVersion.
                DataRow versionRow = row.GetParentRow(_versionsName);
                Version version = GetVersion(versionRow, baseVersion);
                // SetVersions gives IDs starting at 1, so index k in versions becomes record
                // version k+1, leaving 0 for records shared by all versions. Example: with
                // versions [A, B], a row in B gets 2.
                int versionIndex = versions.FindIndex(v => v.FullDesignation == version.FullDesignation) + 1;
                // Form B writes one record per item holding every version's quantity. A non-base
                // row is skipped when the item also exists in the base version, whose row writes
                // the record; an item missing from the base version is written from the first row
                // seen. The base index is looked up because the sort in GetVersions may not leave
                // the base first.
                if (isFormB)
                {
                    if (version.FullDesignation != baseVersion.FullDesignation)
                    {
                        if (info.Quantity[versions.FindIndex(v => v.FullDesignation == baseVersion.FullDesignation)] > Double.MinValue)
                        {
                            continue;
                        }
                    }
                    versionIndex = 0;
                }
                else if (info.Quantity.All(q => q == info.Quantity[0]))
                {
                    // Reached when every slot holds the same quantity, e.g. [2, 2]: only the
                    // base-version row writes a single record with version 0. An item missing from
                    // some version holds Double.MinValue there, so [2, MinValue] fails the test
                    // and each row writes its own versioned record.
                    if (version.FullDesignation != baseVersion.FullDesignation)
                    {
                        continue;
                    }
                    versionIndex = 0;
                }

                // Versioned records leave Processed false so the item's rows for other versions
                // are still written.
                info.Processed = versionIndex == 0;

                // Each row's record is filled between this AddRecord and the UpdateRecord call at
                // the end of the loop body.
                bomObject.AddRecord();
                bomObject.RecordVersion = (UInt32)versionIndex;

                // ManualPosition is always added to the record's flags. When the row asks for
                // manual positioning and holds an Int32 position, a positive value adds Before and
                // is stored as AttachPosition; zero or a negative value adds After with no
                // position text. Example: position 5 gives ManualPosition|Before and
                // AttachPosition "5".
                UInt32 flags = bomObject.RecordFlags | (UInt32)BomObject.RecordFlag.ManualPosition;
                if ((Boolean)row[_manualPosition] && (row[_position] is Int32))
                {
                    Int32 position = (Int32)row[_position];
                    flags |= position > 0
                        ? (UInt32)BomObject.RecordFlag.Before
                        : (UInt32)BomObject.RecordFlag.After;
                    if (position > 0)
                    {
                        bomObject.UpdateStandardFieldValue(BomObject.StandardField.AttachPosition, position.ToString());
                    }
                }
                bomObject.RecordFlags = flags;

                // Columns are routed by the marks GetMasterSchema set. Standard-field columns go
                // to their standard field, except BomSection, whose text is turned into a group
                // code. User-field columns go to the user field named by the mark, and unmarked
                // columns are ignored.
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    var systemParameter = dataColumn.ExtendedProperties[_standardFieldMark];
                    if (systemParameter != null)
                    {
                        var field = (BomObject.StandardField)systemParameter;
                        if (field != BomObject.StandardField.BomSection)
                        {
                            bomObject.UpdateStandardFieldValue(field, row[dataColumn].ToString());
                        }
                        else
                        {
                            bomObject.RecordGroup = FindBomSection(dataTable.DataSet, row[dataColumn].ToString());
                        }
                    }
                    else if (dataColumn.ExtendedProperties[_userFieldMark] != null)
                    {
                        String name = dataColumn.ExtendedProperties[_userFieldMark].ToString();
                        bomObject.UpdateUserFieldValue(name, row[dataColumn].ToString());
                    }
                }
                // One user field per version slot is written, named by Texts.VersionFieldName with
                // the slot index. A Double.MinValue slot (item absent there) stays empty, a
                // positive quantity is written as the number, and zero or less becomes X. Example:
                // [2, MinValue, 0] gives "2", "", "X".
                if (isFormB)
                {
                    for (int i = 0; i < info.Quantity.Length; i++)
                    {
                        double q = info.Quantity[i];
                        String value = String.Empty;
                        if (q > Double.MinValue)
                        {
                            value = q > 0 ? info.Quantity[i].ToString() : "X";
                        }
                        bomObject.UpdateUserFieldValue(String.Format(Texts.VersionFieldName, i), value);
                    }
                }
                else
                {
                    // Outside form B, a zero product is written as an empty quantity.
                    double q = GetQuantity(row);
                    bomObject.UpdateStandardFieldValue(BomObject.StandardField.Quantity, q == 0 ? String.Empty : q.ToString());
                }
                bomObject.UpdateRecord();

            }
        }

        /// <summary>
        /// Multiplies the object quantity by the relation quantity, treating an object quantity of
        /// 0 as 1. Example: object 0 and relation 3 give 3; object 2 and relation 3 give 6. Both
        /// columns are Double with a default of 1 from GetMasterSchema.
        /// </summary>
        private static double GetQuantity(DataRow row)
        {
            double objectQuantity = (double)row[_objectQuantityParameter];
            if (objectQuantity == 0)
            {
                objectQuantity = 1;
            }
            double relationQuantity = (double)row[_relationQuantityParameter];
            return objectQuantity * relationQuantity;
        }

        #region Обработка данных отчета

        /// <summary>
        /// Built once on first access. NameStandardField and DesignationStandardField read entries
        /// 0 and 1, so inserting or reordering entries changes what they return.
        /// </summary>
        private StandardField[] StandardFields
        {
            get
            {
                if (_standardFields == null)
                {
                    _standardFields = new StandardField[]
                    {
                        new StandardField{ Field = BomObject.StandardField.Name, Parameter = "45e0d244-55f3-4091-869c-fcf0bb643765", ConvertGostValue = true },
                        new StandardField{ Field = BomObject.StandardField.Designation, Parameter = _nomenclatureDenotationParameter },
                        new StandardField{ Field = BomObject.StandardField.Format, Parameter = "31595a21-c0d2-4a94-9459-243f57196c40" },
                        new StandardField{ Field = BomObject.StandardField.Zone, Parameter = "42a5dd37-e537-46ab-88d2-97060ca46c1c" },
                        new StandardField{ Field = BomObject.StandardField.Code, Parameter = "a3d509de-a28f-4719-936b-fb2da0ca72ce", IsParentRelation = true },
                        new StandardField{ Field = BomObject.StandardField.OriginalFile, Parameter = "1367dda9-7850-4c15-b123-636ab692034c", IsParentRelation = true },
                        new StandardField{ Field = BomObject.StandardField.BomSection, Parameter = "7e2425f7-15ea-4921-be03-b60db93fbe28", IsParentRelation = true },
                        new StandardField{ Field = BomObject.StandardField.Vendor, Parameter = "ee3cbb2b-3c92-4fef-85e9-d5bc3c9ce206" },
                    };
                }
                return _standardFields;
            }
        }

        private StandardField NameStandardField
        {
            get { return StandardFields[0]; }
        }

        private StandardField DesignationStandardField
        {
            get { return StandardFields[1]; }
        }

        /// <summary>
        /// Adds one string column per standard field, marked with its enum so Process can route it
        /// and defaulting to empty. Then adds the version, quantity, include, position and letter
        /// columns with typed defaults. Columns flagged IsParentRelation carry
        /// ReportColumnType.ParentRelation.
        /// </summary>
        private void GetMasterSchema(DataTable masterTable)
        {
            DataColumn column;
            foreach (StandardField field in StandardFields)
            {
                column = masterTable.Columns.Add(field.Parameter);
                column.ExtendedProperties[_standardFieldMark] = field.Field;
                if (field.IsParentRelation)
                {
                    column.ExtendedProperties["ReportColumnType"] = ReportColumnType.ParentRelation;
                }
                if (field.ConvertGostValue)
                {
                    column.ExtendedProperties["CovertGostValueToCadNonBreakingSpecialChars"] = true;
                }
                column.DefaultValue = String.Empty;
            }

            masterTable.Columns.Add(_nomenclatureVersionParameter);

            // Quantity defaults of 1 keep GetQuantity's product at 1 for rows without values, and
            // include defaults to true so rows are kept unless marked otherwise.
            column = masterTable.Columns.Add(_objectQuantityParameter, typeof(Double));
            column.DefaultValue = 1;
            column = masterTable.Columns.Add(_relationQuantityParameter, typeof(Double));
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.ParentRelation;
            column.DefaultValue = 1;
            column = masterTable.Columns.Add(_includeParameter, typeof(Boolean));
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.ParentRelation;
            column.DefaultValue = true;
            column = masterTable.Columns.Add(_position, typeof(Int32));
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.ParentRelation;
            column.DefaultValue = 0;
            column = masterTable.Columns.Add(_manualPosition, typeof(Boolean));
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.ParentRelation;
            column.DefaultValue = false;

            column = masterTable.Columns.Add(_nomenclatureLetterParameter, typeof(String));
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.Object;
            column.ExtendedProperties["Format"] = "Value";
            column.DefaultValue = "";
            // The column name is the designation parameter text with a '^' prefix; its user-field
            // mark makes Process write it to the field named MacrosTexts.ParentDenotation.
            column = masterTable.Columns.Add("^ae35e329-15b4-4281-ad2b-0e8659ad2bfb", typeof(String));
            column.ExtendedProperties[_userFieldMark] = MacrosTexts.ParentDenotation;
            column.ExtendedProperties["ReportColumnType"] = ReportColumnType.Structure;
            column.ExtendedProperties["CovertGostValueToCadNonBreakingSpecialChars"] = true;
            column.DefaultValue = "";
        }

        /// <summary>
        /// Creates the Versions table and two relations. The first, named by
        /// _nomenclatureBaseVersionLink, links a master row's key to the nullable BaseVersion key
        /// in Versions, so GetVersions can list a row's versions with GetChildRows. The second,
        /// named _versionsName, links the Versions key to a nullable Version key added to the
        /// master table, so each master row reaches its version with GetParentRow.
        /// </summary>
        private void GetVersionsSchema(DataTable masterTable)
        {
            DataTable versionsTable = masterTable.DataSet.Tables.Add(_versionsName);

            DataColumn parentKeyColumn = GetPrimaryKeyColumn(masterTable);
            DataColumn childKeyColumn = new DataColumn(SpecialFields.FormatForeignKey("BaseVersion"), typeof(Int32));
            childKeyColumn.AllowDBNull = true;
            childKeyColumn.DefaultValue = null;
            versionsTable.Columns.Add(childKeyColumn);

            DataRelation relation;
            relation = masterTable.DataSet.Relations.Add(_nomenclatureBaseVersionLink, parentKeyColumn, childKeyColumn);
            relation.ExtendedProperties["SingleObject"] = false;
            relation.ExtendedProperties["OnlyForSelectedObjects"] = true;

            // These are the designation and version columns that GetVersion reads from a version
            // row.
            versionsTable.Columns.Add(DesignationStandardField.Parameter);
            versionsTable.Columns.Add(_nomenclatureVersionParameter);

            childKeyColumn = new DataColumn(SpecialFields.FormatForeignKey("Version"), typeof(Int32));
            childKeyColumn.AllowDBNull = true;
            childKeyColumn.DefaultValue = null;
            masterTable.Columns.Add(childKeyColumn);

            parentKeyColumn = GetPrimaryKeyColumn(versionsTable);
            relation = masterTable.DataSet.Relations.Add(_versionsName, parentKeyColumn, childKeyColumn);
            relation.ExtendedProperties["ContentType"] = _originalReportContentType;
            relation.ExtendedProperties["OnlyForSelectedObjects"] = true;
        }

        /// <summary>
        /// Takes the selected row as the base version, adds its child rows through the base-version
        /// link, then sorts by FullDesignation. The returned list defines the slot indices used by
        /// GroupVersions and Process, so the base need not be at index 0.
        /// </summary>
        private List<Version> GetVersions(DataTable dataTable, out Version baseVersion)
        {
            List<Version> versions = new List<Version>(10);

            DataRow baseVersionRow = GetSelectedRow(dataTable);
            baseVersion = GetVersion(baseVersionRow, null);
            versions.Add(baseVersion);

            foreach (DataRow versionRow in baseVersionRow.GetChildRows(_nomenclatureBaseVersionLink))
            {
                versions.Add(GetVersion(versionRow, null));
            }

            versions.Sort();
            return versions;
        }

        /// <summary>
        /// Registers one BOM version per entry with ID i+1 and Order i, so record versions from
        /// Process (index+1) point at these IDs and 0 stays free for shared records. Example:
        /// sorted [A, B] gives A ID 1 order 0, B ID 2 order 1.
        /// </summary>
        private static void SetVersions(BomObject bomObject, List<Version> versions)
        {
            BomObject.Version[] bomVersions = new BomObject.Version[versions.Count];
            for (int i = 0; i < versions.Count; i++)
            {
                bomVersions[i].ID = (UInt32)(i + 1);
                bomVersions[i].Name = versions[i].FullDesignation;
                bomVersions[i].Order = (UInt32)i;
            }
            bomObject.SetVersions(bomVersions);
        }

        /// <summary>
        /// Gives each item, keyed by designation and name, one VersionInfo with a slot per entry in
        /// versions, all starting at Double.MinValue to mean absent. Rows are filtered as in
        /// Process. When two rows of one item fall in the same version, the later quantity
        /// overwrites the earlier. Example: versions [A, B], item only in A with quantity 2 gives
        /// [2, MinValue].
        /// </summary>
        private SortedDictionary<VersionKey, VersionInfo> GroupVersions(DataTable dataTable, Version baseVersion, List<Version> versions)
        {
            SortedDictionary<VersionKey, VersionInfo> versionsInfo = new SortedDictionary<VersionKey, VersionInfo>();
            foreach (DataRow row in dataTable.Rows)
            {
                if (!(Boolean)row[_includeParameter])
                {
                    continue;
                }

                if (_skipSelected && (Boolean)row["s_Selected"])
                {
                    continue;
                }

                // Rows with no parent version row count as the base version.
                DataRow versionRow = row.GetParentRow(_versionsName);
                Version version = GetVersion(versionRow, baseVersion);
                int versionIndex = versions.FindIndex(v => v.FullDesignation == version.FullDesignation);

                VersionKey key = GetVersionKey(row);
                VersionInfo info;
                if (!versionsInfo.TryGetValue(key, out info))
                {
                    versionsInfo.Add(key, info = new VersionInfo(versions.Count));
                }

                double q = GetQuantity(row);
                info.Quantity[versionIndex] = q;
            }
            return versionsInfo;
        }

        /// <summary>
        /// Returns baseVersion unchanged when versionRow is null; otherwise returns a new Version
        /// filled from the row's designation and version columns, where DBNull becomes an empty
        /// string through ToString.
        /// </summary>
        private Version GetVersion(DataRow versionRow, Version baseVersion)
        {
            Version version = baseVersion;
            if (versionRow != null)
            {
                version = new Version();
                version.FullDesignation = versionRow[DesignationStandardField.Parameter].ToString();
                version.VersionDesignation = versionRow[_nomenclatureVersionParameter].ToString();
            }
            return version;
        }

        /// <summary>
        /// Rows with equal name and designation text share one key, so they share one VersionInfo.
        /// </summary>
        private VersionKey GetVersionKey(DataRow row)
        {
            return new VersionKey
            {
                Name = row[NameStandardField.Parameter].ToString(),
                Designation = row[DesignationStandardField.Parameter].ToString()
            };
        }

        /// <summary>
        /// Adds the BomSections table with name and code columns, tagged through its
        /// AdditionalTable extended property with the section reference.
        /// </summary>
        private void GetBomSectionsSchema(DataTable masterTable)
        {
            DataTable bomSectionTabel = masterTable.DataSet.Tables.Add("BomSections");
            bomSectionTabel.ExtendedProperties.Add("AdditionalTable", _bomSectionsReference);

            bomSectionTabel.Columns.Add(_sectionNameParameter);
            bomSectionTabel.Columns.Add(_sectionCodeParameter);
        }

        /// <summary>
        /// Walks a slash-separated path level by level: segment i must match a row of level i+1
        /// and, after the first level, have the previous match's s_PK as its s_ParentID. Any
        /// unmatched segment makes the result 0. Example: "A/B" finds level-1 row A, then the
        /// level-2 row B under A, and returns B's code.
        /// </summary>
        private UInt32 FindBomSection(DataSet dataSet, String sectionName)
        {
            UInt32 result;
            if (_bomSections.TryGetValue(sectionName, out result))
            {
                return result;
            }
            DataTable bomSectionTabel = dataSet.Tables["BomSections"];
            String[] names = sectionName.Split(new Char[] { '/' });
            DataRow section = null;
            for (int i = 0; i < names.Length; i++)
            {
                // Single quotes in a segment are doubled so the DataTable.Select filter string
                // stays well formed.
                String cmd = String.Format("[{0}] = '{1}' AND {2} = '{3}'",
                    _sectionNameParameter, names[i].Replace("'", "''"),
                    "s_Level", i + 1);
                if (section != null)
                {
                    cmd += String.Format(" AND {0} = '{1}'",
                        "s_ParentID", section["s_PK"]);
                }

                DataRow[] rows = bomSectionTabel.Select(cmd);
                if (rows.Length == 0)
                {
                    section = null;
                    break;
                }
                // When several rows match, the first one is taken.
                section = rows[0];
            }

            result = section == null
                ? 0
                : Convert.ToUInt32(section[_sectionCodeParameter]);

            _bomSections.Add(sectionName, result);
            return result;
        }

        /// <summary>
        /// True when any fragment has a variable named "$i_00", the first of the per-version
        /// variables that UpdateFragmentVariables fills.
        /// </summary>
        private Boolean IsFormB(Document document)
        {
            foreach (Fragment fragment in document.SafeGetFragments())
            {
                foreach (FragmentVariableValue val in fragment.SafeGetVariables())
                {
                    if (val.Name == "$i_00")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Document-level $Обозначение and $Наименование are set only when the value is non-empty.
        /// Fragment variables are handled page by page so sheet numbers follow the order of paper
        /// pages; non-paper pages are neither numbered nor counted.
        /// </summary>
        private void UpdateFragmentVariables(Document document, IReportGenerationContext context, DataTable dataTable, List<Version> versions)
        {
            DataRow selectedRow = GetSelectedRow(dataTable);
            String name = selectedRow[NameStandardField.Parameter].ToString();
            String designation = selectedRow[DesignationStandardField.Parameter].ToString();
            String letter = selectedRow[_nomenclatureLetterParameter].ToString();
            String author = context.AuthorInfo.AuthorLastName;

            foreach (Variable variable in document.SafeGetVariables())
            {
                // Обрабатываем переменные уровня документа
                String value = String.Empty;
                switch (variable.Name)
                {
                    case "$Обозначение":
                        value = designation;
                        break;
                    case "$Наименование":
                        value = name;
                        break;
                }
                if (!String.IsNullOrEmpty(value))
                {
                    VariableHelper.SetValue(variable, value);
                }
            }

            // Paper pages are counted first so $listov holds the total on every page while $list
            // holds the running number, e.g. 1 and 3 on the first of three paper pages.
            int pageCount = 0;
            int paperPageCount = 0;
            foreach (Page page in document.SafeGetPages())
            {
                if (page.PageType == PageType.Paper)
                {
                    paperPageCount++;
                }
            }
            foreach (Page page in document.SafeGetPages())
            {
                if (page.PageType != PageType.Paper)
                {
                    continue;
                }
                pageCount++;

                // Обрабатываем переменные уровня страниц
                foreach (Fragment fragment in document.SafeGetFragments())
                {
                    // Every fragment is scanned for each paper page, and only those placed on that
                    // page are handled.
                    if (fragment.Page != page)
                    {
                        continue;
                    }

                    foreach (FragmentVariableValue val in fragment.SafeGetVariables())
                    {
                        switch (val.Name)
                        {
                            case "$razrab":
                                val.TextValue = author;
                                break;
                            case "$oboznach":
                            case "$Обозначение":
                                val.TextValue = designation;
                                break;
                            case "$naimen1":
                            case "$Наименование":
                                val.TextValue = name;
                                break;
                            case "$list":
                                val.TextValue = pageCount.ToString();
                                break;
                            case "$listov":
                                val.TextValue = paperPageCount.ToString();
                                break;
                            case "$lit1":
                                val.TextValue = letter;
                                break;
                            default:
                                Int32 versionIndex;
                                // Matches five-character names starting with "$i_0", so the last
                                // character is the version index and only 0 to 9 are reachable;
                                // the index must also lie within versions. Example: "$i_02" takes
                                // versions[2].VersionDesignation.
                                if (val.Name.Length == 5 && val.Name.StartsWith("$i_0")
                                    && Int32.TryParse(val.Name.Substring(4), out versionIndex) && versionIndex >= 0 && versionIndex < versions.Count)
                                {
                                    val.TextValue = versions[versionIndex].VersionDesignation;
                                }
                                break;
                        }
                    }
                }
            }
        }

        #endregion Обработка данных отчета

        /// <summary>
        /// Ordered by FullDesignation with String.Compare, where a null argument sorts before this
        /// instance.
        /// </summary>
        private class Version : IComparable<Version>
        {
            public String FullDesignation { get; set; }
            public String VersionDesignation { get; set; }

            public int CompareTo(Version other) => String.Compare(FullDesignation, other?.FullDesignation);
        }

        /// <summary>
        /// Orders by designation, then by name; the SortedDictionary in GroupVersions treats a
        /// comparison result of 0 as the same key.
        /// </summary>
        private class VersionKey : IComparable<VersionKey>
        {
            public String Name;
            public String Designation;

            public int CompareTo(VersionKey other)
            {
                int result = Designation.CompareTo(other.Designation);
                if (result != 0)
                {
                    return result;
                }
                return Name.CompareTo(other.Name);
            }
        }

        /// <summary>
        /// Quantity has one slot per version, set to Double.MinValue to mean the item is absent
        /// there; Processed marks that a shared record was written.
        /// </summary>
        private class VersionInfo
        {
            public double[] Quantity;

            public Boolean Processed;

            public VersionInfo(Int32 count)
            {
                Quantity = new double[count];
                for (int i = 0; i < Quantity.Length; i++)
                {
                    Quantity[i] = Double.MinValue;
                }
            }
        }

        /// <summary>
        /// Maps a BOM standard field to the master column named by Parameter; IsParentRelation and
        /// ConvertGostValue become extended properties on that column in GetMasterSchema.
        /// </summary>
        private struct StandardField
        {
            public BomObject.StandardField Field;
            public string Parameter;
            public Boolean IsParentRelation;
            public bool ConvertGostValue;
        }
    }
}
