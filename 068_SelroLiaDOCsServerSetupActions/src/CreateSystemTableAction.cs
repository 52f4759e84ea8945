/*
 * Creates a system table from its stored structure and then fills it with initial rows from a
 * tab-separated text resource. A table can be named by an enum value or a string, and its category
 * comes from TableCategoryReader; GetTableInfo uses the enum overload only when an enum was given.
 * Run throws if no structure is found, and CreateTable either returns or throws when the table
 * already exists, depending on SkipCreationIfExists. Initialization data is optional, and each
 * data row may be dropped by a FillRow subscriber before its insert query runs.
 */
using System;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateSystemTableAction : SetupAction
    {
        private readonly string _tableCategory;
        private readonly string _tableName;
        private readonly Enum _table;

        /// <summary>
        /// When true, an existing table is not recreated and no exception is thrown.
        /// </summary>
        public bool SkipCreationIfExists { get; set; }

        public CreateSystemTableAction(Enum table)
        {
            _table = table;
            _tableName = table.ToString();
            _tableCategory = TableCategoryReader.GetTableCategoryName(table);
        }

        /// <summary>
        /// _table stays null here, so GetTableInfo reads the structure by name.
        /// </summary>
        public CreateSystemTableAction(string tableName)
        {
            _tableName = tableName;
            _tableCategory = TableCategoryReader.GetTableCategoryName(tableName);
        }

        protected override void Run(DatabaseSession session)
        {
            TableInfo tableInfo = GetTableInfo() ?? throw new InvalidOperationException($"The structure of the table '{_tableName}' is not found.");
            CreateTable(tableInfo);
            InitializeTableData(tableInfo);
        }

        private TableInfo GetTableInfo()
        {
            return _table == null
                ? TableInfoReader.Read(Database, _tableName, _tableCategory)
                : TableInfoReader.Read(Database, _table, _tableCategory);
        }

        private void CreateTable(TableInfo tableInfo)
        {
            if (TableExistCache.Instance.CheckTableExists(Database, tableInfo.Name))
            {
                // Returning here still lets Run go on and insert the initialization data into the
                // existing table.
                if (SkipCreationIfExists)
                    return;

                string tableDescription = TableDescriptionQuery.GetTableDescription(tableInfo.Name, Database);
                // Literal backslash-r-backslash-n sequences in the message text are turned into
                // real line breaks.
                throw new Exception(string.Format(Texts.TableAlreadyExists, tableInfo.Name, tableDescription).Replace(@"\r\n", Environment.NewLine));
            }

            string actionLogMessage = "CreateSystemTableAction...CreateTable '" + _tableName + "'";
            DatabaseAction.ActionLogger.Trace(actionLogMessage);

            tableInfo.CreateTable(Database);
        }

        private void InitializeTableData(TableInfo tableInfo)
        {
            // A missing or empty resource means the table is left without initial rows.
            string data = Repository.GetTableInitializationData(TableResourceName);
            if (String.IsNullOrEmpty(data))
                return;
            DatabaseAction.ActionLogger.Trace("...InitializeTableData()");
            try
            {
                FillData(tableInfo, data);
            }
            catch (Exception ex)
            {
                // Any failure while parsing or inserting rows is wrapped in an InvalidResource
                // exception that names the table, with the original kept as the inner exception.
                throw new Exception(String.Format(Texts.InvalidResource, _tableName), ex);
            }
        }

        private string TableResourceName
        {
            // For category "C" and table "T" this gives "Setup.Tables.C.T"; with no category it
            // gives "Setup.Tables.T".
            get
            {
                if (string.IsNullOrEmpty(_tableCategory))
                    return "Setup.Tables." + _tableName;
                return "Setup.Tables." + _tableCategory + "." + _tableName;
            }
        }

        private void FillData(TableInfo table, string data)
        {
            // Rows are split on CRLF only, and the first row holds the tab-separated column names,
            // so at least one data row must follow.
            string[] rows = data.Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (rows.Length < 2)
                throw new ArgumentException(data);
            char[] separators = { '\t' };
            string[] headers = rows[0].Split(separators);
            if (headers.Length < 1)
                throw new ArgumentException(data);
            // Each header is matched to a field by exact name; a header with no match leaves a
            // null entry that fails when its value is set, and that failure is wrapped as
            // InvalidResource.
            var fields = headers.Select(column => table.Fields.Find(f => f.Name == column)).ToArray();

            if (DatabaseAction.ActionLogger.IsTraceEnabled)
            {
                string fieldsString = string.Join(",", table.Fields.ConvertAll(f => f.Name).ToArray());
                DatabaseAction.ActionLogger.Trace("Fields: " + fieldsString);
                DatabaseAction.ActionLogger.Trace($"Rows: {rows.Length}");
            }

            // Subscribers can inspect each row's headers and values and set Cancel to skip its
            // insert.
            EventHandler<FillTableRowEventArgs> handler = FillRow;
            string tableName = Database.Naming.GetTableName(_tableName);
            for (int rowIndex = 1; rowIndex < rows.Length; rowIndex++)
            {
                string[] values = rows[rowIndex].Split(separators);
                // Every row must have as many values as there are headers; for example, an empty
                // last line gives one empty value and fails whenever there are two or more
                // headers.
                if (headers.Length != values.Length)
                    throw new ArgumentException(data);
                if (handler != null)
                {
                    var fillTableRowEventArgs = new FillTableRowEventArgs(headers, values);
                    handler(this, fillTableRowEventArgs);
                    if (fillTableRowEventArgs.Cancel)
                        continue;
                }
                var queryBuilder = InsertQueryBuilder.Create(tableName, Database);
                for (int i = 0; i < headers.Length; i++)
                {
                    // The text is parsed to the field's type where possible; if parsing fails, the
                    // raw string is passed on to Escape instead.
                    queryBuilder.SetFieldValue(fields[i].Name, queryBuilder.Escape(SelroLia.DOCs.Data.ParameterTypeInfo.TryParseString(fields[i].Type, values[i], out object value) ? value : values[i], fields[i].Type,
                        fields[i].Nullable, fields[i].Length, fields[i].Type, false));
                }
                queryBuilder.ExecuteNonQuery(false);
            }
        }

        public event EventHandler<FillTableRowEventArgs> FillRow;

        public override bool Visible => false;
        public override string ActionComment => string.Format(Texts.CreateSystemTableAction, _tableName);
    }
}
