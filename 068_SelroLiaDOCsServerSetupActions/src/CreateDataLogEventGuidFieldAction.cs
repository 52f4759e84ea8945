/*
 * Adds a non-nullable EventGuid column to every existing data log table during setup. Run
 * enumerates the data log tables found in the database and issues one ALTER query per table,
 * executing each one immediately instead of batching them.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateDataLogEventGuidFieldAction : SetupAction
    {
        public override string Name { get; set; } = Strings.Texts.AddDataLogEventGuidField;

        protected override void Run(DatabaseSession session)
        {
            // Only tables reported as existing are handled. An exception on one table ends the
            // loop: tables already handled keep the new column and later ones are not altered.
            var dataLogTableDescriptions = DataLogTableDescriptionReader.GetExistsTableDescriptions(Database);

            foreach (var descr in dataLogTableDescriptions)
                CreateDataLogEventGuidField(descr.DataLogTableName);
        }

        private void CreateDataLogEventGuidField(string dataLogTableName)
        {
            // The default constraint name is built from "DF_", the table name and "_EventGuid" and
            // passed through the naming service. The default is the database's new-guid function.
            // A default is needed because the column is not nullable and the table may already
            // hold rows.
            var eventGuidField = new FieldInfo
            {
                Name = SelroLia.DOCs.DatabaseObjects.Fields.DataLog.EventGuid.EnumToString(),
                Type = Data.ParameterTypeId.Guid,
                Nullable = false,
                DefaultConstraint = Database.Naming.GetConstraintName(@"DF_" + dataLogTableName + @"_EventGuid"),
                DefaultValue = Database.SystemFunctions.NewGuid(),
            };

            var addFieldQuery = new AlterFieldQueryBuilder(dataLogTableName, eventGuidField, Database) { Add = true };

            addFieldQuery.ExecuteNonQuery();
        }

        /// <summary>
        /// Unlike most actions here this one is visible, and ActionComment reuses Name, so changing
        /// Name also changes the comment.
        /// </summary>
        public override bool Visible => true;
        public override string ActionComment => Name;
    }
}
