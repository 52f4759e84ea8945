/*
 * Hidden setup step that runs a conversion script against the access-rights data, chosen by key
 * for the current database server type. It does nothing when the xAccessRights table is missing.
 * Otherwise it looks up the script text and executes it as one non-query batch, with no result
 * read back.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.Queries;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class AccessDirectionConverterAction : SetupAction
    {
        public AccessDirectionConverterAction() 
        { }

        public override bool Visible
        {
            get { return false; }
        }

        protected override void Run(DatabaseSession session)
        {
      // On databases without xAccessRights the script would target a table that is not there, so
      // the step returns without doing any work.
      if (!TableExistsQuery.TableExists(SystemTables.xAccessRights.EnumToString(), session.Database))
        return;

            DatabaseGateway database = session.Database;
            string query = Repository.GetQuery(database.DatabaseServer, "Converter.Accesses.AccessDirectionConverter");
            database.ExecuteNonQuery(query);
        }
    }
}
