/*
 * Drops one column from a system table in two steps. First it runs the DropColumnObjects stored
 * procedure with the escaped table and column names, on every server except Firebird. Then it
 * always executes the column-delete query. The table can be given either as a SystemTable value or
 * as a raw name.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteSystemTableFieldAction : SetupAction
    {
        private string _table;
        private string _fieldName;
        public DeleteSystemTableFieldAction(SystemTable table, string fieldName)
        {
            // The enum is turned into its string form here, so both constructors leave _table
            // holding a plain name.
            _table = table.EnumToString();
            _fieldName = fieldName;
        }

        public DeleteSystemTableFieldAction(string table, string fieldName)
        {
            _table = table;
            _fieldName = fieldName;
        }

        protected override void Run(DatabaseSession session)
        {
            var spBuilder = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);

            spBuilder.SetParameters(
                spBuilder.Escape(_table), spBuilder.Escape(_fieldName)
                );

            // On Firebird the stored procedure is skipped, but the column drop below still runs.
            if (Database.DatabaseServer != DatabaseServerType.Firebird)
            {
                spBuilder.ExecuteNonQuery(false);
            }

            // The procedure call above always comes before this statement.
            var queryBuilder = new DeleteFieldQueryBuilder(Table(_table), Field(_fieldName), Database);

            queryBuilder.ExecuteNonQuery(false);
        }

        public override bool Visible
        {
            get
            {
                return false;
            }
        }
    }
}
