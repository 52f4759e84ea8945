/*
 * Replaces the text Action column of data log tables with an integer EventType column. Run goes
 * through each description whose table exists and handles only tables whose Action field passes
 * the string-type check. For each such table it adds EventType as a not-null Int defaulting to 0,
 * then fills it from Action with one CASE update over all rows. Finally it deletes the Action
 * column. The order matters because EventType must exist before it is filled, and Action must
 * still be present while it is read.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertDataLogEventTypeAction : SetupAction
    {
        // Не используем константу из DataLogEventType, потому как не хотим, чтобы изменение порядка перечисления нас заставили менять 
        private const string _oldField = "Action";
        /// <summary>
        /// Action texts as stored in the log tables; Run maps each one to a fixed integer code in
        /// the CASE expression.
        /// </summary>
        private const string _undefined = "Undefined";
        private const string _create = "CREATE_OBJECT";
        private const string _update = "UPDATE_OBJECT";
        private const string _delete = "DELETE_OBJECT";
        private const string _checkinObject = "CHECKIN_OBJECT";
        private const string _checkoutObject = "CHECKOUT_OBJECT";
        private const string _checkoutUndoObject = "CHECKOUT_UNDO";
        private const string _moveToRecycleBin = "MOVE_TO_RECYCLEBIN";
        private const string _deleteFromRecycleBin = "DELETE_FROM_RECYCLEBIN";
        private const string _restoreFromRecycleBin = "RESTORE_FROM_RECYCLEBIN";
        private const string _createLink = "CREATE_LINK";
        private const string _updateLink = "UPDATE_LINK";
        private const string _deleteLink = "DELETE_LINK";
        private const string _addSignature = "ADD_SIGNATURE";
        private const string _updateSignature = "UPDATE_SIGNATURE";
        private const string _deleteSignature = "DELETE_SIGNATURE";
        private const string _setSignature = "SET_SIGNATURE";
        private const string _createNewVersionOfSignature = "NEW_VERSION_SIGNATURE";
        private const string _updateObjectStage = "UPDATE_OBJECT_STAGE";
        private const string _setAccess = "SET_ACCESS";
        private const string _clearAccess = "CLEAR_ACCESS";

        public ConvertDataLogEventTypeAction()
        {
        }

        /// <summary>
        /// The session's gateway is used for the table list, the new column and the update, while
        /// naming and the type check use the Database property.
        /// </summary>
        protected override void Run(DatabaseSession session)
        {
            DatabaseGateway database = session.Database;

            // EventType is the column being added and Action the one being replaced; both names go
            // through Naming for use in SQL.
            string eventTypeFieldName = Database.Naming.GetFieldName("EventType");
            string actionFieldName = Database.Naming.GetFieldName(_oldField);

            // Проходим по существующим дневникам
            foreach (DataLogTableDescription description in DataLogTableDescriptionReader.GetTableDescriptions(database)
                .Where(t => t.DataLogTableExists))
            {
                // The database table name is used by the alter, update and delete; the raw log
                // name is used by the type check.
                string tableName = this.Database.Naming.GetTableName(description.DataLogTableName);

                // Если в нем есть поле Action
                if (TableDescriptionQuery.CheckFieldStringType(description.DataLogTableName, _oldField, Database))
                {
                    //Добавить поле EventType
                    Batch batch = new Batch(Database);
                    // Not null with default 0, so rows that already exist get a value when the
                    // column is added. The same 0 is used for Undefined and for the Else branch.
                    batch.AddQuery(new AlterFieldQueryBuilder(tableName, eventTypeFieldName, ParameterTypeId.Int, database, null)
                    {
                        Nullable = false,
                        DefaultValue = "0",
                    });
                    batch.Execute();

                    // The quoted-literal template depends on the server: Oracle wraps {0} with
                    // TranslateUsingNCharCs, and other servers escape it as a plain string
                    // literal.
                    bool isOracle = (database.DatabaseServer == DatabaseServerType.Oracle);

                    // The template is built once with a {0} placeholder, and string.Format then
                    // puts each Action name into it for the WHEN branches.
                    string escapedTemplate = isOracle
                        ? database.SystemFunctions.TranslateUsingNCharCs("{0}")
                        : (string)database.Escape("{0}");

                    //Обновить поле EventType в соответствии с Action
                    var updateQueryBuilder = UpdateQueryBuilder.Create(tableName, database);
                    // The CASE maps each known text to its code. The codes do not follow the
                    // constant order; for example DELETE_OBJECT maps to 6, after CHECKOUT_UNDO at
                    // 5. A row with Action CREATE_LINK gets 7, and any text not listed falls to
                    // Else and gets 0.
                    CaseField fieldValue = CaseFieldBuilder.BuildTemplateForField(updateQueryBuilder, actionFieldName, string.Empty)
                        .When(string.Format(escapedTemplate, _undefined), false).Then(0, true)
                        .When(string.Format(escapedTemplate, _create), false).Then(1, true)
                        .When(string.Format(escapedTemplate, _update), false).Then(2, true)
                        .When(string.Format(escapedTemplate, _checkinObject), false).Then(3, true)
                        .When(string.Format(escapedTemplate, _checkoutObject), false).Then(4, true)
                        .When(string.Format(escapedTemplate, _checkoutUndoObject), false).Then(5, true)
                        .When(string.Format(escapedTemplate, _delete), false).Then(6, true)
                        .When(string.Format(escapedTemplate, _createLink), false).Then(7, true)
                        .When(string.Format(escapedTemplate, _updateLink), false).Then(8, true)
                        .When(string.Format(escapedTemplate, _deleteLink), false).Then(9, true)
                        .When(string.Format(escapedTemplate, _moveToRecycleBin), false).Then(10, true)
                        .When(string.Format(escapedTemplate, _deleteFromRecycleBin), false).Then(11, true)
                        .When(string.Format(escapedTemplate, _restoreFromRecycleBin), false).Then(12, true)
                        .When(string.Format(escapedTemplate, _addSignature), false).Then(13, true)
                        .When(string.Format(escapedTemplate, _updateSignature), false).Then(14, true)
                        .When(string.Format(escapedTemplate, _deleteSignature), false).Then(15, true)
                        .When(string.Format(escapedTemplate, _setSignature), false).Then(16, true)
                        .When(string.Format(escapedTemplate, _createNewVersionOfSignature), false).Then(17, true)
                        .When(string.Format(escapedTemplate, _updateObjectStage), false).Then(18, true)
                        .When(string.Format(escapedTemplate, _setAccess), false).Then(19, true)
                        .When(string.Format(escapedTemplate, _clearAccess), false).Then(20, true)
                        .Else(0, true);

                    // Typed as Int so the CASE result is written as an integer. There is no WHERE
                    // term, so every row in the table is updated.
                    updateQueryBuilder.SetFieldValue(eventTypeFieldName, fieldValue, ParameterTypeId.Int);
                    updateQueryBuilder.ExecuteNonQuery();
                    //Удалить поле Action
                    DeleteColumnAction deleteColumnAction = new DeleteColumnAction(tableName, _oldField) { Database = database };
                    // Runs after the update has read Action for all rows, so the codes are stored
                    // before the text column is removed.
                    deleteColumnAction.Run();
                }
            }
        }

        /// <summary>
        /// No Visible or Name override here, so only the comment text comes from resources.
        /// </summary>
        public override string ActionComment
        {
            get { return Strings.Texts.ConvertDataLogEventTypeAction; }
        }
    }
}
