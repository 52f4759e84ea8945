/*
 * Turns the DESCRIPTION column of data log tables into an nclob column. Run takes the table
 * descriptions from DataLogTableDescriptionReader and, for each one, formats the Oracle block with
 * the table's database name and executes it.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class ConvertDataLogDescriptionColumnTypeAction : SetupAction
    {
        /// <summary>
        /// {0} becomes the table name. The block adds and fills DESCRIPTION_TMP before dropping
        /// DESCRIPTION, which keeps the text, and then renames the new column so it carries the old
        /// name DESCRIPTION.
        /// </summary>
        private const string _oracleConvertDataLogDescriptionColumnTypeQuery =
            @"
            BEGIN
                execute immediate 'ALTER TABLE {0} add DESCRIPTION_TMP nclob';
                execute immediate 'UPDATE {0} SET DESCRIPTION_TMP = TO_NCLOB(DESCRIPTION)';
                execute immediate 'ALTER TABLE {0} DROP COLUMN DESCRIPTION';
                execute immediate 'ALTER TABLE {0} RENAME COLUMN DESCRIPTION_TMP to DESCRIPTION';
            END;";

        protected override void Run(DatabaseSession session)
        {
            // One block is executed per returned description, in the order the reader gives them.
            var dataLogTableDescriptions = DataLogTableDescriptionReader.GetExistsTableDescriptions(Database);

            foreach (DataLogTableDescription dataLogTableDescription in dataLogTableDescriptions)
            {
                ConvertDataLogDescriptionColumnType(dataLogTableDescription.DataLogTableName);
            }
        }

        private void ConvertDataLogDescriptionColumnType(string dataLogTableName)
        {
            // The log name goes through Naming before being placed into the template, so the block
            // uses the table's database name.
            var dataLogTable = Database.Naming.GetTableName(dataLogTableName);

            string strAlter = string.Format(_oracleConvertDataLogDescriptionColumnTypeQuery, dataLogTable);

            Database.ExecuteNonQuery(strAlter);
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
            get { return Strings.Texts.ConvertDataLogDescriptionColumnType; }
        }

        public override string ActionComment
        {
            get { return Name; }
        }
    }
}
