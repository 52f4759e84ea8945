/*
 * Exercises ReferenceCatalogGateway's folder moves and deletes against a throwaway PostgreSQL
 * database holding the two catalog tables. The test builds a three-level folder chain and files
 * two references. It then checks that an invalid move is refused with the tree unchanged, and that
 * deleting the middle folder reattaches its child and leaves no filed references. The database and
 * its schema are created first, and the finally clears pools and drops the database.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.RPC.Exceptions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Catalog folder edits the application server runs (MoveReferenceCatalogFolder,
    /// DeleteReferenceCatalogFolder, MoveReferenceCatalogItem): a folder can't go under its own
    /// subfolder; a deleted folder's subfolders move up and its references become unfiled.
    /// </summary>
    public class ReferenceCatalogFolderEditPostgreSqlTests
    {
        [Fact]
        public void FolderEditsKeepTheTreeWhole()
        {
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    // Folders are keyed by an integer PK and point to their parent by ParentID;
                    // root folders use 0.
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

                    // 1 Root > 2 Parts > 3 Bolts
                    Guid partsGuid = Guid.NewGuid();
                    // The tuples are PK, Guid, Name and ParentID, giving the chain 1 > 2 > 3.
                    foreach (var folder in new[] { (1, Guid.NewGuid(), "Root", 0), (2, partsGuid, "Parts", 1), (3, Guid.NewGuid(), "Bolts", 2) })
                    {
                        var insert = InsertQueryBuilder.Create(database.GetTableName("ReferenceCatalog"), database);
                        insert.SetFieldValue(insert.Field("PK"), folder.Item1);
                        // Guid and string values go through insert.Escape, while the integers are
                        // passed as they are.
                        insert.SetFieldValue(insert.Field("Guid"), insert.Escape(folder.Item2));
                        insert.SetFieldValue(insert.Field("Name"), insert.Escape(folder.Item3));
                        insert.SetFieldValue(insert.Field("ParentID"), folder.Item4);
                        insert.ExecuteNonQuery();
                    }

                    var gateway = new ReferenceCatalogGateway(database, null);
                    // Reference 10 is filed in folder 1 and then in folder 2. The end checks find
                    // folder 1 with no items, so the second call replaces the first filing.
                    gateway.MoveReferenceCatalogItem(10, 1);
                    gateway.MoveReferenceCatalogItem(10, 2);
                    gateway.MoveReferenceCatalogItem(11, 2);

                    // Folder 3 is a grandchild of folder 1, so moving 1 under 3 would make a loop.
                    // The fault names its type, and folder 1 keeps parent 0.
                    var fault = Assert.Throws<ServiceDetailException>(() => gateway.MoveFolder(1, 3));
                    Assert.Contains(nameof(FaultType.MovingCatalogFolderInItselfError), fault.Type);
                    Assert.Equal(0, gateway.GetReferenceCatalog(1, false).ParentId);

                    // Id 0 with the Guid finds the folder by Guid. Deleting it again by its id
                    // returns false because it is already gone.
                    Assert.True(gateway.DeleteFolder(new GuidKey(0, partsGuid)));
                    Assert.False(gateway.DeleteFolder(new GuidKey(2, partsGuid)));

                    var catalog = gateway.GetReferenceCatalog(false, false);
                    // Folder 3 now hangs under folder 1, and references 10 and 11, which were
                    // filed only in folder 2, are unfiled.
                    Assert.Equal(new[] { 1, 3 }, catalog.Select(f => f.Key.Id));
                    Assert.Equal(1, catalog[1].ParentId);
                    Assert.All(catalog, f => Assert.Empty(f.Items));
                }
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
