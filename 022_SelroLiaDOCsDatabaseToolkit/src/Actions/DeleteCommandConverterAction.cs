/*
 * Hidden setup step that executes a stored conversion script for access-group commands, picked by
 * key for the current database server type. It returns without work when the AccessGroupCommands
 * table does not exist. That lets it run against databases that never had that table.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteCommandConverterAction : SetupAction
    {
        public DeleteCommandConverterAction()
        { }

        public override bool Visible
        {
            get { return false; }
        }

        protected override void Run(DatabaseSession session)
        {
            if (!TableExistsQuery.TableExists(SystemTable.AccessGroupCommands.EnumToString(), session.Database))
                return;

            DatabaseGateway database = session.Database;
            string query = Repository.GetQuery(database.DatabaseServer, "Converter.Accesses.DeleteCommandConverter");
            database.ExecuteNonQuery(query);
        }
    }
}
