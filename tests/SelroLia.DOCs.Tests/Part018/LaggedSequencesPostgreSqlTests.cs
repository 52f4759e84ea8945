using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// The rule the setup's sequence reset rests on: a sequence lags only when its last value is
    /// below the largest key its table holds. A sequence that handed out every key is left alone;
    /// a lagging one is restarted past the largest key (at it, the next insert would repeat it).
    /// </summary>
    public class LaggedSequencesPostgreSqlTests
    {
        [Fact]
        public void SequenceLagsOnlyBehindItsTablesLargestKey()
        {
            string name = "docs_seq018_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                string db = ServerConnectionString + ";Database=" + name;
                Execute(db, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                Execute(db, "CREATE SEQUENCE dbo.\"SQ_Items\"; CREATE TABLE dbo.\"Items\" (\"PK\" integer NOT NULL DEFAULT nextval('dbo.\"SQ_Items\"'), \"Name\" text);" +
                    " INSERT INTO dbo.\"Items\" (\"Name\") VALUES ('a'), ('b'), ('c');");

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    var current = SequencesInfoReader.GetLaggedSequences(database);
                    SequencesInfoReader.CalcMaxColumnValues(database, current);
                    Assert.Equal(3L, current.Single().LastValue);
                    Assert.False(current.Single().IsLagged);

                    // Rows written with keys the sequence never gave (a restore, an import).
                    database.ExecuteNonQuery("INSERT INTO dbo.\"Items\" (\"PK\", \"Name\") VALUES (10, 'd')");
                    var behind = SequencesInfoReader.GetLaggedSequences(database);
                    SequencesInfoReader.CalcMaxColumnValues(database, behind);
                    Assert.Equal(10L, behind.Single().MaxColumnValue);
                    Assert.True(behind.Single().IsLagged);

                    // The update run's reset restarts it past that key.
                    ResetSequencesAction.ResetSequences(database, behind);
                    Assert.Equal(11L, database.ExecuteScalar("SELECT nextval('dbo.\"SQ_Items\"')"));
                }
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

        // A sequence two tables take their keys from is restarted past the largest key of either
        // table, whichever of them holds it.
        [Fact]
        public void ASharedSequenceIsResetPastTheLargestKeyOfAllItsTables()
        {
            string name = "docs_seq018_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            string sequence = "SQ_Shared" + name.Substring(12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                string db = ServerConnectionString + ";Database=" + name;
                Execute(db, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                Execute(db, "CREATE SEQUENCE dbo.\"" + sequence + "\";" +
                    " CREATE TABLE dbo.\"Orders\" (\"PK\" integer NOT NULL DEFAULT nextval('dbo.\"" + sequence + "\"'));" +
                    " CREATE TABLE dbo.\"Invoices\" (\"PK\" integer NOT NULL DEFAULT nextval('dbo.\"" + sequence + "\"'));");

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    database.ExecuteNonQuery("INSERT INTO dbo.\"Orders\" (\"PK\") VALUES (20)");
                    Assert.True(SequencesManager.ResetSequence(database, sequence));
                    Assert.Equal(21L, database.ExecuteScalar("SELECT nextval('dbo.\"" + sequence + "\"')"));

                    database.ExecuteNonQuery("INSERT INTO dbo.\"Invoices\" (\"PK\") VALUES (40)");
                    Assert.True(SequencesManager.ResetSequence(database, sequence));
                    Assert.Equal(41L, database.ExecuteScalar("SELECT nextval('dbo.\"" + sequence + "\"')"));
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
