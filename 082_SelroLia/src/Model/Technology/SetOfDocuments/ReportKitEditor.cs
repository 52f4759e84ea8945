/*
 * Keeps an in-memory DataTable in which each row holds one technological object and each column
 * named "Report" plus an id holds a nullable bool choice for that object. DBNull marks a report
 * that can't be generated for the object's class. Rows and columns come from the constructor's
 * reports, from Initialize with existing documents, and from later edits. All of them pass through
 * CreateNewRow and CreateNewColumn, which set defaults only where IsReportEnable allows. Documents
 * are remembered by table cell in _documentMap, and GetDeletedTechnologicalDocument checks that
 * map against the current table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.Model.Technology.SetOfDocuments.Exceptions;

namespace SelroLia.Model.Technology.SetOfDocuments
{
    /// <summary>
    /// Представляет редактор для работы с колонками отчетов.
    /// </summary>
    public class ReportKitEditor : IDisposable, IReportKitEditor
    {
        private readonly DataTable _table;
        /// <summary>
        /// Keyed by column name, for example "Report15" for a report with Id 15. A key stays here
        /// after RemoveReport drops its column, and re-adding that report keeps the first IReport
        /// instance.
        /// </summary>
        private readonly Dictionary<string, IReport> _reportMap;
        /// <summary>
        /// Caches CanGenerateForClass results under keys such as "7^15" (class id 7, report id 15),
        /// so each pair is asked only once.
        /// </summary>
        private readonly Dictionary<string, bool> _reportEnableMap;
        /// <summary>
        /// Maps the table cell a document sits in to that document. Entries are never removed,
        /// which is how deleted documents are found later.
        /// </summary>
        private readonly Dictionary<TablePlace, ITechnologicalDocumentObject> _documentMap;
        /// <summary>
        /// Guids of objects that already have a row. CreateNewRow uses it to refuse a second row
        /// for the same object.
        /// </summary>
        private readonly HashSet<Guid> _registeredTechnologicalObjects;

        public const string MainColumnName = "Object";
        public const string OrderColumnName = "Order";
        public const string FileColumnName = "File";
        
        /// <summary>
        /// Prefix of every report column. GetReports and the row filling use StartsWith on it, and
        /// none of the fixed column names begin with it.
        /// </summary>
        public const string ReportColumnName = "Report";

        public ReportKitEditor(IEnumerable<IReport> reports)
        {
            _table = new DataTable();
            _reportMap = new Dictionary<string, IReport>();
            _reportEnableMap = new Dictionary<string, bool>();
            _documentMap = new Dictionary<TablePlace, ITechnologicalDocumentObject>();
            _registeredTechnologicalObjects = new HashSet<Guid>();

            // Report columns are created with isDefaultSelected false. The table has no rows yet,
            // so only the columns and _reportMap entries are set up.
            CreateColumns(reports);
        }

        /// <inheritdoc />
        public void Initialize(IEnumerable<TechnologicalDocument> documents)
        {
            foreach (var document in documents)
            {
                // Documents without a technological object, or with neither a report nor a file,
                // are skipped inside AddTechnologicalDocument.
                AddTechnologicalDocument(new TechnologicalDocumentObjectAdapter(document));
            }
        }

        /// <inheritdoc />
        public bool? GetValue(IEditorSupportReportsObject technologyElement, IReport report)
        {
            var reportName = GetReportName(report);
            // A report whose column is missing gives null, the same value as a cell that doesn't
            // apply.
            if (_table.Columns.Contains(reportName))
            {
                return technologyElement.GetValueForReport(reportName);
            }

            return null;
        }

        /// <inheritdoc />
        public void SetValue(IEditorSupportReportsObject technologyElement, IReport report, bool? value)
        {
            var reportName = GetReportName(report);
            if (!_table.Columns.Contains(reportName))
            {
                return;
            }

            technologyElement.SetValueForReport(reportName, value);
        }

        /// <inheritdoc />
        public IEnumerable<IEditorSupportReportsObject> GetEditorSupportReportsObjects()
        {
            // Rows are wrapped lazily in table order, so every enumeration makes new wrapper
            // objects.
            return _table.Rows.OfType<DataRow>().Select(row => new EditorSupportReportsObject(this, row));
        }

        /// <inheritdoc />
        public IEditorSupportReportsObject AddEditorSupportReportsObject(ISupportReports technologicalObject)
        {
            // Throws EditorAlreadyContainsTechnologicalObjectException if the object's Guid
            // already has a row. Report cells the object's class allows start as true.
            var row = CreateNewRow(technologicalObject, isDefaultSelected: true);
            return new EditorSupportReportsObject(this, row);
        }

        /// <inheritdoc />
        public IEditorSupportReportsObject AddEditorSupportReportsObject(ITechnologicalDocumentObject document)
        {
            // The document may create a row, or set a cell to true in a row that already exists.
            AddTechnologicalDocument(document);

            DataRow equalsRow = null;
            foreach (DataRow row in _table.Rows)
            {
                if (((ISupportReports)row[MainColumnName]).Guid == document.TechnologicalObject.Guid)
                {
                    equalsRow = row;
                    break;
                }
            }

            // The row is looked up by Guid afterwards because AddTechnologicalDocument doesn't
            // return it. If the document was skipped and no row matches, equalsRow stays null.
            return new EditorSupportReportsObject(this, equalsRow);
        }

        /// <inheritdoc />
        public void RemoveEditorSupportReportsObject(ISupportReports technologyElement)
        {
            DataRow equalsRow = null;
            foreach (DataRow row in _table.Rows)
            {
                if ((((ISupportReports)row[MainColumnName]).Guid == technologyElement.Guid))
                {
                    equalsRow = row;
                    break;
                }
            }

            if (equalsRow is null)
            {
                return;
            }

            // Documents registered for this row stay in _documentMap. Since the row is no longer
            // in the table, GetDeletedTechnologicalDocument then reports them.
            _table.Rows.Remove(equalsRow);

            if (_registeredTechnologicalObjects.Contains(technologyElement.Guid))
            {
                // Unregistering the Guid lets the same object be added again later.
                _registeredTechnologicalObjects.Remove(technologyElement.Guid);
            }
        }

        /// <inheritdoc />
        public IEnumerable<IReport> GetReports()
        {
            // Reports are yielded in current column order, so SetReportOrder changes what callers
            // see here.
            var reportColumns = _table.Columns
                .OfType<DataColumn>()
                .Where(c => c.ColumnName.StartsWith(ReportColumnName));

            foreach (var column in reportColumns)
            {
                if (_reportMap.TryGetValue(column.ColumnName, out var report))
                {
                    yield return report;
                }
            }
        }

        /// <inheritdoc />
        public bool AddReport(IReport report, bool isDefaultSelected)
        {
            // A column with this report's name already exists, so nothing is changed and false
            // tells the caller.
            if (_table.Columns[GetReportName(report)] != null)
            {
                return false;
            }

            CreateNewColumn(report, isDefaultSelected);

            return true;
        }

        /// <inheritdoc />
        public void SetReportOrder(IReport report, int index)
        {
            var column = _table.Columns[GetReportName(report)];
            // The index is a position among all columns, including the four fixed ones that are
            // created first. An unknown report is ignored.
            column?.SetOrdinal(index);
        }

        /// <inheritdoc />
        public void RemoveReport(IReport report)
        {
            var column = _table.Columns[GetReportName(report)];
            if (column != null)
            {
                _table.Columns.Remove(column);
            }
        }

        /// <inheritdoc />
        public void SetReportSelected(IReport report, bool value)
        {
            var column = _table.Columns[GetReportName(report)];
            if (column is null)
            {
                return;
            }

            // Only cells holding the opposite bool are flipped. DBNull cells stay null, so a
            // report the object's class can't use is never switched on.
            foreach (var row in _table.Rows.OfType<DataRow>())
            {
                if (row[column] is bool cellValue && cellValue == !value)
                {
                    row[column] = value;
                }
            }
        }

        /// <inheritdoc />
        public ITechnologicalDocumentObject GetDocumentByReport(IEditorSupportReportsObject technologyElement, IReport report)
        {
            // The cast means only wrappers made by this editor are accepted. The lookup finds the
            // document registered for that row and report column, or null.
            return GetTechnologicalDocument(((EditorSupportReportsObject)technologyElement).Row, GetReportName(report));
        }

        /// <inheritdoc />
        public ITechnologicalDocumentObject GetDocument(IEditorSupportReportsObject technologyElement)
        {
            // Looks for a file document in the File column of the object's row.
            return GetTechnologicalDocument(((EditorSupportReportsObject)technologyElement).Row, FileColumnName);
        }

        /// <inheritdoc />
        public IEnumerable<ITechnologicalDocumentObject> GetDeletedTechnologicalDocument()
        {
            foreach (var keyValue in _documentMap)
            {
                var document = keyValue.Key;
                // The cell is gone because its column was removed or its row is no longer in the
                // table, so the document counts as deleted.
                if (!_table.Columns.Contains(document.Column) || _table.Rows.IndexOf(document.Row) == -1)
                {
                    yield return keyValue.Value;
                    continue;
                }

                // A report document also counts as deleted when its cell is false or DBNull. File
                // documents are only dropped when their row or column goes away.
                if (document.Column.StartsWith(ReportColumnName) && !(document.Row[document.Column] is bool value && value))
                {
                    yield return keyValue.Value;
                }
            }
        }

        /// <inheritdoc />
        public bool IsReportEnable(IClassObject classObject, IReport report)
        {
            // A null class or report returns false without caching anything.
            if (classObject == null || report == null)
            {
                return false;
            }

            var key = $"{classObject.Id}^{report.Id}";
            if (_reportEnableMap.TryGetValue(key, out var value))
            {
                return value;
            }

            value = report.CanGenerateForClass(classObject);
            // Add can't throw on a duplicate key because TryGetValue just missed this key.
            _reportEnableMap.Add(key, value);

            return value;
        }

        private void CreateColumns(IEnumerable<IReport> reports)
        {
            _table.Columns.Add(MainColumnName, typeof(object));
            _table.Columns.Add(FileColumnName, typeof(object));
            // The "Guid" column is typed but isn't filled by any method here.
            _table.Columns.Add("Guid", typeof(Guid));
            var orderColumn = _table.Columns.Add(OrderColumnName, typeof(int));
            // Each new row gets the next order number, starting at 0. The numbers follow the order
            // rows were added, not their later position.
            orderColumn.AutoIncrementSeed = 0;
            orderColumn.AutoIncrement = true;

            foreach (var report in reports)
            {
                CreateNewColumn(report, isDefaultSelected: false);
            }
        }

        private DataRow CreateNewRow(ISupportReports technologicalObject, bool isDefaultSelected, bool forFile = false)
        {
            if (_registeredTechnologicalObjects.Contains(technologicalObject.Guid))
            {
                throw new EditorAlreadyContainsTechnologicalObjectException(Messages.TechnologicalObjectAlreadyExist);
            }

            // The Guid is registered before the row is added, so the duplicate check covers the
            // rest of this call too.
            _registeredTechnologicalObjects.Add(technologicalObject.Guid);
            var row = _table.NewRow();
            _table.Rows.Add(row);

            row[MainColumnName] = technologicalObject;

            if (forFile)
            {
                // File rows return with every report cell left DBNull.
                return row;
            }

            var reportColumns = _table.Columns
                .OfType<DataColumn>()
                .Where(c => c.ColumnName.StartsWith(ReportColumnName));

            foreach (var cell in reportColumns)
            {
                if (_reportMap.TryGetValue(cell.ColumnName, out var report)
                    && report != null
                    && IsReportEnable(technologicalObject.Class, report))
                {
                    // Cells of reports that aren't enabled for the class stay DBNull. That null is
                    // what separates "not applicable" from "not selected".
                    row[cell] = isDefaultSelected;
                }
            }

            return row;
        }

        private DataColumn CreateNewColumn(IReport report, bool isDefaultSelected)
        {
            var reportName = GetReportName(report);
            if (!_reportMap.ContainsKey(reportName))
            {
                // An existing map entry is kept, so a report removed and added again keeps its
                // first IReport.
                _reportMap.Add(reportName, report);
            }

            var column = new DataColumn(reportName, typeof(bool));
            _table.Columns.Add(column);
            // AllowDBNull is set after Add. Existing rows start with DBNull in the new column and
            // are only filled below.
            column.AllowDBNull = true;

            foreach (DataRow row in _table.Rows)
            {
                var file = row[FileColumnName] as DOCs.Model.References.Files.FileObject;

                // File rows, and classes the report doesn't apply to, keep DBNull in the new
                // column.
                if (row[MainColumnName] is ISupportReports supportReports
                    && file is null && IsReportEnable(supportReports.Class, report))
                {
                    row[column] = isDefaultSelected;
                }
            }

            return column;
        }

        private void AddTechnologicalDocument(ITechnologicalDocumentObject document)
        {
            // Documents without a technological object, or with neither a report nor a file, are
            // ignored without any error.
            if (document?.TechnologicalObject is null || (document.ReportObject is null && document.FileObject is null))
            {
                return;
            }

            var report = document.ReportObject;
            var file = document.FileObject;

            // When a document has both a report and a file, only the report branch runs.
            if (report != null)
            {
                ISupportReports row = null;
                DataRow equalsRow = null;
                foreach (DataRow tableRow in _table.Rows)
                {
                    // Every row's Object cell holds an ISupportReports, because CreateNewRow
                    // always sets it first.
                    if (((ISupportReports)tableRow[MainColumnName]).Guid == document.TechnologicalObject.Guid)
                    {
                        row = (ISupportReports)tableRow[MainColumnName];
                        equalsRow = tableRow;
                        break;
                    }
                }

                if (row is null)
                {
                    row = document.TechnologicalObject;
                    // A new row gets false in every enabled report cell. The document's own cell
                    // is then set to true below.
                    equalsRow = CreateNewRow(row, isDefaultSelected: false);
                }

                var reportName = GetReportName(report);
                // A report not yet in the table gets a new column, defaulting to false for rows
                // whose class allows it.
                var column = _table.Columns[reportName] ?? CreateNewColumn(report, isDefaultSelected: false);

                if (equalsRow is null)
                {
                    throw new InvalidOperationException(Messages.TechnologyCannotFindSupportReportsObject);
                }

                // A document's existence marks its report as selected for this object.
                equalsRow[column] = true;
                RegisterTechnologicalDocument(document, equalsRow, column.ColumnName);
            }
            else if (file != null)
            {
                // Each file document needs a new row. A second document for a Guid that already
                // has a row makes CreateNewRow throw.
                var row = CreateNewRow(document.TechnologicalObject, isDefaultSelected: false, forFile: true);
                row[FileColumnName] = file;
                RegisterTechnologicalDocument(document, row, FileColumnName);
            }
        }

        private void RegisterTechnologicalDocument(ITechnologicalDocumentObject document, DataRow row, string columnName)
        {
            var key = new TablePlace(row, columnName);
            if (_documentMap.ContainsKey(key))
            {
                // The first document registered for a cell is kept, and later ones for the same
                // cell are ignored.
                return;
            }

            _documentMap[key] = document;
        }

        private ITechnologicalDocumentObject GetTechnologicalDocument(DataRow row, string columnName)
        {
            var key = new TablePlace(row, columnName);

            return _documentMap.TryGetValue(key, out var document) ? document : null;
        }

        private static string GetReportName(IReport report)
        {
           // Builds the column name, for example Id 15 gives "Report15". Every report column
           // lookup depends on this format.
           return ReportColumnName + report.Id;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing the table also ends the rows that existing wrappers and _documentMap keys
            // point to.
            _table.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Key type for _documentMap. Two keys are equal when they hold the same DataRow instance
        /// and the same column name.
        /// </summary>
        private class TablePlace : IEquatable<TablePlace>
        {
            public TablePlace(DataRow row, string columnName)
            {
                Row = row;
                Column = columnName;
            }

            public DataRow Row { get; }

            public string Column { get; }

            /// <inheritdoc />
            public bool Equals(TablePlace other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // DataRow uses reference equality, so a row removed and created again is a
                // different key.
                return Equals(Row, other.Row) && Column == other.Column;
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // The exact type must match, so a subclass instance is never equal to a
                // TablePlace.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((TablePlace)obj);
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the two hashes with the factor 397. A null row or column adds 0,
                    // the same value Equals treats as matching null.
                    return ((Row != null ? Row.GetHashCode() : 0) * 397) ^ (Column != null ? Column.GetHashCode() : 0);
                }
            }
        }
    }
}
