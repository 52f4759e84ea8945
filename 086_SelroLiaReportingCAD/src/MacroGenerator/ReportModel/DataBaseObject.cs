using System.Collections.Generic;
using System.Linq;
using SelroLia.Model;
using SelroLia.Reporting.CAD.MacroGenerator.Macros;
using SelroLia.Reporting.CAD.MacroGenerator.ObjectModel;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// Writes the macro's DataBase section into the report document's databases: each database
    /// of the document the macro filled a table of the same name for gets that table's rows as
    /// its records, in place of those it held.
    /// </summary>
    internal class DataBaseObject
    {
        private readonly DataBaseAccessor _dataBase;

        internal DataBaseObject(DataBaseAccessor dataBase)
        {
            _dataBase = dataBase;
        }

        /// <summary>
        /// A record takes a row's values by column name (null where the row has none); a column
        /// the row set that the database lacks is recorded as not found. A table no database of
        /// the document is named after is not written.
        /// </summary>
        internal void Output(Document document)
        {
            if (_dataBase.IsEmpty)
                return;

            foreach (var database in document.GetDatabases())
            {
                var table = _dataBase.GetTable(database.Name);
                if (table == null)
                    continue;

                database.Records.Clear();
                foreach (var row in table.GetRows())
                {
                    foreach (var column in row.Columns.Where(c => !database.Columns.Contains(c)))
                        ExceptionHandler.Instance.DataColumnNotFound(database.Name + "." + column);

                    database.Records.Add(database.Columns.Select(c => row[c]).ToArray());
                }
            }
        }
    }
}
