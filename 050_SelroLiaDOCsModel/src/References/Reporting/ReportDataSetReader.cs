/*
 * Fills the tables of a report DataSet from reference objects. FillDataSet first checks and adds
 * the key and selection columns, then fills any standalone lookup tables, then preloads the
 * parameters and links the columns will read, and last writes rows according to the context's
 * content type. Each object becomes one row through UpdateObjectRow, which fills every column by
 * its ReportColumnType. It then calls FillRelations, which adds child rows for linked objects,
 * signatures and resource intervals, and may start FillDataSet again for nested tables. Column
 * behaviour is driven by ExtendedProperties keys on tables, columns and relations, such as
 * "ReportColumnType", "Format", "SingleObject" or "ContentType". Macro columns are compiled once
 * per column and cached until Dispose, and the shared macro context is pointed at each object
 * before its macros run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Reporting;

using SelroLiaParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.References.Reporting
{
	using Resources = SelroLia.DOCs.Resources;
    /// <summary>
    /// Holds per-run state only: the generation context given at construction and the per-column
    /// macro cache, which Dispose releases.
    /// </summary>
    internal class ReportDataSetReader : IReportDataSetReader, IDisposable
    {
        private readonly ReportGenerationContext _context;
        /// <summary>
        /// Compared with a reference's parameter group Guid in FillResources; objects of this
        /// reference get resource rows for themselves over a period configured on the child table.
        /// </summary>
        private readonly Guid _resourcesReferenceGuid = new Guid("fe80ab68-01e1-4a95-96cf-602ec877ff19");
        /// <summary>
        /// Objects of the reference whose group has this Guid get resource rows for every resource
        /// the project uses, over the project's own period.
        /// </summary>
        private readonly Guid _projectsReferenceGuid = new Guid("86ef25d4-f431-4607-be15-f52b551022ff");

        /// <summary>
        /// Cache of compiled macros keyed by column instance, filled lazily by
        /// GetReportMacroByColumn and emptied by Dispose; the same formula on two columns is
        /// compiled twice.
        /// </summary>
        private Dictionary<DataColumn, ReportMacro.ReportMacro> _macrosMap;

        internal ReportDataSetReader(ReportGenerationContext context)
        {
            _context = context;
            _macrosMap = new Dictionary<DataColumn, ReportMacro.ReportMacro>();
        }

        /// <summary>
        /// Key columns must exist before any row is created, because CreateReferenceObjectRow
        /// writes s_Guid, s_ObjectId and s_ReferenceId. Relations are preloaded in bulk, per
        /// reference, before any row is built.
        /// </summary>
        public void FillDataSet(DataTable masterTable)
        {
            ValidateKeyColumns(masterTable.DataSet);
            ValidateSelectedColumn(masterTable);

            FillAdditionalTables(masterTable.DataSet);

            // Which objects get their relations preloaded follows which rows will be written: the
            // self-children modes also need the direct children of the top objects.
            var topObjects = _context.Objects.Select(o => o.ReferenceObject);
            IEnumerable<ReferenceObject> objectsToLoadRelations;
            switch (_context.ContentType)
            {
                case ReportContentType.SimpleWithSelfChildren:
                    // SimpleWithSelfChildren writes rows for both the top objects and their
                    // children, so both sets are loaded.
                    objectsToLoadRelations = _context.Reference.RecursiveLoad(topObjects, RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel).Union(topObjects);
                    break;
                case ReportContentType.TreeWithSelfChildren:
                    // TreeWithSelfChildren writes no row for the top objects themselves (fillRow
                    // is false below), so only their direct children are loaded.
                    objectsToLoadRelations = _context.Reference.RecursiveLoad(topObjects, RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
                    break;
                default:
                    objectsToLoadRelations = _context.Objects.Select(o => o.ReferenceObject);
                    break;
            }
            LoadObjectRelations(objectsToLoadRelations, masterTable);

            // Top-level call: the reference is the context's reference and addedRows is null, so
            // rows are not collected.
            FillDataSet(masterTable, _context.ContentType, _context.Reference, _context.Objects, null);
        }

        /// <summary>
        /// Wraps one object and its hierarchy link into a one-item list, so FillRelations can fill
        /// a nested table for a single linked object against that object's own reference.
        /// </summary>
        private void FillDataSet(DataTable masterTable, ReportContentType contentType, ReferenceObject obj, ComplexHierarchyLink link, List<DataRow> addedRows)
        {
            var objects = new List<ReferenceObjectWithLink>()
                {   new ReferenceObjectWithLink(obj, link)   };
            FillDataSet(masterTable, contentType, obj.Reference, objects, addedRows);
        }

        /// <summary>
        /// Dispatches on content type. Rows created here are appended to addedRows when it is not
        /// null, which lets FillRelations hang them under the row of the linked object afterwards.
        /// </summary>
        private void FillDataSet(DataTable masterTable, ReportContentType contentType, Reference reference, IList<ReferenceObjectWithLink> objects, List<DataRow> addedRows)
        {
            switch (contentType)
            {
                // Tree takes its rows from the whole reference rather than from the context's
                // objects, and no row gets the selected flag.
                case ReportContentType.Tree:
                    {
                        ValidateParentColumns(masterTable, reference);
                        // Without a content filter, every object listed by the reference is
                        // written. For Simple or Complex hierarchies, its whole subtree follows,
                        // recursively and with no depth limit.
                        if (_context.ContentFilter == null)
                        {
                            foreach (var referenceObject in reference.Objects)
                            {
                                var dataRow = UpdateObjectRow(masterTable, referenceObject, null, null, addedRows, null);

                                if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple ||
                                    reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
                                {
                                    FillObjectsTree(masterTable, referenceObject, null, dataRow, 1, 0, true, addedRows, null);
                                }
                            }
                        }
                        else
                        {
                            // With a filter, only the matching objects are written, as a flat list
                            // without children.
                            var objs = reference.Find(_context.ContentFilter);
                            foreach (var obj in objs)
                            {
                                UpdateObjectRow(masterTable, obj, null, null, addedRows, null);
                            }
                        }
                        break;
                    }
                // SimpleSelected uses only the first of the objects; First throws if the list is
                // empty.
                case ReportContentType.SimpleSelected:
                    {
                        // FillChildObjectsLevel on the table sets how many child levels to add.
                        // Parent columns are only required when children will be written.
                        var childLevel = GetMaxChildObjectsLevel(masterTable);
                        if (childLevel > 0)
                        {
                            ValidateParentColumns(masterTable, reference);
                        }
                        var item = objects.First();
                        // The row is marked selected. A null row means the content filter rejected
                        // the object, and then its children are skipped too.
                        var dataRow = UpdateObjectRow(masterTable, item.ReferenceObject, item.Link, true, addedRows, _context.ContentFilter);
                        if (dataRow != null && childLevel > 0)
                        {
                            FillObjectsTree(masterTable, item.ReferenceObject, item.Link, dataRow, 1, childLevel, false, addedRows, _context.ContentFilter);
                        }
                        break;
                    }
                // Same as SimpleSelected, but for every object in the list.
                case ReportContentType.SimpleBase:
                    {
                        var childLevel = GetMaxChildObjectsLevel(masterTable);
                        if (childLevel > 0)
                        {
                            ValidateParentColumns(masterTable, reference);
                        }
                        foreach (var item in objects)
                        {
                            var dataRow = UpdateObjectRow(masterTable, item.ReferenceObject, item.Link, true, addedRows, _context.ContentFilter);
                            if (dataRow != null && childLevel > 0)
                            {
                                FillObjectsTree(masterTable, item.ReferenceObject, item.Link, dataRow, 1, childLevel, false, addedRows, _context.ContentFilter);
                            }
                        }
                        break;
                    }
                case ReportContentType.SimpleWithChildren:
                case ReportContentType.TreeWithChildren:
                case ReportContentType.SimpleWithSelfChildren:
                case ReportContentType.TreeWithSelfChildren:
                    {
                        // fillRow decides whether the top objects get their own selected rows.
                        // fillSubObjects is passed as the recursive flag, so the WithChildren
                        // modes go to full depth, while the WithSelfChildren modes stop after one
                        // level when FillChildObjectsLevel is 0.
                        var fillRow = contentType == ReportContentType.SimpleWithChildren || contentType == ReportContentType.SimpleWithSelfChildren;
                        var fillSubObjects = contentType == ReportContentType.SimpleWithChildren || contentType == ReportContentType.TreeWithChildren;
                        ValidateParentColumns(masterTable, reference);
                        foreach (var item in objects)
                        {
                            // For the Tree variants dataRow stays null, so the level-1 children
                            // are written with no parent row.
                            var dataRow = fillRow ? UpdateObjectRow(masterTable, item.ReferenceObject, item.Link, true, addedRows, _context.ContentFilter) : null;
                            FillObjectsTree(masterTable, item.ReferenceObject, item.Link, dataRow, 1, GetMaxChildObjectsLevel(masterTable), fillSubObjects, addedRows, _context.ContentFilter);
                        }
                        break;
                    }
                // Flat modes collect all descendants into one dictionary first, so an object
                // reached twice is written once; the dictionary value is the selected flag.
                case ReportContentType.SimpleTree:
                case ReportContentType.SimpleChildren:
                    {
                        var fillCurrent = contentType == ReportContentType.SimpleTree;
                        var dict = new Dictionary<ReferenceObject, bool>();
                        foreach (var item in objects)
                        {
                            // Only SimpleTree writes the top objects, flagged true, and
                            // descendants are added as false. Example: with tops A and B where B
                            // is a child of A, A is added as true. B is then added as false while
                            // walking A, and stays false when its own turn comes because its key
                            // already exists.
                            if (fillCurrent && !dict.ContainsKey(item.ReferenceObject))
                            {
                                dict.Add(item.ReferenceObject, true);
                            }

                            FillObjectsList(dict, item.ReferenceObject);
                        }
                        // Rows are written without parent links; the dictionary only decides which
                        // objects appear and with which selected flag.
                        foreach (var item in dict)
                        {
                            UpdateObjectRow(masterTable, item.Key, null, item.Value, addedRows, _context.ContentFilter);
                        }
                        break;
                    }
                default:
                    // Any content type not listed above fails here.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Preloads in bulk, per reference, the parameters and links that the table's columns and
        /// child relations read, before any row is built.
        /// </summary>
        private void LoadObjectRelations(IEnumerable<ReferenceObject> objects, DataTable table)
        {
            foreach (var group in objects.GroupBy(o => o.Reference))
            {
                // Load settings are built from the first object of the group and the master
                // table's columns, so all objects of one reference share the same settings.
                var settings = GetLoadSettins(group.First(), table);
                // A second settings object gets only the parameters, without the nested relation
                // settings. It is used for RelationTree and for the extra-loading macro.
                var loadSettings = new LoadSettings(group.First().Reference.ParameterGroup);
                loadSettings.AddParameters(settings.Parameters);

                // Objects are processed in chunks of 1000. Each chunk first loads its relation
                // tree with no recursion, then loads the links described by the full settings.
                foreach (var chunk in group.SplitBySegments(1000))
                {
                    new Links.RelationTree(chunk).Load(loadSettings, RelationLoadSettings.RecursiveLoadDirection.NotLoad);
                    chunk[0].Reference.LoadLinks(chunk.ToList(), settings);
                }

                // The extra-loading macro runs once per reference group, after all of that group's
                // chunks are loaded.
                var list = new List<ReferenceObject>();
                list.AddRange(group.Select(ro => ro));
                RunMacroExtraLoading(list, loadSettings);
            }
        }

        /// <summary>
        /// Optional hook: MacroExtraLoading pairs a macro name with the source passed to it. An
        /// empty name or no objects skips it, and a name not found among the connection's macros is
        /// ignored.
        /// </summary>
        private void RunMacroExtraLoading(IList<ReferenceObject> objects, LoadSettings settings)
        {
            string macroName = _context.MacroExtraLoading.Item1;
            if (string.IsNullOrEmpty(macroName) || !(objects?.Any() == true)) return;

            ServerConnection connection = objects.First().Reference.Connection;

            var macro = connection.References.Macros.Find(macroName);
            if (macro != null)
            {
                string macroSource = _context.MacroExtraLoading.Item2;
                // Validation runs before the macro. The macro receives a read-only view of the
                // objects and the parameter-only load settings.
                Report.ValidateMacroExtraLoading(macro, macroSource, true);

                var context = new MacroContext(connection);
                macro.Run(context, macroSource, new object[] {new System.Collections.ObjectModel.ReadOnlyCollection<ReferenceObject>(objects), settings });
            }
        }

        /// <summary>
        /// Builds load settings for the object's reference, covering the columns of the table and,
        /// recursively, those of its child tables.
        /// </summary>
        private LoadSettings GetLoadSettins(ReferenceObject referenceObject, DataTable table)
        {
            var settings = new LoadSettings(referenceObject.Reference.ParameterGroup);
            AddChildRelations(settings, referenceObject.Reference.ParameterGroup, table);

            return settings;
        }

        /// <summary>
        /// Walks the table's child relations. Only plain object relations count: those without
        /// ContentType, whose child table is neither a signatures nor a resources table, that have
        /// a SingleObject property set and are not computed by a macro.
        /// </summary>
        private void AddChildRelations(LoadSettings settings, ParameterGroup masterGroup, DataTable table)
        {
            AddParameters(settings, masterGroup, table);

            foreach (DataRelation relation in table.ChildRelations)
            {
                if (relation.ExtendedProperties["ContentType"] == null && !relation.ChildTable.ExtendedProperties.GetBool("Signatures"))
                {
                    var singleObject = relation.ExtendedProperties.GetNullable<bool>("SingleObject");
                    if (singleObject != null && !relation.ExtendedProperties.GetBool("Macro") && !relation.ChildTable.ExtendedProperties.GetBool("Resources"))
                    {
                        var tag = relation.ExtendedProperties.GetString("Tag");
                        ReferencePath path;
                        // The path is the relation's Tag when set and its name otherwise; a path
                        // that does not parse is skipped.
                        if (ReferencePath.TryParse(string.IsNullOrEmpty(tag) ? relation.RelationName : tag.ToString(), masterGroup, out path))
                        {
                            // For a one-to-many group, the nested settings returned by
                            // AddToLoadSettings are filled from the child table. The group used is
                            // the group itself for table-style groups and its slave group
                            // otherwise.
                            if (path.CurrentItem is GroupPathItem groupItem && groupItem.IsOneToMany())
                            {
                                AddChildRelations(path.AddToLoadSettings(settings), groupItem.Group.IsTableOneToMany ? groupItem.Group : groupItem.Group.SlaveGroup, relation.ChildTable);
                            }
                            else
                            {
                                path.AddToLoadSettings(settings);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the settings every column path that names a plain object parameter:
        /// ReferenceObject columns that are neither global parameters nor special fields.
        /// </summary>
        private void AddParameters(LoadSettings settings, ParameterGroup masterGroup, DataTable table)
        {
            // A leading '^' on the column name is ignored. Names that do not parse as a path
            // against the group give null and are dropped below.
            var paths = from DataColumn column in table.Columns where column.ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType") == ReportColumnType.ReferenceObject && !column.ExtendedProperties.GetNullable<GlobalParameterType>("GlobalParameterType").HasValue && !SpecialFields.IsSpecial(column.ColumnName)
                        select ReferencePath.TryParse(column.ColumnName.TrimStart('^'), masterGroup, out var result) ? result : null;
            // Paths that pass through a linked object are left out.
            foreach (var path in paths.Where(o => o != null && !o.Any(i => i is LinkedObjectPathItem)))
            {
                path.AddToLoadSettings(settings);
            }
        }

        /// <summary>
        /// Complex hierarchies need the parent-link column in addition to the parent column.
        /// </summary>
        private void ValidateParentColumns(DataTable masterTable, Reference reference)
        {
            ValidateParentColumn(masterTable);
            if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                ValidateParentReferenceObjectColumn(masterTable);
            }
        }

        /// <summary>
        /// Reads the table's FillChildObjectsLevel property; 0 means no child levels in the
        /// SimpleSelected and SimpleBase modes.
        /// </summary>
        private int GetMaxChildObjectsLevel(DataTable masterTable)
        {
            return masterTable.ExtendedProperties.GetInt("FillChildObjectsLevel");
        }

        /// <summary>
        /// Tables marked with AdditionalTable hold the Guid text of a reference whose whole object
        /// list is written into them, independent of the report's objects. Text that is not a Guid
        /// makes the Guid constructor throw.
        /// </summary>
        private void FillAdditionalTables(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                var guidStr = table.ExtendedProperties.GetString("AdditionalTable");
                if (!string.IsNullOrEmpty(guidStr))
                {
                    var guid = new Guid(guidStr);
                    // The reference is found through ServerGateway.Connection, not through the
                    // context's reference.
                    var reference = ServerGateway.Connection.ReferenceCatalog.Find(guid).CreateReference();

                    ValidateParentColumns(table, reference);
                    foreach (var referenceObject in reference.Objects)
                    {
                        var dataRow = UpdateObjectRow(table, referenceObject, null, null, null, null);

                        // Only Simple hierarchies get subtrees here; rows are not collected and no
                        // content filter applies.
                        if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                        {
                            FillObjectsTree(table, referenceObject, null, dataRow, 1, 0, true, null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The returned column is discarded; the call is kept for what GetParentColumn checks on or
        /// does to the table.
        /// </summary>
        private void ValidateParentColumn(DataTable dataTable)
        {
            DataSetReportGenerator.GetParentColumn(dataTable);
        }

        private void ValidateParentReferenceObjectColumn(DataTable dataTable)
        {
            DataSetReportGenerator.GetParentReferenceObjectColumn(dataTable);
        }

        /// <summary>
        /// Every table gets s_Guid. Tables that hold objects, meaning neither signatures nor
        /// resources tables, also get s_ObjectId and s_ReferenceId. Existing columns are kept as
        /// they are, and the new ones refuse null.
        /// </summary>
        private void ValidateKeyColumns(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                DataSetReportGenerator.GetPrimaryKeyColumn(table);

                if (!table.Columns.Contains("s_Guid"))
                {
                    table.Columns.Add("s_Guid", typeof(Guid)).AllowDBNull = false;
                }
                if (!table.ExtendedProperties.GetBool("Signatures") && !table.ExtendedProperties.GetBool("Resources"))
                {
                    if (!table.Columns.Contains("s_ObjectId"))
                    {
                        table.Columns.Add("s_ObjectId", typeof(int)).AllowDBNull = false;
                    }
                    if (!table.Columns.Contains("s_ReferenceId"))
                    {
                        table.Columns.Add("s_ReferenceId", typeof(int)).AllowDBNull = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only the master table gets s_Selected. Its default false is what rows written without a
        /// selected flag end up with.
        /// </summary>
        private static void ValidateSelectedColumn(DataTable masterTable)
        {
            if (!masterTable.Columns.Contains("s_Selected"))
            {
                var col = masterTable.Columns.Add("s_Selected", typeof(bool));
                col.AllowDBNull = false;
                col.DefaultValue = false;
            }
        }

        /// <summary>
        /// Adds one child row per signature of the object, linked to parentRow. References whose
        /// group does not support signatures add none.
        /// </summary>
        private void FillSignatures(DataRelation relation, ReferenceObject obj, DataRow parentRow)
        {
            if (!obj.Reference.ParameterGroup.SupportsSignature)
            {
                return;
            }
            foreach (var signature in obj.Signatures)
            {
                var row = relation.ChildTable.NewRow();
                // Signature rows get a fresh Guid each time, so their s_Guid differs between runs.
                row["s_Guid"] = Guid.NewGuid();
                foreach (DataColumn column in relation.ChildTable.Columns)
                {
                    var type = column.ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType");
                    // Only columns named after a ReportSignatureParameter member, or marked as
                    // macro columns, are filled; others keep their defaults.
                    if (Enum.TryParse(column.ColumnName, out ReportSignatureParameter parameter) || type == ReportColumnType.Macro)
                    {
                        object value;
                        if (type == ReportColumnType.Macro)
                        {
                            // Signature macros get their own context carrying the object and the
                            // signature, not the shared macro context.
                            var context = new ReportMacro.ReportMacroContext(_context, obj, null, signature);
                            value = GetMacroValue(context, column);
                        }
                        else
                        {
                            value = GetSignatureValueByParameter(signature, parameter);
                        }
                        if (value != null)
                        {
                            var valueType = value.GetType();
                            // Values whose type does not fit the column are converted. A string
                            // column gets text using the column's Format when the value is
                            // formattable; any other column type goes through Convert.ChangeType.
                            // Example: a date in a string column with Format "d" becomes its short
                            // date text.
                            if (valueType != column.DataType && !column.DataType.IsAssignableFrom(valueType))
                            {
                                if (column.DataType == typeof(string))
                                {
                                    var format = column.ExtendedProperties.GetString("Format");
                                    if (string.IsNullOrEmpty(format) || !(value is IFormattable))
                                    {
                                        value = value.ToString();
                                    }
                                    else
                                    {
                                        value = ((IFormattable)value).ToString(format, null);
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        value = Convert.ChangeType(value, column.DataType);
                                    }
                                    catch
                                    {
                                        // A value that cannot be converted leaves this column at
                                        // its default, and the loop moves on to the next column.
                                        continue;
                                    }
                                }
                            }
                            row[column] = value;
                        }
                    }
                }
                row.SetParentRow(parentRow, relation);
                relation.ChildTable.Rows.Add(row);
            }

            // AcceptChanges marks every row of the child table as unchanged, not only the rows
            // added here.
            relation.ChildTable.AcceptChanges();
        }

        /// <summary>
        /// Maps one ReportSignatureParameter to a value read from the signature; members without a
        /// case give null.
        /// </summary>
        private static object GetSignatureValueByParameter(Signatures.Signature signature, ReportSignatureParameter parameter)
        {
            // The image is only available when the signer has a positive user id, the signature
            // has a date, and that user has a stored signature image.
            bool SignatureUserObjectHasImage(Signatures.Signature f) => f.UserId > 0 && f.SignatureDate != null && f.UserObject is Users.User g && g.Signature != null;

            var userObject = signature.UserObject;
            var user = userObject as Users.User;
            switch (parameter)
            {
                case ReportSignatureParameter.Type:
                    return signature.SignatureObjectType.Name;
                case ReportSignatureParameter.LastName:
                    // A signer that is not a Users.User falls back to FullName for both name
                    // fields.
                    return userObject != null ? (user == null ? userObject.FullName : user.LastName) : null;
                case ReportSignatureParameter.ShortName:
                    return userObject != null ? (user == null ? userObject.FullName : user.ShortName) : null;
                case ReportSignatureParameter.Date:
                    return signature.SignatureDate != null ? signature.SignatureDate.Value : (object)null;
                case ReportSignatureParameter.Resolution:
                    return signature.Resolution;
                case ReportSignatureParameter.SignatureImageBinnary:
                    return SignatureUserObjectHasImage(signature) ? user.Signature.GetByteArray() : null;
                case ReportSignatureParameter.Actual:
                {
                    // The Actual flag is written as the localized yes or no text, not as a bool.
                    return signature.Actual ? Resources.Strings.Texts.YesText : Resources.Strings.Texts.NoText;
                }
            }
            return null;
        }

        /// <summary>
        /// Resource rows come only from the two references whose group Guid matches the fields
        /// above; any other reference adds nothing.
        /// </summary>
        private void FillResources(DataRelation relation, ReferenceObject obj, DataRow parentRow)
        {
            if (obj.Reference.ParameterGroup.Guid == _resourcesReferenceGuid)
            {
                FillResourcesFromResource(relation, obj, parentRow);
            }
            else if (obj.Reference.ParameterGroup.Guid == _projectsReferenceGuid)
            {
                FillResourcesFromProject(relation, obj, parentRow);
            }
        }

        /// <summary>
        /// The child table's StartDate, EndDate and TimeStep properties set the period and interval
        /// size. PlanningSpaces, when present, is narrowed to its Guid items.
        /// </summary>
        private void FillResourcesFromResource(DataRelation relation, ReferenceObject obj, DataRow parentRow)
        {
            var start = relation.ChildTable.ExtendedProperties.GetValue<DateTime>("StartDate");
            var end = relation.ChildTable.ExtendedProperties.GetValue<DateTime>("EndDate");
            var step = relation.ChildTable.ExtendedProperties.GetValue<int>("TimeStep");

            List<Guid> planningSpaces = null;
            var ps = relation.ChildTable.ExtendedProperties.GetEnumerable("PlanningSpaces");
            if (ps != null)
            {
                planningSpaces = ps.OfType<Guid>().ToList();
            }
            var manager = new ResourceManager(obj, start, end, planningSpaces);

            // Rows are written for the object itself, as the single resource.
            FillResource(relation, parentRow, obj, manager, start, end, step);
        }

        /// <summary>
        /// The period comes from the project's resource manager, and every resource the project
        /// uses gets its own series of interval rows.
        /// </summary>
        private void FillResourcesFromProject(DataRelation relation, ReferenceObject obj, DataRow parentRow)
        {
            var step = relation.ChildTable.ExtendedProperties.GetValue<int>("TimeStep");
            var straightEntry = relation.ChildTable.ExtendedProperties.GetBool("StraightEntry");

            var manager = new ResourceManager(obj);
            var start = manager.GetStart();
            var end = manager.GetEnd();

            foreach (var resource in manager.Resources)
            {
                FillResource(relation, parentRow, resource, manager, start, end, step);
            }
        }

        /// <summary>
        /// Writes one child row per time interval between start and end. Numeric resource columns
        /// are computed by the manager for that interval; other columns are filled much like object
        /// rows.
        /// </summary>
        private void FillResource(DataRelation relation, DataRow parentRow, ReferenceObject resource,
                                  ResourceManager resourceManager, DateTime start, DateTime end, int step)
        {
            var intervals = resourceManager.GetIntervals(start, end, step);
            foreach (var interval in intervals)
            {
                var newRow = relation.ChildTable.NewRow();
                newRow["s_Guid"] = Guid.NewGuid();

                foreach (DataColumn column in relation.ChildTable.Columns)
                {
                    // Columns named after a ReportResourceParameter member hold interval values;
                    // the rest are handled by their ReportColumnType below.
                    if (Enum.TryParse(column.ColumnName, out ReportResourceParameter param))
                    {
                        object value = null;
                        switch (param)
                        {
                            case ReportResourceParameter.DirectAllowance:
                            case ReportResourceParameter.DirectBusy:
                            case ReportResourceParameter.OrgStructureAllowance:
                            case ReportResourceParameter.OrgStructureBusy:
                            case ReportResourceParameter.ResourcesGroupAllowance:
                            case ReportResourceParameter.ResourcesGroupBusy:
                            case ReportResourceParameter.Total:
                                // The enum member's numeric value is passed to the manager as the
                                // entity to compute.
                                value = resourceManager.GetValue(resource, (int)param, interval);
                                break;
                            case ReportResourceParameter.ResourceStart:
                                value = interval.Start;
                                break;
                            case ReportResourceParameter.ResourceEnd:
                                value = interval.End;
                                break;
                        }

                        // Every value goes through text first and is then converted to the column
                        // type. Example: 1.5 with Format "0.00" becomes "1.50", which a double
                        // column turns back into 1.5 and a string column keeps. A failed
                        // conversion leaves the column at its default.
                        if (value != null)
                        {
                            var format = column.ExtendedProperties.GetString("Format");
                            if (string.IsNullOrEmpty(format) || !(value is IFormattable))
                            {
                                value = value.ToString();
                            }
                            else
                            {
                                value = ((IFormattable)value).ToString(format, null);
                            }

                            try
                            {
                                value = Convert.ChangeType(value, column.DataType);
                            }
                            catch
                            {
                                continue;
                            }

                            newRow[column] = value;
                        }
                    }
                    else
                    {
                        var type = column.ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType");
                        ObjectValue objectValue = null;

                        switch (type)
                        {
                            case ReportColumnType.ReferenceObject:
                                {
                                    if (!GetReferenceObjectValue(resource, newRow, column, out objectValue))
                                    {
                                        continue;
                                    }
                                    break;
                                }
                            case ReportColumnType.File:
                                {
                                    SetFileLinkToRow(resource, newRow, column);
                                    break;
                                }
                            case ReportColumnType.Macro:
                                {
                                    // Points the shared macro context at the resource before the
                                    // macro runs.
                                    _context.MacroContext.ChangeContextObjects(resource, null);
                                    newRow[column] = GetMacroValue(_context.MacroContext, column);
                                    break;
                                }
                            // Column types other than these three are skipped here, not treated as
                            // errors.
                            default:
                                continue;
                        }

                        if (objectValue != null)
                        {
                            if (objectValue.IsParameter)
                            {
                                // FormatProvider on the column is overwritten with this value's
                                // parameter info just before PrepareValue reads it.
                                column.ExtendedProperties["FormatProvider"] = ((ParameterObjectValue)objectValue).Parameter.ParameterInfo;
                            }
                            var value = PrepareValue(column, objectValue);
                            // Unlike UpdateObjectRow, a null is written as DBNull whenever the
                            // column allows it, whatever the column's default value.
                            if (value == null && column.AllowDBNull)
                            {
                                newRow[column] = DBNull.Value;
                            }
                            else if (value != null)
                            {
                                newRow[column] = value;
                            }
                        }
                    }
                }

                newRow.SetParentRow(parentRow, relation);
                relation.ChildTable.Rows.Add(newRow);
            }

            // As with signatures, AcceptChanges covers every row of the child table.
            relation.ChildTable.AcceptChanges();
        }

        /// <summary>
        /// Shortcut for rows with no parent link and no parent row.
        /// </summary>
        private DataRow UpdateObjectRow(DataTable dataTable,
                                        ReferenceObject obj, ComplexHierarchyLink link,
                                        bool? selected, List<DataRow> addedRows,
                                        Model.Search.Filter filter)
        {
            return UpdateObjectRow(dataTable, obj, link, null, null, selected, addedRows, filter);
        }

        /// <summary>
        /// Builds, adds and returns the row for one object, then fills its related child tables.
        /// When the filter rejects the object it returns null without adding anything, and callers
        /// use that null to skip the object's children.
        /// </summary>
        private DataRow UpdateObjectRow(DataTable dataTable,
                                        ReferenceObject obj, ComplexHierarchyLink link,
                                        ComplexHierarchyLink parentLink, DataRow parentRow,
                                        bool? selected, List<DataRow> addedRows,
                                        Model.Search.Filter filter)
        {
            if (filter != null)
            {
                // The filter is matched against the hierarchy link when there is one, and against
                // the object otherwise.
                if (!filter.Match(link ?? (object)obj, null))
                {
                    return null;
                }
            }

            var row = CreateReferenceObjectRow(dataTable, obj, selected);

            // Every column of the table is visited, and its ReportColumnType picks where the value
            // comes from.
            foreach (DataColumn column in dataTable.Columns)
            {
                var columnType = column.ExtendedProperties.GetValue<ReportColumnType>("ReportColumnType");
                ObjectValue objectValue = null;

                switch (columnType)
                {
                    case ReportColumnType.ReferenceObject:
                        {
                            // A false return means GetReferenceObjectValue has already written the
                            // cell itself or has nothing to write.
                            if (!GetReferenceObjectValue(obj, row, column, out objectValue))
                            {
                                continue;
                            }
                            break;
                        }
                    case ReportColumnType.RelationObject:
                        {
                            // RelationObject columns read from the parent: the link's parent
                            // object when a link exists, the object's own parent otherwise.
                            if (!GetReferenceObjectValue(link == null ? obj.Parent : link.ParentObject, row, column, out objectValue))
                            {
                                continue;
                            }
                            break;
                        }
                    case ReportColumnType.File:
                        {
                            SetFileLinkToRow(obj, row, column);
                            break;
                        }
                    case ReportColumnType.LinkData:
                        {
                            // LinkData reads parameters of the object's own hierarchy link, and
                            // ParentLinkData reads those of the link one level up. Without a link,
                            // null comes back and the cell is left alone.
                            objectValue = GetReferenceObjectConnectionParameter(link, column);
                            break;
                        }
                    case ReportColumnType.ParentLinkData:
                        {
                            objectValue = GetReferenceObjectConnectionParameter(parentLink, column);
                            break;
                        }
                    case ReportColumnType.TotalAmount:
                        {
                            // Only nomenclature hierarchy links carry an amount; any other link
                            // arrives as null.
                            SetTotalAmount(link as Nomenclature.NomenclatureHierarchyLink, row, parentRow, column);
                            break;
                        }
                    case ReportColumnType.Macro:
                        {
                            // The shared macro context is pointed at this object and link before
                            // the macro runs, so each row's macros see their own object.
                            _context.MacroContext.ChangeContextObjects(obj, link);
                            row[column] = GetMacroValue(_context.MacroContext, column);
                            break;
                        }
                    default:
                        // Any column type without a case here makes the whole fill fail.
                        throw new NotImplementedException();
                }

                if (objectValue != null)
                {
                    if (objectValue.IsParameter)
                    {
                        column.ExtendedProperties["FormatProvider"] = ((ParameterObjectValue)objectValue).Parameter.ParameterInfo;
                    }
                    var value = PrepareValue(column, objectValue);
                    // A null value touches the cell only when the column's default is DBNull, so a
                    // column with a real default keeps it. When written, a null becomes DBNull if
                    // the column allows it and is otherwise skipped.
                    if (value != null || column.DefaultValue == DBNull.Value)
                    {
                        if (value == null && column.AllowDBNull)
                        {
                            row[column] = DBNull.Value;
                        }
                        else if (value != null)
                        {
                            row[column] = value;
                        }
                    }
                }
            }

            // The row is added before FillRelations, so the child rows created there link to a row
            // already in the table.
            dataTable.Rows.Add(row);
            FillRelations(dataTable, obj, link, row);

            // The self-relation is set only when parentRow lies in the same table. Rows of linked
            // tables get their parent link from FillRelations instead.
            if (parentRow != null && dataTable == parentRow.Table)
            {
                row.SetParentRow(parentRow, row.Table.ParentRelations[SpecialFields.GetParentRelationName(row.Table)]);
            }

            // Collected rows are later hung under another row by FillRelations when this call
            // fills a nested table.
            addedRows?.Add(row);

            return row;
        }

        /// <summary>
        /// Non-string columns get the raw value, or the parameter's image for Image columns. String
        /// columns get formatted text, which is never null.
        /// </summary>
        /// <summary>
        /// The value's text with the column's format and provider when it can be formatted, its
        /// plain text otherwise; an empty string for null.
        /// </summary>
        private static string FormatValue(object value, string format, IFormatProvider formatProvider)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case IFormattable formattable:
                    return formattable.ToString(format, formatProvider);
                default:
                    return value.ToString();
            }
        }

        private object PrepareValue(DataColumn destColumn, ObjectValue value)
        {
            if (destColumn.DataType != typeof(string))
            {
                // Image columns get the parameter's image rather than its raw value; any other
                // non-string column gets the value as it is.
                if (destColumn.DataType == typeof(System.Drawing.Image) && value.IsParameter)
                {
                    return ((ParameterObjectValue)value).Parameter.GetImage();
                }
                else
                {
                    return value.Value;
                }
            }
            else
            {
                var format = destColumn.ExtendedProperties.GetString("Format");
                var formatProvider = (destColumn.ExtendedProperties["FormatProvider"] as IFormatProvider);

                string text;
                // Without a Format, a parameter with a value list shows the list's name for the
                // value. Otherwise the plain text is used, with Guids uppercased.
                if (string.IsNullOrEmpty(format))
                {
                    var parameterInfo = formatProvider as SelroLiaParameterInfo;
                    if (parameterInfo == null || parameterInfo.ValueList == null)
                    {
                        text = FormatValue(value.Value, null, formatProvider);
                        if (value.Value is Guid) text = text.ToUpper();
                    }
                    else
                    {
                        text = parameterInfo.ValueList.GetName(value.Value);
                    }
                }
                else
                {
                    // A Format the value rejects falls back to formatting without it, so one bad
                    // format does not stop the report.
                    try
                    {
                        text = FormatValue(value.Value, format, formatProvider);
                    }
                    catch (Exception)
                    {
                        text = FormatValue(value.Value, null, formatProvider);
                    }
                }
                // A null text is written as an empty string.
                if (text == null)
                {
                    return string.Empty;
                }
                // When the column asks for it, spaces and hyphens are replaced from the last "ГОСТ
                // " marker to the end of the text. This is skipped when "<<" occurs before the
                // marker and ">>" after it, or "{{" before and "}}" after. Example: "Bolt M10 ГОСТ
                // 7798-70" becomes "Bolt M10 ГОСТ%%s7798%%-70". A marker at position 0 is left
                // alone, because gostIndex must be above 0.
                if (destColumn.ExtendedProperties.GetBool("CovertGostValueToCadNonBreakingSpecialChars") && text.Length > 0)
                {
                    var gostIndex = text.LastIndexOf("ГОСТ ");
                    if (gostIndex > 0 && (text.LastIndexOf("<<", gostIndex) < 0 || text.IndexOf(">>", gostIndex) < 0) && (text.LastIndexOf("{{", gostIndex) < 0 || text.IndexOf("}}", gostIndex) < 0))
                    {
                        var res = new StringBuilder(text, text.Length + 10);
                        res.Replace(" ", "%%s", gostIndex, res.Length - gostIndex);
                        res.Replace("-", "%%-", gostIndex, res.Length - gostIndex);
                        return res.ToString();
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Multiplies quantities down the tree. A row with no parent row gets 1, and a child row
        /// gets its link amount times the parent's value. Example: parent 2 and link amount 3 give
        /// 6, and a child below it with amount 4 gets 24. Without a link, with an empty amount, or
        /// with a non-double parent value, the cell is left unchanged.
        /// </summary>
        private void SetTotalAmount(Nomenclature.NomenclatureHierarchyLink link, DataRow row, DataRow parentRow, DataColumn column)
        {
            if (row == null || column == null) return;
            if (parentRow == null)
            {
                row[column] = (double)1;
                return;
            }

            if (link != null && !link.Amount.IsEmpty)
            {
                var parentValue = parentRow[column];
                if (parentValue != null && parentValue is double)
                {
                    row[column] = link.Amount.Value * (double)parentValue;
                }
            }
        }

        /// <summary>
        /// Fills the key columns from the object. s_Selected is written only when a flag is given;
        /// otherwise the column default applies.
        /// </summary>
        private DataRow CreateReferenceObjectRow(DataTable dataTable, ReferenceObject obj, bool? selected)
        {
            var row = dataTable.NewRow();

            row["s_Guid"] = obj.BaseObject.Guid;
            row["s_ObjectId"] = obj.BaseObject.Id;
            row["s_ReferenceId"] = obj.Reference.Id;

            if (selected != null)
            {
                row["s_Selected"] = selected.Value;
            }

            return row;
        }

        /// <summary>
        /// Reads a parameter of the hierarchy link named by the column. Leading '+' and '`' are
        /// dropped. A name of the form [group].[parameter] is reduced to its parameter part, where
        /// group is the localized hierarchy-links text, HierarchyGroupPathItem.DefaultName or the
        /// hierarchy group's Guid. Example: "+[G].[Amount]", with G being the default name, gives
        /// "Amount".
        /// </summary>
        private ObjectValue GetReferenceObjectConnectionParameter(ComplexHierarchyLink link, DataColumn column)
        {
            if (link == null) return null;

            string name = column.ColumnName.TrimStart('+','`');

            var pattern = string.Format(@"\[({0}|{1}|{2})\]\.\[(?<parameterName>.*)\]", Resources.Strings.Texts.HierarchyLinks, HierarchyGroupPathItem.DefaultName, link.Reference.ParameterGroup.HierarchyGroup.Guid);
            Match match = Regex.Match(name, pattern);
            if (match.Success)
            {
                name = match.Groups["parameterName"].Value;
            }

            // A name not found among the hierarchy group's parameters throws rather than leaving
            // the cell empty.
            var info = link.Reference.ParameterGroup.HierarchyGroup.Parameters.FindByName(name);

            if (info == null)
            {
                throw new InvalidOperationException(
                        string.Format(Resources.Strings.Messages.ReferenceObjectParameterNotFoundError, name));
            }
            else
            {
                return new ParameterObjectValue(link.ParameterValues[info]);
            }
        }

        /// <summary>
        /// For GostAttachedFile global columns, the parameter name comes from the
        /// GlobalParameterName property, otherwise from the column name. The cell gets the local
        /// path of the linked file object; any other value leaves it untouched.
        /// </summary>
        private void SetFileLinkToRow(ReferenceObject obj, DataRow row, DataColumn column)
        {
            var globalParamType = column.ExtendedProperties.GetNullable<GlobalParameterType>("GlobalParameterType");
            string name = globalParamType != null &&
                          globalParamType == GlobalParameterType.GostAttachedFile
                          ? column.ExtendedProperties["GlobalParameterName"].ToString()
                          : column.ColumnName;

            var objValue = obj.GetObjectValue(name, false);
            if (objValue != null && objValue.IsObject)
            {
                var fileObj = ((ReferenceObjectValue) objValue).Object as Files.FileObject;
                if (fileObj != null)
                {
                    // The head revision is requested before LocalPath is read; its result is not
                    // used here.
                    fileObj.GetHeadRevision();
                    row[column] = fileObj.LocalPath;
                }
            }
        }

        /// <summary>
        /// Returns true with a value for PrepareValue to format, or false when it wrote the cell
        /// itself or has nothing to write. A null object, such as the missing parent of a root
        /// object, gives false.
        /// </summary>
        private bool GetReferenceObjectValue(ReferenceObject obj, DataRow row, DataColumn column, out ObjectValue value)
        {
            value = null;
            if (obj == null)
            {
                return false;
            }

            string parameterName = column.ColumnName.TrimStart('^');

            var globalParamType = column.ExtendedProperties.GetNullable<GlobalParameterType>("GlobalParameterType");
            if (globalParamType != null)
            {
                // Global parameter columns are filled only on rows whose s_Selected flag is true.
                if (!((bool)row["s_Selected"]))
                {
                    return false;
                }

                // From here on, the parameter name comes from GlobalParameterName, not from the
                // column name.
                parameterName = column.ExtendedProperties.GetString("GlobalParameterName");
                if (globalParamType == GlobalParameterType.Parameter)
                {
                    return GetGlobalParameterValue(obj, parameterName, out value);
                }

                // For signature columns, the property holds the signature type's Guid text. A
                // signature without a signer or a date leaves the cell empty.
                if (IsSignatureGlobalParameter(globalParamType.Value))
                {
                    var signature = GetSignature(obj, parameterName);
                    if (signature == null ||
                        signature.UserObject == null ||
                        signature.SignatureDate == null)
                    {
                        return false;
                    }

                    // Signature values are written straight into the row and the method returns
                    // false, so PrepareValue never sees them.
                    switch (globalParamType)
                    {
                        case GlobalParameterType.SignatureDate:
                            {
                                if (signature.SignatureDate != null)
                                {
                                    row[column] = signature.SignatureDate.Value;
                                }
                                break;
                            }
                        case GlobalParameterType.SignatureResolution:
                            {
                                row[column] = signature.Resolution;
                                break;
                            }
                        case GlobalParameterType.SignatureUserShortName:
                            {
                                if (signature.UserObject is Users.User)
                                {
                                    row[column] = ((Users.User)signature.UserObject).ShortName;
                                }
                                break;
                            }
                        case GlobalParameterType.SignatureUserFullName:
                            {
                                // The full-name column is given the user's last name.
                                if (signature.UserObject is Users.User)
                                {
                                    row[column] = ((Users.User)signature.UserObject).LastName;
                                }
                                break;
                            }
                        case GlobalParameterType.SignatureImage:
                            {
                                if (signature.UserObject is Users.User userObject &&
                                    signature.SignatureDate != null &&
                                    userObject.Signature != null)
                                {
                                    var binaryImage = userObject.Signature.GetByteArray();
                                    if (binaryImage != null &&
                                        binaryImage.Length != 0)
                                    {
                                        // A byte[] column gets the image bytes directly.
                                        if (column.DataType == typeof(byte[]))
                                        {
                                            row[column] = binaryImage;
                                        }
                                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                                                 column.DataType == typeof(string))
                                        {
                                            // On Windows, a string column gets the path of a PNG
                                            // written to the temp folder under a name built from
                                            // the user's Guid, so the same user's image always
                                            // goes to one file name.
                                            var str = new StringBuilder();
                                            str.Append(Path.GetTempPath());
                                            str.Append("tmpZS");
                                            str.Append(userObject.SystemFields.Guid);
                                            str.Append(".png");
                                            var path = str.ToString();
                                            using (var image = userObject.Signature.GetImage())
                                            {
                                                image.Save(path);
                                            }
                                            row[column] = path;
                                        }
                                    }
                                }
                                break;
                            }
                    }

                    return false;
                }
            }

            // Special system fields, the author and editor names and logins, are written straight
            // into the row. A special name without a case here leaves the cell empty.
            if (SpecialFields.IsSpecial(parameterName))
            {
                switch (parameterName)
                {
                    case "s_Author":
                        {
                            row[column] = obj.SystemFields.AuthorName;
                            break;
                        }
                    case "s_AuthorLastName":
                        {
                            row[column] = obj.SystemFields.Author.LastName;
                            break;
                        }
                    case "s_AuthorFirstName":
                        {
                            row[column] = obj.SystemFields.Author.FirstName;
                            break;
                        }
                    case "s_AuthorPatronymic":
                        {
                            row[column] = obj.SystemFields.Author.Patronymic;
                            break;
                        }
                    case "s_AuthorShortName":
                        {
                            row[column] = obj.SystemFields.Author.ShortName;
                            break;
                        }
                    case "s_AuthorLogin":
                        {
                            row[column] = obj.SystemFields.Author.Login;
                            break;
                        }
                    case "s_Editor":
                        {
                            row[column] = obj.SystemFields.EditorName;
                            break;
                        }
                    case "s_EditorLastName":
                        {
                            row[column] = obj.SystemFields.Editor.LastName;
                            break;
                        }
                    case "s_EditorFirstName":
                        {
                            row[column] = obj.SystemFields.Editor.FirstName;
                            break;
                        }
                    case "s_EditorPatronymic":
                        {
                            row[column] = obj.SystemFields.Editor.Patronymic;
                            break;
                        }
                    case "s_EditorShortName":
                        {
                            row[column] = obj.SystemFields.Editor.ShortName;
                            break;
                        }
                    case "s_EditorLogin":
                        {
                            row[column] = obj.SystemFields.Editor.Login;
                            break;
                        }
                }

                return false;
            }
            else
            {
                // Any other name is read from the object as a parameter path.
                value = obj.GetObjectValue(parameterName, false);
                return true;
            }
        }

        /// <summary>
        /// Returns null when the column has no formula. Errors thrown by the macro are reported
        /// through the context with the object, formula and column name, and the cell gets null so
        /// the fill goes on.
        /// </summary>
        private object GetMacroValue(ReportMacroContext context, DataColumn column)
        {
            var macro = GetReportMacroByColumn(column);
            if (macro == null)
            {
                return null;
            }

            try
            {
                return macro.Calculate(context);
            }
            catch (Exception e)
            {
                _context.RaiseMacroError(e, context.ReferenceObject, macro.Formula, column.ColumnName);
                return null;
            }
        }

        /// <summary>
        /// Compiles the column's Macros formula on first use and caches it. An empty formula is not
        /// cached and gives null each time.
        /// </summary>
        private ReportMacro.ReportMacro GetReportMacroByColumn(DataColumn column)
        {
            if (!_macrosMap.TryGetValue(column, out var macro))
            {
                var formula = column.ExtendedProperties.GetString("Macros");
                if (string.IsNullOrEmpty(formula))
                {
                    return null;
                }
                macro = new ReportMacro.ReportMacro(formula);
                _macrosMap.Add(column, macro);
            }
            return macro;
        }

        /// <summary>
        /// The five signature kinds, whose GlobalParameterName holds a signature type Guid rather
        /// than a global parameter name.
        /// </summary>
        private bool IsSignatureGlobalParameter(GlobalParameterType globalParameterType)
        {
            switch (globalParameterType)
            {
                case GlobalParameterType.SignatureDate:
                case GlobalParameterType.SignatureImage:
                case GlobalParameterType.SignatureResolution:
                case GlobalParameterType.SignatureUserFullName:
                case GlobalParameterType.SignatureUserShortName:
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the name is not a Guid or the reference has no signatures. Otherwise
        /// it returns the first signature of that type marked actual, or null if there is none.
        /// </summary>
        private Signatures.Signature GetSignature(ReferenceObject obj, string signatureType)
        {
            Guid signatureTypeId;
            if (!Guid.TryParse(signatureType, out signatureTypeId))
            {
                return null;
            }

            if (!obj.Reference.ParameterGroup.SupportsSignature)
            {
                return null;
            }

            var signature = obj.Signatures.FirstOrDefault(s => s.SignatureObjectType.Guid == signatureTypeId && s.Actual);

            return signature;
        }

        /// <summary>
        /// Reads a global parameter by name from the object's connection. Returns false when there
        /// is no global parameter list or no parameter of that name.
        /// </summary>
        private bool GetGlobalParameterValue(ReferenceObject obj, string parameterName, out ObjectValue value)
        {
            value = null;
            if (obj.Reference.Connection.References.GlobalParameters == null)
            {
                return false;
            }

            var globalParameter = obj.Reference.Connection.References.GlobalParameters.Find(parameterName);
            if (globalParameter == null)
            {
                return false;
            }

            value = new ParameterObjectValue(globalParameter.Value);
            return true;
        }

        /// <summary>
        /// For each child relation of the object's table, adds the related rows for one object.
        /// Relations carrying ContentType are skipped here and are handled in the nested loop
        /// below. Signature and resource tables have their own fillers, and other relations may be
        /// limited to selected rows.
        /// </summary>
        private void FillRelations(DataTable dataTable, ReferenceObject obj, ComplexHierarchyLink link, DataRow parentRow)
        {
            foreach (DataRelation relation in dataTable.ChildRelations)
            {
                if (relation.ExtendedProperties["ContentType"] == null)
                {
                    if (relation.ChildTable.ExtendedProperties.GetBool("Signatures"))
                    {
                        FillSignatures(relation, obj, parentRow);
                    }
                    else if (relation.ChildTable.ExtendedProperties.GetBool("Resources"))
                    {
                        FillResources(relation, obj, parentRow);
                    }
                    else if (!relation.ExtendedProperties.GetBool("OnlyForSelectedObjects") || (bool)parentRow["s_Selected"])
                    {
                        // SingleObject must be set for a relation to be filled; true reads one
                        // object and false reads a collection.
                        var singleObject = relation.ExtendedProperties.GetNullable<bool>("SingleObject");
                        if (singleObject != null)
                        {
                            var tag = relation.ExtendedProperties.GetString("Tag");
                            // The path to read is the relation's Tag when set and its name
                            // otherwise.
                            var path = string.IsNullOrEmpty(tag) ? relation.RelationName : tag.ToString();

                            IEnumerable<DesktopObject> objects = null;
                            // Macro relations compute their objects by running the path as formula
                            // source.
                            if (relation.ExtendedProperties.GetBool("Macro"))
                            {
                                objects = GetObjectsFromMacro(obj, link, path);
                            }
                            else if (obj is Nomenclature.NomenclatureObject &&
                                     relation.RelationName == $"~{Nomenclature.NomenclatureReferenceObject.RelationKeys.BaseVersion}" &&
                                     tag == "GetVersions" &&
                                     !((Nomenclature.NomenclatureObject) obj).IsVersion)
                            {
                                // For a nomenclature object that is not itself a version, a
                                // relation named after the base-version key with Tag GetVersions
                                // lists the object's other versions, without the object itself.
                                var versions =((Nomenclature.NomenclatureObject) obj).GetVersions();
                                versions.Remove((Nomenclature.NomenclatureObject) obj);
                                objects = versions;
                            }
                            else
                            {
                                // A value that is not an object, or not a collection, leaves
                                // objects null, and the relation adds nothing for this object.
                                var value = obj.GetObjectValue(path, false);
                                if (singleObject.Value)
                                {
                                    if (value.IsObject)
                                    {
                                        objects = new[] { ((ReferenceObjectValue)value).Object };
                                    }
                                }
                                else
                                {
                                    if (value.IsCollection)
                                    {
                                        // Only items that are objects are kept; a collection with
                                        // none leaves objects null.
                                        if (((ObjectValueCollection) value).Any(val => val.IsObject))
                                        {
                                            objects = ((ObjectValueCollection)value).Where(val => val.IsObject).Select(val => ((ReferenceObjectValue)val).Object);
                                        }
                                    }
                                }
                            }

                            if (objects != null)
                            {
                                foreach (var linkedObject in objects)
                                {
                                    if(linkedObject == null)
                                        continue;

                                    // Items are either plain objects or hierarchy links. For a
                                    // link, the row is written for its child object, and the link
                                    // supplies LinkData values.
                                    link = null;
                                    var referenceObject = linkedObject as ReferenceObject;
                                    if (referenceObject == null)
                                    {
                                        link = (ComplexHierarchyLink)linkedObject;
                                        referenceObject = link.ChildObject;
                                    }
                                    // parentRow is passed for TotalAmount. Because parentRow lies
                                    // in another table, UpdateObjectRow sets no self-relation, and
                                    // the link to the owning row is made through this relation
                                    // instead.
                                    var dataRow = UpdateObjectRow(relation.ChildTable, referenceObject, link, null, parentRow, null, null, null);
                                    dataRow.SetParentRow(parentRow, relation);
                                    // Child relations of the linked table that carry ContentType
                                    // are filled as whole nested reports for the linked object.
                                    // Their rows are collected so they can be hung under this
                                    // linked object's row.
                                    foreach (DataRelation childRelation in relation.ChildTable.ChildRelations)
                                    {
                                        var contentType = childRelation.ExtendedProperties.GetNullable<ReportContentType>("ContentType");
                                        if (contentType != null &&
                                            (!relation.ExtendedProperties.GetBool("OnlyForSelectedObjects") ||
                                            parentRow.GetBool("s_Selected")))
                                        {
                                            var list = new List<DataRow>(1000);
                                            // FillDataSet may reach UpdateObjectRow and
                                            // FillRelations again for the nested table.
                                            FillDataSet(childRelation.ChildTable, contentType.Value, referenceObject, link, list);
                                            foreach (var row in list)
                                            {
                                                row.SetParentRow(dataRow, childRelation);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the path as a formula macro. In the children modes the context also carries the
        /// hierarchy link. A result that is not enumerable gives an empty list, and items that are
        /// not DesktopObject are dropped.
        /// </summary>
        private List<DesktopObject> GetObjectsFromMacro(ReferenceObject referenceObject, ComplexHierarchyLink link, string source)
        {
            MacroContext context;
            switch (_context.ContentType)
            {
                case ReportContentType.TreeWithChildren:
                case ReportContentType.TreeWithSelfChildren:
                case ReportContentType.SimpleWithChildren:
                case ReportContentType.SimpleWithSelfChildren:
                    context = new MacroContext(referenceObject, link);
                    break;
                default:
                    context = new MacroContext(referenceObject);
                    break;
            }
            using (var macro = new FormulaMacro(source))
            {
                var macroResult = macro.Calculate(context);
                var macroResultLinkedObjects = macroResult as System.Collections.IEnumerable;
                return macroResultLinkedObjects != null ? macroResultLinkedObjects.OfType<DesktopObject>().ToList() : new List<DesktopObject>();
            }
        }

        /// <summary>
        /// Writes the children of parent below parentRow, level by level, setting s_Level from 1
        /// upward. Non-complex hierarchies walk the children directly; complex ones walk the
        /// hierarchy links and also record each link's Guid in s_ParentComplexLinkId.
        /// </summary>
        private void FillObjectsTree(DataTable dataTable, ReferenceObject parent, ComplexHierarchyLink parentLink, DataRow parentRow, int level, int maxLevel, bool recursive, List<DataRow> addedRows, Model.Search.Filter filter)
        {
            // Nested calls below always pass recursive as true, so this check can only stop a call
            // made with recursive false. With maxLevel 0 and recursive false, the first level is
            // written and nothing deeper.
            if (!recursive && maxLevel > 0 && level > maxLevel)
            {
                return;
            }

            if (parent.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                foreach (var childObject in parent.Children)
                {
                    // A child rejected by the filter gets no row, and none of its descendants are
                    // visited.
                    var dataRow = UpdateObjectRow(dataTable, childObject, null, null, parentRow, null, addedRows, filter);
                    if (dataRow != null)
                    {
                        dataRow.SetParentRow(parentRow);
                        dataRow["s_Level"] = level;

                        // Recursion continues when the walk is recursive or a level limit was
                        // given.
                        if (recursive || maxLevel > 0)
                        {
                            FillObjectsTree(dataTable, childObject, null, dataRow, level + 1, maxLevel, true, addedRows, filter);
                        }
                    }
                }
            }
            else
            {
                foreach (var link in parent.Children.GetHierarchyLinks())
                {
                    // Both the link and the link above it are passed, so LinkData and
                    // ParentLinkData columns read from the right levels.
                    var dataRow = UpdateObjectRow(dataTable, link.ChildObject, link, parentLink, parentRow, null, addedRows, filter);
                    if (dataRow != null)
                    {
                        dataRow.SetParentRow(parentRow);
                        dataRow["s_Level"] = level;
                        dataRow["s_ParentComplexLinkId"] = link.Guid;

                        if (recursive || maxLevel > 0)
                        {
                            // The current link becomes parentLink for the next level.
                            FillObjectsTree(dataTable, link.ChildObject, link, dataRow, level + 1, maxLevel, true, addedRows, filter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every descendant of parent depth-first with flag false, keeping any entry already
        /// present. A null child list ends the branch.
        /// </summary>
        private void FillObjectsList(Dictionary<ReferenceObject, bool> objects, ReferenceObject parent)
        {
            if (parent.Children == null)
            {
                return;
            }

            foreach (var obj in parent.Children)
            {
                if (!objects.ContainsKey(obj))
                {
                    objects.Add(obj, false);
                }
                FillObjectsList(objects, obj);
            }
        }

        /// <summary>
        /// Disposes every cached macro and empties the cache, so any later fill compiles its macros
        /// anew.
        /// </summary>
        void IDisposable.Dispose()
        {
            foreach (var macro in _macrosMap.Values)
            {
                macro.Dispose();
            }

            _macrosMap.Clear();
        }

        /// <summary>
        /// Wraps the resource manager of a reference object, reached through reflection by member
        /// name. Only the members named here are used: loading, filtering, per-resource objects and
        /// their GetValue.
        /// </summary>
        private class ResourceManager
        {
            /// <summary>
            /// Per-resource mode: reads the object's ResourceManager member, filters it to the
            /// period and planning spaces, loads it, and registers the object itself as the only
            /// resource.
            /// </summary>
            public ResourceManager(ReferenceObject obj, DateTime start, DateTime end, List<Guid> planningSpaces)
            {
                _resourceManager = obj.GetType().InvokeMember("ResourceManager", _getMemberFlags, null, obj, null);

                _resourceManager.GetType().InvokeMember("SetFilter", _callMethodFlags, null, _resourceManager,
                                                        new object[] {start, end, planningSpaces});

                _resourceManager.GetType()
                                .InvokeMember("Load", _callMethodFlags, null, _resourceManager, new object[] {false});

                _resourcesObjects.Add(obj.SystemFields.Id, GetResourceObject(obj));
            }

            /// <summary>
            /// Per-project mode: reads the ResourcesManager member, loads it, and swaps it for the
            /// manager filtered by this project. It then registers every resource in use by its Id;
            /// a repeated Id makes Dictionary.Add throw.
            /// </summary>
            public ResourceManager(ReferenceObject obj)
            {
                _resourceManager = obj.GetType().InvokeMember("ResourcesManager", _getMemberFlags, null, obj, null);

                _resourceManager.GetType().InvokeMember("Load", _callMethodFlags, null, _resourceManager, new object[] { false });

                // From here on _resourceManager is the filtered manager, so GetResourceObject,
                // GetStart and GetEnd all read from it.
                _resourceManager = _resourceManager.GetType().InvokeMember("GetFilteredResourcesManagerByProject", _callMethodFlags, null, _resourceManager, new object[] { obj });
                var list = (System.Collections.IEnumerable)_resourceManager.GetType().InvokeMember("GetResourcesInUsing", _callMethodFlags, null, _resourceManager, null);

                foreach (ReferenceObject res in list)
                {
                    _resourcesObjects.Add(res.SystemFields.Id, GetResourceObject(res));
                }
                _resourcesList = list.OfType<ReferenceObject>().ToList();
            }

            /// <summary>
            /// Empty in per-resource mode, where the list is never set; the empty list is created
            /// on first read.
            /// </summary>
            public List<ReferenceObject> Resources
            {
                get
                {
                    return _resourcesList ?? (_resourcesList = _resourcesList = new List<ReferenceObject>());
                }
            }

            private object GetResourceObject(ReferenceObject obj)
            {
                return _resourceManager.GetType()
                                       .InvokeMember("GetResourceObject", _callMethodFlags, null, _resourceManager,
                                                     new object[] { obj });
            }

            public List<TimeInterval> GetIntervals(DateTime start, DateTime end, int step)
            {
                switch (step)
                {
                    case 0: //Часы
                        return TimeMerger.GetIntervalsInHours(start, end);
                    case 1: //Дни
                        return TimeMerger.GetIntervalsInDays(start, end);
                    case 2: //Недели
                        return TimeMerger.GetIntervalsInWeeks(start, end);
                    case 3: //Месяцы
                        return TimeMerger.GetIntervalsInMonths(start, end);
                    case 4: //Годы
                        return TimeMerger.GetIntervalsInYears(start, end);
                    default: //Месяцы
                        return TimeMerger.GetIntervalsInMonths(start, end);
                }
            }

            /// <summary>
            /// Returns 0 for a resource that was not registered. Otherwise it returns the resource
            /// object's GetValue for the interval bounds and entity, whose result is cast to
            /// double.
            /// </summary>
            public double GetValue(ReferenceObject obj, int entity, TimeInterval interval)
            {
                object resourceObject;

                if (!_resourcesObjects.TryGetValue(obj.SystemFields.Id, out resourceObject))
                {
                    return 0;
                }

                return (double)resourceObject.GetType()
                                             .InvokeMember("GetValue", _callMethodFlags, null, resourceObject,
                                                           new object[]
                                                               {interval.Start, interval.End, entity});
            }

            /// <summary>
            /// Bounds of one interval. End is the last moment inside it, not the start of the next
            /// interval.
            /// </summary>
            public class TimeInterval
            {
                public TimeInterval(DateTime start, DateTime end)
                {
                    Start = start;
                    End = end;
                }

                public DateTime Start { get; set; }

                public DateTime End { get; set; }
            }

            private class TimeMerger
            {
                /// <summary>
                /// Hourly slots rounded to whole hours. Example: 10:25 to 12:40 gives
                /// 10:00–10:59:59, 11:00–11:59:59 and 12:00–12:59:59.
                /// </summary>
                public static List<TimeInterval> GetIntervalsInHours(DateTime start, DateTime end)
                {
                    var intervals = new List<TimeInterval>();
                    var addHours = new TimeSpan(0, 1, 0, 0);
                    var removeTicks = new TimeSpan(0, 0, 0, 1);

                    //округляем до часов
                    var startDateTime = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0);
                    var endDateTime = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0) + addHours - removeTicks;

                    var dtStart = startDateTime;
                    var dtEnd = startDateTime + addHours - removeTicks;

                    while (dtEnd <= endDateTime)
                    {
                        intervals.Add(new TimeInterval(dtStart, dtEnd));
                        dtStart += addHours;
                        dtEnd += addHours;
                    }

                    return intervals;
                }
                /// <summary>
                /// Daily slots from the start day to the end day inclusive, each ending one
                /// millisecond before midnight. Example: 10:00 on one day to any time two days
                /// later gives three slots.
                /// </summary>
                public static List<TimeInterval> GetIntervalsInDays(DateTime start, DateTime end)
                {
                    var intervals = new List<TimeInterval>();
                    var startDateTime = start.Date;
                    var endDateTime = end.Date + new TimeSpan(0, 23, 59, 59, 59);
                    var addDays = new TimeSpan(1, 0, 0, 0);
                    var removeTicks = new TimeSpan(0, 0, 0, 0, 1);

                    var dtStart = startDateTime;
                    var dtEnd = startDateTime + addDays - removeTicks;

                    // Only dates are compared, so the time of day in end never removes its day.
                    while (dtEnd.Date <= endDateTime.Date)
                    {
                        intervals.Add(new TimeInterval(dtStart, dtEnd));
                        dtStart += addDays;
                        dtEnd += addDays;
                    }

                    return intervals;
                }

                /// <summary>
                /// Weekly slots from Monday 00:00 to Sunday 23:59:59. Example: a start on a
                /// Wednesday moves back two days to Monday, and an end on a Wednesday moves on four
                /// days to Sunday.
                /// </summary>
                public static List<TimeInterval> GetIntervalsInWeeks(DateTime start, DateTime end)
                {
                    var intervals = new List<TimeInterval>();
                    // Start is moved back by DayOfWeek minus 1 days, where DayOfWeek counts Sunday
                    // as 0 and Monday as 1.
                    var startDateTime = start.Date - new TimeSpan((start.DayOfWeek != DayOfWeek.Monday) ? (((int)start.DayOfWeek) - 1) : 0, 0, 0, 0);
                    // End is pushed to the following Sunday, or kept where it is when it already
                    // falls on a Sunday.
                    var endDateTime = end.Date + new TimeSpan(((int)end.DayOfWeek != 0) ? (7 - (int)end.DayOfWeek) : 0, 23, 59, 59);
                    var addDays = new TimeSpan(7, 0, 0, 0);
                    var removeTicks = new TimeSpan(0, 0, 1);

                    var dtStart = startDateTime;
                    var dtEnd = startDateTime + addDays - removeTicks;

                    while (dtEnd <= endDateTime)
                    {
                        intervals.Add(new TimeInterval(dtStart, dtEnd));
                        dtStart += addDays;
                        dtEnd += addDays;
                    }

                    return intervals;
                }

                /// <summary>
                /// Monthly slots from the 1st to the last day at 23:59:59, with the last day taken
                /// from DaysInMonth so month lengths and leap years come out right. Example: a
                /// start mid-month and an end two months later give three slots.
                /// </summary>
                public static List<TimeInterval> GetIntervalsInMonths(DateTime start, DateTime end)
                {
                    var intervals = new List<TimeInterval>();
                    var startDateTime = new DateTime(start.Year, start.Month, 1);
                    var endDateTime = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month), 23, 59, 59);

                    var dtStart = startDateTime;
                    var dtEnd = new DateTime(dtStart.Year, dtStart.Month, DateTime.DaysInMonth(dtStart.Year, dtStart.Month), 23, 59, 59);
                    var year = dtEnd.Year;
                    var month = dtEnd.Month;

                    while (dtEnd <= endDateTime)
                    {
                        intervals.Add(new TimeInterval(dtStart, dtEnd));
                        // Month 12 rolls over to month 1 of the next year.
                        if (month == 12)
                        {
                            year++;
                            month = 1;
                        }
                        else
                        {
                            month++;
                        }
                        dtStart = new DateTime(year, month, 1);
                        dtEnd = new DateTime(year, month, DateTime.DaysInMonth(year, month), 23, 59, 59);
                    }

                    return intervals;
                }

                /// <summary>
                /// One slot per calendar year, from start's year to end's year inclusive.
                /// </summary>
                public static List<TimeInterval> GetIntervalsInYears(DateTime start, DateTime end)
                {
                    var intervals = new List<TimeInterval>();
                    var startDateTime = new DateTime(start.Year, 1, 1);
                    var endDateTime = new DateTime(end.Year, 12, 31, 23, 59, 59);

                    var dtStart = startDateTime;
                    var dtEnd = new DateTime(dtStart.Year, 12, 31, 23, 59, 59);
                    var year = dtEnd.Year;
                    
                    while (dtEnd <= endDateTime)
                    {
                        intervals.Add(new TimeInterval(dtStart, dtEnd));
                        year++;
                        dtStart = new DateTime(year, 1, 1);
                        dtEnd = new DateTime(year, 12, 31, 23, 59, 59);
                    }

                    return intervals;
                }
            }

            /// <summary>
            /// The reflected manager object; the per-project constructor replaces it with the
            /// project-filtered manager.
            /// </summary>
            private object _resourceManager;
            /// <summary>
            /// Used for property reads, public or not.
            /// </summary>
            private readonly BindingFlags _getMemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.NonPublic;
            /// <summary>
            /// Used for method calls, public or not.
            /// </summary>
            private readonly BindingFlags _callMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
            /// <summary>
            /// Resource objects keyed by resource Id, looked up by GetValue.
            /// </summary>
            private Dictionary<int, object> _resourcesObjects = new Dictionary<int, object>();

            private List<ReferenceObject> _resourcesList;

            /// <summary>
            /// Period bounds read from the manager's StartDate and EndDate properties;
            /// FillResourcesFromProject uses them as the range for the intervals.
            /// </summary>
            internal DateTime GetStart()
            {
                return (DateTime)_resourceManager.GetType()
                                       .InvokeMember("StartDate", _getMemberFlags, null, _resourceManager, null);

            }
            internal DateTime GetEnd()
            {
                return (DateTime)_resourceManager.GetType()
                                       .InvokeMember("EndDate", _getMemberFlags, null, _resourceManager, null);
            }
        }
    }
}
