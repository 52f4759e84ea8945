/*
 * Builds a DROP FUNCTION statement for a dbo function on SQL Server when OBJECT_ID finds it. On
 * other servers, or when the function is absent, the returned query is null.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class DeleteFunctionAction : QueryAction
    {
        private string _functionName;

        public DeleteFunctionAction(string functionName, string resource)
            : base(resource)
        {
            _functionName = functionName;
        }

        protected override string GetQuery(DatabaseSession session)
        {
            string query = null;
            // Closing brackets are doubled for the bracketed identifier, and quotes are doubled
            // again inside the OBJECT_ID literal. For example, a]b becomes [dbo].[a]]b] in the
            // DROP statement.
            string name = (_functionName ?? string.Empty).Replace("]", "]]");
            if (Database.DatabaseServer == DatabaseServerType.SqlServer &&
                Database.ExecuteScalar(string.Format("SELECT OBJECT_ID('[dbo].[{0}]')", name.Replace("'", "''")), -1) != null)
            {
                query = string.Format("DROP FUNCTION [dbo].[{0}]", name);
            }

            return query;
        }
    }
}
