/*
 * Converts the text EventType column of the parameter groups log into an integer column, using the
 * same steps as the session log conversion. It stops unless the column is still string-typed. It
 * then adds a nullable integer temporary column and fills it through a CASE expression that maps
 * 13 event texts to codes 1 to 13. After that it drops the old column, renames the temporary one
 * to EventType and applies the system table's field definition. The drop must come before the
 * rename so the name is free.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData.Decorator;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertStructureLogEventTypeAction : SetupAction
    {
        /// <summary>
        /// Temporary column name. The rename at the end turns it into EventType.
        /// </summary>
        internal const string tempField = "EventType2";
        private const string _eventTypeField = "EventType";

        /// <summary>
        /// Event texts stored in the log. The CASE below gives each listed reference, parameter,
        /// class and access event its own integer code.
        /// </summary>
        internal const string Undefined = "Undefined";
        internal const string Create = "CREATE_REFERENCE";
        internal const string Update = "UPDATE_REFERENCE";
        internal const string Delete = "DELETE_REFERENCE";
        internal const string Enable = "ENABLE_REFERENCE";
        internal const string Disable = "DISABLE_REFERENCE";

        internal const string CreateParameter = "CREATE_PARAMETER";
        internal const string UpdateParameter = "UPDATE_PARAMETER";
        internal const string DeleteParameter = "DELETE_PARAMETER";

        internal const string CreateClass = "CREATE_CLASS";
        internal const string UpdateClass = "UPDATE_CLASS";
        internal const string DeleteClass = "DELETE_CLASS";

        internal const string SetAccess = "SET_ACCESS";
        internal const string ClearAccess = "CLEAR_ACCESS";

        protected override void Run(DatabaseSession session)
        {
            DatabaseGateway database = session.Database;

            string structureLogTableName = Database.Naming.GetTableName(SystemTables.ParameterGroupsLog.EnumToString());
            string structureLogEventTypeFieldName = Database.Naming.GetFieldName(_eventTypeField);
            string structureLogTempFieldName = Database.Naming.GetFieldName(tempField);

            // Only a string-typed EventType column is converted. Any other type leaves the table
            // as it is.
            var canConvert = TableDescriptionQuery.CheckFieldStringType(SystemTables.ParameterGroupsLog.EnumToString(), _eventTypeField, Database);
            if (!canConvert)
            {
                return;
            }

            var changeFieldBatch = new Batch(Database);
            // The column is nullable so it can be added to a table that already has rows, before
            // the update sets it.
            changeFieldBatch.AddQuery(new AlterFieldQueryBuilder(structureLogTableName, structureLogTempFieldName, ParameterTypeId.Int, database)
            {
                Nullable = true,
            });
            changeFieldBatch.Execute();

            var serverType = database.DatabaseServer;
            // The "{0}" placeholder is filled with each event text by string.Format. On SQL Server
            // the text goes through TranslateUsingNCharCs; elsewhere it is escaped as a literal.
            var templatePattern = serverType == DatabaseServerType.SqlServer ? database.SystemFunctions.TranslateUsingNCharCs("{0}") : (string)database.Escape("{0}");
            var updateQuery = UpdateQueryBuilder.Create(structureLogTableName, database);
            // Codes follow the order of the When calls. For example, "CREATE_REFERENCE" becomes 1,
            // "DELETE_PARAMETER" becomes 8 and "CLEAR_ACCESS" becomes 13. Any text not listed,
            // including "Undefined", becomes 0.
            var updatedValue = CaseFieldBuilder.BuildTemplateForField(updateQuery, structureLogEventTypeFieldName, "")
                .When(string.Format(templatePattern, Create))
                .Then(1)
                .When(string.Format(templatePattern, Update))
                .Then(2)
                .When(string.Format(templatePattern, Delete))
                .Then(3)
                .When(string.Format(templatePattern, Enable))
                .Then(4)
                .When(string.Format(templatePattern, Disable))
                .Then(5)
                .When(string.Format(templatePattern, CreateParameter))
                .Then(6)
                .When(string.Format(templatePattern, UpdateParameter))
                .Then(7)
                .When(string.Format(templatePattern, DeleteParameter))
                .Then(8)
                .When(string.Format(templatePattern, CreateClass))
                .Then(9)
                .When(string.Format(templatePattern, UpdateClass))
                .Then(10)
                .When(string.Format(templatePattern, DeleteClass))
                .Then(11)
                .When(string.Format(templatePattern, SetAccess))
                .Then(12)
                .When(string.Format(templatePattern, ClearAccess))
                .Then(13)
                .Else(0);
            updateQuery.SetFieldValue(structureLogTempFieldName, updatedValue, ParameterTypeId.NVarChar);

            // No term is added, so every row of the log is updated.
            updateQuery.ExecuteNonQuery(false);

            // Dropping the old column frees its name for the rename on the next line.
            new DeleteColumnAction("ParameterGroupsLog", _eventTypeField) { Database = database }.Run();
            new RenameFieldAction("ParameterGroupsLog", tempField, _eventTypeField, true) { Database = database }.Run();
            // Applies the registered definition of the ParameterGroupsLog EventType field to the
            // renamed integer column.
            new AlterSystemTableFieldAction(SystemTables.ParameterGroupsLog, _eventTypeField) { Database = database }.Run();
        }

        public override string ActionComment => Strings.Texts.ConvertStructureLogEventTypeAction;
    }
}
