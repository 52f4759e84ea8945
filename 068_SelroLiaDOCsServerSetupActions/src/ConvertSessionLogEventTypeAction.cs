/*
 * Converts the text EventType column of the sessions log table into an integer column. It stops at
 * once unless the column is still of string type. Otherwise it adds a nullable integer temporary
 * column and fills it with a CASE expression that maps each known event text to a code. It then
 * drops the old column, renames the temporary column to the old name and applies the system
 * table's definition of that field. These steps must run in this order, because the rename needs
 * the old column gone first.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData.Decorator;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertSessionLogEventTypeAction : SetupAction
    {
        /// <summary>
        /// Temporary column. It exists only between the update and the rename below, which gives it
        /// the EventType name.
        /// </summary>
        private const string _tempField = "EventType2";
        private const string _eventTypeField = "EventType";

        /// <summary>
        /// Stored event texts. The CASE below maps each one to a fixed code from 1 to 4.
        /// </summary>
        private const string _loginSuccessful = "LOGIN_SUCCESSFUL";
        private const string _loginFailed = "LOGIN_FAILED";
        private const string _logout = "LOGOUT";
        private const string _timeoutExpired = "TIMEOUT_EXPIRED";

        protected override void Run(DatabaseSession session)
        {
            DatabaseGateway database = session.Database;

            string sessionLogTableName = Database.Naming.GetTableName(SystemTables.SessionsLog.EnumToString());
            string sessionLogEventTypeFieldName = Database.Naming.GetFieldName(_eventTypeField);
            string sessionLogTempFieldName = Database.Naming.GetFieldName(_tempField);

            // Only a string-typed EventType column is converted. Any other type leaves the table
            // untouched.
            var canConvert = TableDescriptionQuery.CheckFieldStringType(SystemTables.SessionsLog.EnumToString(), _eventTypeField, Database);
            if (!canConvert)
            {
                return;
            }

            var changeFieldBatch = new Batch(Database);
            // The column is nullable so it can be added to a table that already has rows, before
            // the update fills it.
            changeFieldBatch.AddQuery(new AlterFieldQueryBuilder(sessionLogTableName, sessionLogTempFieldName, ParameterTypeId.Int, database)
            {
                Nullable = true,
            });
            changeFieldBatch.Execute();

            var serverType = database.DatabaseServer;
            // The "{0}" placeholder is filled by string.Format for each compared value. On SQL
            // Server the value is passed through TranslateUsingNCharCs; on other servers it is
            // escaped as a literal.
            var templatePattern = serverType == DatabaseServerType.SqlServer ? database.SystemFunctions.TranslateUsingNCharCs("{0}") : (string)database.Escape("{0}");
            var updateQuery = UpdateQueryBuilder.Create(sessionLogTableName, database);
            // Example: "LOGOUT" becomes 3, and the digit text "3" also becomes 3, so rows that
            // already hold a numeric code keep it. Any other text becomes 0.
            var updatedValue = CaseFieldBuilder.BuildTemplateForField(updateQuery, sessionLogEventTypeFieldName, "")
                .When(string.Format(templatePattern, _loginSuccessful)).Then(1)
                .When(string.Format(templatePattern, _loginFailed)).Then(2)
                .When(string.Format(templatePattern, _logout)).Then(3)
                .When(string.Format(templatePattern, _timeoutExpired)).Then(4)
                .When(string.Format(templatePattern, "1")).Then(1)
                .When(string.Format(templatePattern, "2")).Then(2)
                .When(string.Format(templatePattern, "3")).Then(3)
                .When(string.Format(templatePattern, "4")).Then(4)
                .Else(0);
            updateQuery.SetFieldValue(sessionLogTempFieldName, updatedValue, ParameterTypeId.NVarChar);

            // No term is added to the update, so every row of the table gets its code.
            updateQuery.ExecuteNonQuery(false);

            // The old column must be dropped before the rename, or the new name would clash with
            // it.
            new DeleteColumnAction("SessionsLog", _eventTypeField) { Database = database }.Run();
            new RenameFieldAction("SessionsLog", _tempField, _eventTypeField, true) { Database = database }.Run();
            // Applies the registered definition of the SessionsLog EventType field to the renamed
            // integer column.
            new AlterSystemTableFieldAction(SystemTables.SessionsLog, _eventTypeField) { Database = database }.Run();
        }

        public override string ActionComment => Strings.Texts.ConvertSessionLogEventTypeAction;
    }
}
