/*
 * Builds a throwaway PostgreSQL database holding only the three tables the reference catalog
 * needs, and files reference group 10 under Root > Data sets. It then runs MoveReferenceAction
 * with the path Data sets\CRM under a setup root's connection. Afterwards a new gateway reads the
 * catalog back: the existing folders are reused, only CRM is added below Data sets, and the group
 * has moved out of Data sets into CRM. The database is dropped at the end whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part022
{
    /// <summary>
    /// The setup step that files a reference in the reference catalog: the folders of the path are
    /// found or created below the root folder, and the reference leaves the folder it was in.
    /// </summary>
    public class MoveReferenceActionPostgreSqlTests
    {
        /// <summary>
        /// An empty DatabaseAction that only serves as the parent whose open connection the move
        /// runs under.
        /// </summary>
        private sealed class SetupRoot : DatabaseAction
        {
        }

        [Fact]
        public void ReferenceIsMovedIntoPathCreatingOnlyMissingFolders()
        {
            // A GUID-based name, cut to 12 hex characters, keeps concurrent or repeated runs from
            // sharing a database.
            string name = "docs_db022_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                // Created before the catalog table, whose identity field is tied to this sequence
                // through SequenceName.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SEQUENCE " + PostgreSqlDatabaseGateway.DefaultSchema + ".\"ReferenceCatalogSequence\"");
                Guid referenceGuid = Guid.NewGuid();
                // This gateway's session only builds and seeds the schema; it is closed before the
                // action opens its own connection.
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    // Only PK and Guid are created: group PK 10 is stored with referenceGuid,
                    // which is how the action is told which reference to move.
                    var groups = new CreateTableQueryBuilder(database.GetTableName("ParameterGroups"), database);
                    groups.AddField(groups.Field("PK"), ParameterTypeId.Int, 0, false, null);
                    groups.AddField(groups.Field("Guid"), ParameterTypeId.UniqueIdentifier, 0, true, null);
                    groups.ExecuteNonQuery();

                    var folders = new CreateTableQueryBuilder(database.GetTableName("ReferenceCatalog"), database);
                    folders.SequenceName = "ReferenceCatalogSequence";
                    folders.AddIndentityField(folders.Field("PK"));
                    folders.AddField(folders.Field("Guid"), ParameterTypeId.UniqueIdentifier, 0, true, null);
                    folders.AddField(folders.Field("Name"), ParameterTypeId.NVarChar, 255, true, null);
                    folders.AddField(folders.Field("ParentID"), ParameterTypeId.Int, 0, false, null);
                    folders.ExecuteNonQuery();

                    var items = new CreateTableQueryBuilder(database.GetTableName("ReferenceCatalogItems"), database);
                    items.AddField(items.Field("ReferenceCatalogID"), ParameterTypeId.Int, 0, false, null);
                    items.AddField(items.Field("GroupID"), ParameterTypeId.Int, 0, false, null);
                    items.ExecuteNonQuery();

                    var group = InsertQueryBuilder.Create(database.GetTableName("ParameterGroups"), database);
                    group.SetFieldValue(group.Field("PK"), 10);
                    group.SetFieldValue(group.Field("Guid"), group.Escape(referenceGuid));
                    group.ExecuteNonQuery();

                    var gateway = new ReferenceCatalogGateway(database, null);
                    // SaveFolder returns the stored folder with its new Id. Root gets ParentId 0
                    // and Data sets is placed under it, giving the starting tree Root > Data sets.
                    int rootId = gateway.SaveFolder(new ReferenceCatalogFolder { Name = "Root", ParentId = 0 }).Id;
                    int dataSetsId = gateway.SaveFolder(new ReferenceCatalogFolder { Name = "Data sets", ParentId = rootId }).Id;
                    // Puts group 10 into Data sets, so the action has a folder to take it out of.
                    gateway.MoveReferenceCatalogItem(10, dataSetsId);
                }

                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                try
                {
                    // Parent must be set before Run so the step uses root's open connection; the
                    // path starts below Root and does not name it.
                    new MoveReferenceAction(referenceGuid, @"Data sets\CRM") { Parent = root }.Run();
                }
                finally
                {
                    root.CloseConnection();
                }

                // A fresh gateway and session read what the action committed rather than anything
                // left from the seeding session.
                database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    List<ReferenceCatalogFolder> catalog = new ReferenceCatalogGateway(database, null).GetReferenceCatalog(false, false);

                    // Exactly three folders, in this order, shows that Data sets was reused and
                    // not created a second time.
                    Assert.Equal(new[] { "Root", "Data sets", "CRM" }, catalog.Select(f => f.Name));
                    // CRM was created under the existing Data sets folder.
                    Assert.Equal(catalog[1].Key.Id, catalog[2].ParentId);
                    // Data sets no longer lists group 10, which is now the only item in CRM.
                    Assert.Empty(catalog[1].Items);
                    Assert.Equal(new[] { 10 }, catalog[2].Items.Select(i => i.GroupId));
                }
            }
            finally
            {
                // Pooled connections would keep sessions open on the database, and PostgreSQL
                // refuses to drop a database with open sessions, so the pools are cleared first.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
