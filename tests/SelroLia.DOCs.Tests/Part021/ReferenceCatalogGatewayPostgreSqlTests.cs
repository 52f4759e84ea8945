/*
 * Checks ReferenceCatalogGateway's whole-catalog read against a throwaway PostgreSQL database
 * holding the folder table and the filing table. The test inserts two folders and three filing
 * rows, one of which points at a folder that does not exist. It then compares the folders, their
 * parents and their filed references. The database is created with its schema first and dropped in
 * the finally after pools are cleared.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// The whole reference catalog as the export reads it (WriteCatalog): every folder with the
    /// references filed in it; rows filing a reference in a folder that no longer exists are dropped.
    /// </summary>
    public class ReferenceCatalogGatewayPostgreSqlTests
    {
        [Fact]
        public void WholeCatalogHasFoldersWithTheirFiledReferences()
        {
            // A Guid fragment in the name keeps runs apart, and its lowercase hex digits make a
            // name PostgreSQL accepts unquoted.
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    // Folders carry an integer PK, a Guid, a name and a ParentID, with 0 for a
                    // root.
                    var folders = new CreateTableQueryBuilder(database.GetTableName("ReferenceCatalog"), database);
                    folders.AddField(folders.Field("PK"), ParameterTypeId.Int, 0, false, null);
                    folders.AddField(folders.Field("Guid"), ParameterTypeId.UniqueIdentifier, 0, true, null);
                    folders.AddField(folders.Field("Name"), ParameterTypeId.NVarChar, 255, true, null);
                    folders.AddField(folders.Field("ParentID"), ParameterTypeId.Int, 0, false, null);
                    folders.ExecuteNonQuery();

                    var items = new CreateTableQueryBuilder(database.GetTableName("ReferenceCatalogItems"), database);
                    items.AddField(items.Field("ReferenceCatalogID"), ParameterTypeId.Int, 0, false, null);
                    items.AddField(items.Field("GroupID"), ParameterTypeId.Int, 0, false, null);
                    items.ExecuteNonQuery();

                    Guid childGuid = Guid.NewGuid();
                    // The child folder is inserted before the root, so the id order checked below
                    // does not come from insertion order.
                    foreach (var folder in new[] { (2, childGuid, "Standard parts", 1), (1, Guid.NewGuid(), "Root", 0) })
                    {
                        var insert = InsertQueryBuilder.Create(database.GetTableName("ReferenceCatalog"), database);
                        insert.SetFieldValue(insert.Field("PK"), folder.Item1);
                        insert.SetFieldValue(insert.Field("Guid"), insert.Escape(folder.Item2));
                        insert.SetFieldValue(insert.Field("Name"), insert.Escape(folder.Item3));
                        insert.SetFieldValue(insert.Field("ParentID"), folder.Item4);
                        insert.ExecuteNonQuery();
                    }

                    // Each row files reference GroupID in folder ReferenceCatalogID. Folder 99
                    // does not exist, so reference 11 must not appear.
                    foreach (var item in new[] { (2, 10), (2, 12), (99, 11) })
                    {
                        var insert = InsertQueryBuilder.Create(database.GetTableName("ReferenceCatalogItems"), database);
                        insert.SetFieldValue(insert.Field("ReferenceCatalogID"), item.Item1);
                        insert.SetFieldValue(insert.Field("GroupID"), item.Item2);
                        insert.ExecuteNonQuery();
                    }

                    var catalog = new ReferenceCatalogGateway(database, null).GetReferenceCatalog(false, false);

                    // Folders come back by id, root first, and the root has no references filed in
                    // it.
                    Assert.Equal(new[] { 1, 2 }, catalog.Select(f => f.Key.Id));
                    Assert.Empty(catalog[0].Items);
                    Assert.Equal(1, catalog[1].ParentId);
                    Assert.Equal(childGuid, catalog[1].Key.Guid);
                    Assert.Equal("Standard parts", catalog[1].Name);
                    // Item ids are sorted before comparing, since the read order of filing rows is
                    // not what is tested.
                    Assert.Equal(new[] { 10, 12 }, catalog[1].Items.Select(i => i.GroupId).OrderBy(i => i));
                    Assert.All(catalog[1].Items, i => Assert.Equal(2, i.ReferenceCatalogId));
                }
            }
            finally
            {
                // Pooled connections are cleared first so PostgreSQL lets the drop go through.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
