/*
 * Checks WorkingPagesGateway's save, read, list, move, delete, export and import calls against a
 * throwaway PostgreSQL database. CreateTables builds the page table with a sequence-backed
 * identity key, the two page-to-user tables through CreateIntTable, and the page configuration
 * table. The one test then drives the gateway calls in turn on two pages, each step relying on the
 * state the previous one left. WithDatabase creates the database and schema, opens a session for
 * the job, and drops the database in its finally after clearing pools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// A saved working page reads back with its data, XML and links; a new page goes after the
    /// others, moving changes the order, deleting removes the page, an exported page imports back
    /// under its Guid.
    /// </summary>
    public class WorkingPagesGatewayTests
    {
        /// <summary>
        /// Two pages are saved: First with data, XML and users, and Second empty. First is read
        /// back, the pair is reordered and First is deleted. Second is then exported, deleted and
        /// imported again.
        /// </summary>
        [Fact]
        public void PageIsSavedReadMovedAndDeleted()
        {
            WithDatabase(database =>
            {
                CreateTables(database);
                var gateway = new WorkingPagesGateway(database, ClientSessionData.CreateAdministratorSession());

                // AccessUsers holds user 7; StartPageUsers holds 0, which reads back as
                // IsCommonStartPage being true.
                var first = new WorkingPage { Name = "First", Data = new byte[] { 1, 2, 3 }, XmlData = "<page/>", AccessUsers = new List<int> { 7 }, StartPageUsers = new List<int> { 0 } };
                // SavePage returns the new page's key. Its Id is used for the data reads and its
                // Guid for the lookups.
                GuidKey firstKey = gateway.SavePage(first);
                GuidKey secondKey = gateway.SavePage(new WorkingPage { Name = "Second" });

                // Id 0 with the Guid looks the page up by Guid alone.
                WorkingPage read = gateway.GetPage(new GuidKey(0, firstKey.Guid));
                Assert.Equal("First", read.Name);
                // Binary data and XML are read by id through their own calls, apart from GetPage.
                Assert.Equal(new byte[] { 1, 2, 3 }, gateway.GetPageData(firstKey.Id));
                Assert.Equal("<page/>", gateway.GetWorkingPageDataXml(firstKey.Id));
                Assert.Equal(new[] { 7 }, read.AccessUsers);
                Assert.True(read.IsCommonStartPage);

                // The page saved later is listed after the first one.
                Assert.Equal(new[] { "First", "Second" }, gateway.GetPages(new List<PageType> { PageType.Windows }, true, false, null, true).Select(p => p.Name));
                // Moving Second by -1 puts it ahead of First, and the gateway reports true.
                Assert.True(gateway.MovePage(secondKey.Id, -1));
                Assert.Equal(new[] { "Second", "First" }, gateway.GetPages(null, false, false, null, true).Select(p => p.Name));

                Assert.True(gateway.DeletePage(firstKey.Id));
                Assert.Null(gateway.GetPage(new GuidKey(0, firstKey.Guid)));

                // The page is exported before it is deleted. Importing the exported data brings it
                // back under the same Guid, so the lookup by Guid works again.
                var exported = gateway.Export(new List<int> { secondKey.Id });
                Assert.True(gateway.DeletePage(secondKey.Id));
                Assert.Equal("Second", gateway.Import(exported).Single().Name);
                Assert.Equal("Second", gateway.GetPage(new GuidKey(0, secondKey.Guid)).Name);
            });
        }

        private static void CreateTables(DatabaseGateway database)
        {
            var pages = new CreateTableQueryBuilder(database.GetTableName(SystemTables.WorkingPages.ToString()), database);
            pages.SequenceName = "SQ_WorkingPages";
            pages.AddIndentityField(Fields.WorkingPages.PK);
            pages.AddField(Fields.WorkingPages.Guid, ParameterTypeId.UniqueIdentifier);
            // The six integer columns share one AddField call.
            foreach (var field in new[] { Fields.WorkingPages.UserID, Fields.WorkingPages.Order, Fields.WorkingPages.ConfigurationUseType, Fields.WorkingPages.LastEditorID, Fields.WorkingPages.AccessType, Fields.WorkingPages.PageType })
                pages.AddField(field, ParameterTypeId.Int, 0, true);
            pages.AddField(Fields.WorkingPages.Name, ParameterTypeId.NVarChar, 255, true);
            pages.AddField(Fields.WorkingPages.Comment, ParameterTypeId.NVarChar, 255, true);
            pages.AddField(Fields.WorkingPages.DataXml, ParameterTypeId.Text, 0, true);
            pages.AddField(Fields.WorkingPages.Data, ParameterTypeId.VarBinary, 0, true);
            pages.AddField(Fields.WorkingPages.Icon, ParameterTypeId.VarBinary, 0, true);
            pages.AddField(Fields.WorkingPages.AlwaysVisible, ParameterTypeId.Boolean, 0, true);
            pages.AddField(Fields.WorkingPages.LastEditDate, ParameterTypeId.DateTime, 0, true);
            pages.ExecuteNonQuery();

            CreateIntTable(database, SystemTables.WorkingPageAccessUsers, Fields.WorkingPageAccessUsers.PageID, Fields.WorkingPageAccessUsers.UserID);
            CreateIntTable(database, SystemTables.StartPageUsers, Fields.StartPageUsers.WorkingPageID, Fields.StartPageUsers.UserID);

            // Configurations get their own sequence-backed key and link a page to a configuration
            // by id and Guid.
            var configurations = new CreateTableQueryBuilder(database.GetTableName(SystemTables.WorkingPageConfigurations.ToString()), database);
            configurations.SequenceName = "SQ_WorkingPageConfigurations";
            configurations.AddIndentityField(Fields.WorkingPageConfigurations.PK);
            configurations.AddField(Fields.WorkingPageConfigurations.WorkingPageID, ParameterTypeId.Int, 0, true);
            configurations.AddField(Fields.WorkingPageConfigurations.ConfigurationID, ParameterTypeId.Int, 0, true);
            configurations.AddField(Fields.WorkingPageConfigurations.ConfigurationGuid, ParameterTypeId.UniqueIdentifier, 0, true);
            configurations.ExecuteNonQuery();
        }

        /// <summary>
        /// Generic over the field enum so that each link table's own field enum can name its two
        /// integer columns.
        /// </summary>
        private static void CreateIntTable<TEnum>(DatabaseGateway database, SystemTables table, TEnum pageField, TEnum userField) where TEnum : Enum
        {
            var create = new CreateTableQueryBuilder(database.GetTableName(table.ToString()), database);
            create.AddField(pageField, ParameterTypeId.Int, 0, false);
            create.AddField(userField, ParameterTypeId.Int, 0, false);
            create.ExecuteNonQuery();
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            string name = "docs_wp021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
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
                // Pooled connections are cleared so the drop is not blocked.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
