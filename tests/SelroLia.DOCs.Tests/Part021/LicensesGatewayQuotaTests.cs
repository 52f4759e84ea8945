/*
 * Runs LicensesGateway's quota calls against a throwaway PostgreSQL database that holds just the
 * quota table. WithDatabase creates the database and schema, opens a session for the job, and in
 * its finally clears connection pools and drops the database.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Licence quotas per user and licence: setting a quota twice changes the one row's count,
    /// the quotas read back are the stored ones, deleting removes only that pair.
    /// </summary>
    public class LicensesGatewayQuotaTests
    {
        /// <summary>
        /// Traced: user 5's Client quota is set to 3 and then 7, and must end as one row with 7.
        /// User 5's Editing quota stays 1. User 6's Client quota is set and then deleted, so it
        /// must not come back.
        /// </summary>
        [Fact]
        public void QuotaIsSetOncePerUserAndLicence()
        {
            WithDatabase(database =>
            {
                // The table is named from SystemTables.LicensesQuota so the gateway finds it; all
                // three columns are integers.
                var create = new CreateTableQueryBuilder(database.GetTableName(SystemTables.LicensesQuota.ToString()), database);
                foreach (string column in new[] { "UserId", "LicenseId", "TotalCount" })
                    create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
                create.ExecuteNonQuery();

                var gateway = new LicensesGateway(database, ClientSessionData.CreateAdministratorSession());
                gateway.UpdateQuota(5, LicenseId.Client, 3);
                gateway.UpdateQuota(5, LicenseId.Client, 7);
                gateway.UpdateQuota(5, LicenseId.Editing, 1);
                gateway.UpdateQuota(6, LicenseId.Client, 2);
                gateway.DeleteQuota(6, LicenseId.Client);

                // Sorting by LicenseId fixes the order; both remaining rows belong to user 5.
                var quotas = gateway.ReadQuotas().OrderBy(q => q.LicenseId).Select(q => $"{q.UserId}/{q.LicenseId}:{q.TotalCount}");
                Assert.Equal(new[] { "5/Client:7", "5/Editing:1" }, quotas);
            });
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            string name = "docs_lic021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                    job(database);
            }
            finally
            {
                // Open pooled connections would block the drop.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
