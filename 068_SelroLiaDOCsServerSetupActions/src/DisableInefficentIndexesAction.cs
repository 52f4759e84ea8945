/*
 * A visible setup action that, on SQL Server only and only when the gateway setting allows it,
 * reads the indexes the toolkit lists as ineffective for the current database and disables them.
 */
#nullable disable

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class DisableInefficentIndexesAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            if (!SqlDatabaseGateway.AllowDisableInefficientIndexes)
            {
                return;
            }

            var database = session.Database;
            if (database.DatabaseServer != DatabaseServerType.SqlServer)
            {
                return;
            }

            // For the span of the using block, the command timeout is fixed at the long setup
            // timeout. Both the read and the disable run inside it.
            using (new FixValue<int>(database, nameof(DatabaseGateway.CommandTimeout), Timeouts.LongSetupOperationTimeout))
            {
                var list = IndexesToolkit.ReadIneffectiveIndexesListSqlServer(database, database.DatabaseName);
                IndexesToolkit.DisableIneffectiveIndexesSqlServer(database, database.DatabaseName, list);
            }
        }

        public override bool Visible => true;

        public override string ActionComment => Texts.DisableInefficentIndicies;
    }
}
