/*
 * Drops a named foreign key from a table given either as a system table enum or as a plain name.
 * The enum constructor converts the value to its table name and delegates.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteForeignKeyAction : SetupAction
    {
        private string _tableName;
        private string _fkName;

        public DeleteForeignKeyAction(SystemTable systemTable, string fkName) :
            this(AdvancedEnumsExtensions.EnumToString(systemTable), fkName)
        {
        }

        public DeleteForeignKeyAction(string tableName, string fkName)
        {
            _tableName = tableName;
            _fkName = fkName;
        }

        public override bool Visible
        {
            get { return false; }
        }

        protected override void Run(DatabaseSession session)
        {
            new DeleteForeignKeyQueryBuilder(_tableName, _fkName, Database).ExecuteNonQuery();
        }
    }
}
