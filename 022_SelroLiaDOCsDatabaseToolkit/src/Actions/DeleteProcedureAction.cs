/*
 * Builds a DROP PROCEDURE statement for a dbo procedure on SQL Server when OBJECT_ID finds it. On
 * other servers, or when the procedure is absent, the returned query is null.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteProcedureAction : QueryAction
    {
        private string _procName;

        public DeleteProcedureAction(string procName, string resource)
            : base(resource)
        {
            _procName = procName;
        }

        protected override string GetQuery(DatabaseSession session)
        {
            string query = null;
            // Brackets are doubled for the identifier, and quotes are doubled once more inside the
            // OBJECT_ID literal.
            string name = (_procName ?? string.Empty).Replace("]", "]]");
            if (Database.DatabaseServer == DatabaseServerType.SqlServer &&
                Database.ExecuteScalar(string.Format("SELECT OBJECT_ID('[dbo].[{0}]')", name.Replace("'", "''")), -1) != null)
            {
                query = string.Format("DROP PROCEDURE [dbo].[{0}]", name);
            }

            return query;
        }
    }
}
