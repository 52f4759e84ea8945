/*
 * Renames short action names kept in log tables to longer suffixed names. It processes two kinds
 * of table: the Action column of data log tables, and the EventType column of ParameterGroupsLog.
 * Each column is handled only if its type check passes. ConvertTableActionName then runs one
 * update per old-to-new pair.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class ConvertLogActionNames : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            ConvertDataLogActionNames();
            ConvertParameterGroupsLogActionNames();
        }

        private void ConvertDataLogActionNames()
        {
            // Keys are the old stored texts and values their replacements. No new value equals any
            // key, so the order of updates does not matter and a repeated run finds nothing left
            // to change.
            var actionNamesBefore80N = new Dictionary<string, string>
            {
                { "CREATE", "CREATE_OBJECT" },
                { "UPDATE", "UPDATE_OBJECT" },
                { "DELETE", "DELETE_OBJECT" }
            };

            // Only data log tables whose Action field passes the string-type check are converted.
            foreach (DataLogTableDescription description in DataLogTableDescriptionReader.GetExistsTableDescriptions(Database))
            {
                if (TableDescriptionQuery.CheckFieldStringType(description.DataLogTableName, "Action", Database))
                    ConvertTableActionName(description.DataLogTableName, "Action", actionNamesBefore80N);
            }
        }

        private void ConvertParameterGroupsLogActionNames()
        {
            // In this table the EventType column holds text names, so it gets the same text
            // renaming but with the reference suffix.
            string tableName = SystemTables.ParameterGroupsLog.EnumToString();
            string fieldName = "EventType";

            var actionNamesBefore80N = new Dictionary<string, string>
            {
                { "CREATE", "CREATE_REFERENCE" },
                { "UPDATE", "UPDATE_REFERENCE" },
                { "DELETE", "DELETE_REFERENCE" },
                { "ENABLE", "ENABLE_REFERENCE" },
                { "DISABLE", "DISABLE_REFERENCE" }
            };

            if (TableDescriptionQuery.CheckFieldStringType(tableName, fieldName, Database))
                ConvertTableActionName(tableName, fieldName, actionNamesBefore80N);
        }

        /// <summary>
        /// For each pair, sets the column to the new text on rows whose value equals the old one.
        /// For example, a row with UPDATE becomes UPDATE_OBJECT in a data log table, or
        /// UPDATE_REFERENCE in ParameterGroupsLog.
        /// </summary>
        private void ConvertTableActionName(string tableName, string fieldName, Dictionary<string, string> actionNames)
        {
            string fieldNameEscaped = Database.Naming.GetFieldName(fieldName);

            foreach (var item in actionNames)
            {
                // Both texts are turned into escaped SQL literals before being placed in the SET
                // and the comparison.
                string escapedValue = Database.Escape(item.Key).Value;
                string escapedNewValue = Database.Escape(item.Value).Value;

                UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(Database.Naming.GetTableName(tableName), Database);
                updateQueryBuilder
                    .SetFieldValue(fieldNameEscaped, escapedNewValue)
                    .WithStringComparison(fieldNameEscaped, "=", escapedValue)
                    .ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Visible action; its resource Name text is also returned as ActionComment.
        /// </summary>
        public override bool Visible
        {
            get { return true; }
        }

        public override string Name
        {
            get { return Strings.Texts.ConvertLogActionNames; }
        }

        public override string ActionComment
        {
            get { return Name; }
        }
    }
}
