/*
 * Runs the structured documents converter executable against a product database made by the setup
 * console. Before the run, SQL adds a structured documents reference and table to that database.
 * The successful run checks that the RTF in each row becomes HTML and that a null row stays null.
 * Because backup is switched on in the settings, it also checks that a data.sql dump is written
 * under the folder's Backup directory. A missing settings file must stop the converter with the
 * same exit code and message the setup console uses. Each test gets its own temp folder and
 * database, both removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Npgsql;
using SelroLia.DOCs.Tests.Helpers;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part073
{
    // The structured documents converter (073) run as a user runs it, on a product database the setup
    // console made, with the setup console's settings file.
    public class RtfToHtmlConverterTests : IDisposable
    {
        // <root>/073_.../bin/<Configuration>, beside the setup console's <root>/070_.../bin/<Configuration>.
        static string ExePath
        {
            get
            {
                var consoleBin = Path.GetDirectoryName(SetupConsole.ExePath);
                // Three levels up from the console's configuration folder is the root, and
                // Path.GetFileName(consoleBin) reuses the same configuration folder name for the
                // converter.
                return Path.GetFullPath(Path.Combine(consoleBin, "..", "..", "..", "073_SelroLiaDOCsStructuredDocumentsR", "bin",
                    Path.GetFileName(consoleBin), "SelroLia.DOCs.StructuredDocumentsRtfHtmlConverter.exe"));
            }
        }

        // The structured documents reference the action converts (its group and rich-text parameter
        // guids), made as a copy of the File servers reference, with three documents.
        const string StructuredDocuments = @"
CREATE TEMP TABLE g AS SELECT * FROM dbo.""ParameterGroups"" WHERE ""TableName"" = 'FileServers';
UPDATE g SET ""PK"" = nextval('dbo.""SQ_ParameterGroups""'), ""Guid"" = '2b610882-d4a3-41b3-859d-8545191f8671',
    ""TableName"" = 'StructuredDocuments', ""LogDataTableName"" = 'LD_StructuredDocuments', ""Caption"" = 'Structured documents';
INSERT INTO dbo.""ParameterGroups"" SELECT * FROM g;
CREATE TEMP TABLE p AS SELECT * FROM dbo.""Parameters"" WHERE ""GroupID"" = (SELECT ""PK"" FROM dbo.""ParameterGroups"" WHERE ""TableName"" = 'FileServers') LIMIT 1;
UPDATE p SET ""PK"" = nextval('dbo.""SQ_Parameters""'), ""Guid"" = '533cbfa4-a165-4c43-9ff2-fe8d648d1e8c', ""GroupID"" = (SELECT ""PK"" FROM g),
    ""FieldName"" = 'RichText', ""Caption"" = 'Rich text';
INSERT INTO dbo.""Parameters"" SELECT * FROM p;
CREATE TABLE dbo.""StructuredDocuments"" (""Id"" integer PRIMARY KEY, ""RichText"" text);
INSERT INTO dbo.""StructuredDocuments"" VALUES
    (1, '{\rtf1\ansi Hello {\b bold}\par}'),
    (2, '{\rtf1\ansi\trowd\cellx1000\cellx2000\intbl A\cell\intbl B\cell\row}'),
    (3, NULL);";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "t17b-rtf-" + Guid.NewGuid().ToString("N"));
        readonly string _database = "t17b_rtf_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public RtfToHtmlConverterTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            // Clearing the pools closes this process's idle connections, and WITH (FORCE) ends any
            // others, so the drop is not blocked.
            NpgsqlConnection.ClearAllPools();
            Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ConvertsTheDocumentsRtfToHtmlAndBacksTheDatabaseUp()
        {
            var (exitCode, output) = SetupConsole.CreateProductDatabase(_folder, _database);
            Assert.True(exitCode == 0, output);
            // Adds the reference, its rich-text parameter and the StructuredDocuments table with
            // an RTF paragraph, an RTF table and a null row.
            Execute(ServerConnectionString + ";Database=" + _database, StructuredDocuments);
            var settingsPath = SetupConsole.WriteSettings(_folder, _database);
            var settings = XDocument.Load(settingsPath);
            // Switches the database backup on and names the database to back up, so the run also
            // writes a dump checked at the end.
            settings.Root.Element("Backup").SetAttributeValue("backupDatabase", "true");
            settings.Root.Element("Backup").SetAttributeValue("database", _database);
            settings.Save(settingsPath);

            (exitCode, output) = SetupConsole.RunProgram(ExePath, settingsPath);

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            // Ordered by Id, so the values line up with rows 1, 2 and 3.
            var documents = Query(_database, "SELECT \"RichText\" FROM dbo.\"StructuredDocuments\" ORDER BY \"Id\"").Select(r => r[0]).ToList();
            // Row 1's plain text and bold group become one margin-less paragraph with strong,
            // inside a div with a 12pt font size.
            Assert.Equal("<div style=\"font-size:12pt;\"><p style=\"margin:0;\">Hello <strong>bold</strong></p></div>", documents[0]);
            // Tables get collapsed borders.
            Assert.Contains("<table style=\"border-collapse: collapse;", (string)documents[1]);
            // A null RichText is left as a database null.
            Assert.Equal(DBNull.Value, documents[2]);
            // Single requires exactly one data.sql anywhere under Backup, and its text must create
            // the test database.
            var backup = Directory.GetFiles(Path.Combine(_folder, "Backup"), "data.sql", SearchOption.AllDirectories).Single();
            Assert.Contains("CREATE DATABASE " + _database, File.ReadAllText(backup));
        }

        [Fact]
        public void AMissingSettingsFileStopsWithExitCodeMinus11()
        {
            var path = Path.Combine(_folder, "missing.xml");

            var (exitCode, output) = SetupConsole.RunProgram(ExePath, path);

            // Low bytes are compared because only they reach the parent on Unix; -11 gives 245.
            Assert.Equal(-11 & 0xFF, exitCode & 0xFF);
            Assert.Contains(string.Format(Texts.ErrorInSettings, path), output);
            Assert.DoesNotContain(Texts.ActionsRunning, output);
        }
    }
}
