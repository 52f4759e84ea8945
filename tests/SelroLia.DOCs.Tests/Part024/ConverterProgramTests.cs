/*
 * Runs the converter program as a console tool against local PostgreSQL. WriteSettings has the
 * program write its default settings with "new", points source and destination at local databases,
 * and applies any per-test options; "go" then converts. The first test compares the copy's tables
 * and row counts with the source. The second resumes from the Users table and checks which tables
 * were left out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Tests.Helpers;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;

namespace SelroLia.DOCs.Tests.Part024
{
    // The converter program (024 with 025's engine): a product database the setup console made,
    // converted to a new PostgreSQL database, with its settings written by "new".
    public class ConverterProgramTests
    {
        /// <summary>
        /// Each option names a root element of the settings file; one that "new" did not write is
        /// appended, so any element can be set. The run's output is the assert message, so a failed
        /// run shows what the program printed.
        /// </summary>
        static string WriteSettings(ConsoleTool tool, string source, string destination, params (string Option, string Value)[] options)
        {
            var path = Path.Combine(tool.Folder, "converter.xml");
            var (exitCode, output) = tool.Run(path, "new");
            Assert.True(exitCode == 0, output);

            var settings = XDocument.Load(path);
            // Both databases get the same server, port and credentials; only the database name
            // differs.
            foreach (var (element, name) in new[] { ("SourceDatabase", source), ("DestinationDatabase", destination) })
            {
                var database = settings.Root.Element(element);
                database.SetAttributeValue("platform", "PostgreSql");
                database.SetAttributeValue("server", "127.0.0.1");
                database.SetAttributeValue("port", "5432");
                database.SetAttributeValue("database", name);
                database.SetAttributeValue("user", "postgres");
                database.SetAttributeValue("password", "postgres");
                database.SetAttributeValue("databasepassword", "postgres");
                database.SetAttributeValue("databaseFolder", "");
            }
            // No DDX table descriptions ship, so the tables are copied as the source holds them.
            settings.Root.Element("PreserveSourceDatabaseTablesStructure").Value = "true";
            settings.Root.Element("MaxDegreeOfParallelism").Value = "2";
            foreach (var (option, value) in options)
            {
                var element = settings.Root.Element(option);
                if (element == null)
                    settings.Root.Add(element = new XElement(option));
                element.Value = value;
            }
            settings.Save(path);
            return path;
        }

        /// <summary>
        /// Lists the base tables of schema dbo in ordinal order, so the two lists compare element
        /// by element whatever the server's collation.
        /// </summary>
        static List<string> Tables(string database) =>
            Query(database, "SELECT table_name::text FROM information_schema.tables WHERE table_schema = 'dbo' AND table_type = 'BASE TABLE'")
                .Select(r => (string)r[0]).OrderBy(t => t, System.StringComparer.Ordinal).ToList();

        /// <summary>
        /// count(*) comes back as bigint, hence the long cast; names are quoted because unquoted
        /// PostgreSQL identifiers fold to lower case.
        /// </summary>
        static Dictionary<string, long> RowCounts(string database, IEnumerable<string> tables) =>
            tables.ToDictionary(t => t, t => (long)Query(database, $"SELECT count(*) FROM dbo.\"{t}\"").Single()[0]);

        [Fact]
        public void TheCopyHoldsTheSameTablesAndRows()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Converter))
            {
                var source = tool.CreateProductDatabase();
                var destination = tool.NewDatabaseName();
                tool.Databases.Add(destination);
                var settings = WriteSettings(tool, source, destination);

                var (exitCode, output) = tool.Run(settings, "go");

                Assert.True(exitCode == 0, output);
                var tables = Tables(source);
                Assert.Equal(tables, Tables(destination));
                // Only the row count of each table is compared, not the values.
                Assert.Equal(RowCounts(source, tables), RowCounts(destination, tables));
            }
        }

        [Fact]
        public void AResumedConversionCopiesTheTablesFromTheNamedOneOn()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Converter))
            {
                var source = tool.CreateProductDatabase();
                var destination = tool.NewDatabaseName();
                tool.Databases.Add(destination);
                var settings = WriteSettings(tool, source, destination,
                    ("ResumeFromTable", "Users"), ("CreateStoredProcs", "false"), ("PerformMaintenanceActions", "false"));

                var (exitCode, output) = tool.Run(settings, "go");

                Assert.True(exitCode == 0, output);
                var copied = Tables(destination);
                // The tables are taken in name order; those before the named one are left out.
                Assert.Contains("Users", copied);
                // In ordinal order UsersHierarchy sorts after Users, while AccessGroups and
                // ParameterGroups sort before it and must be missing.
                Assert.Contains("UsersHierarchy", copied);
                Assert.DoesNotContain("AccessGroups", copied);
                Assert.DoesNotContain("ParameterGroups", copied);
                // Users itself is copied with all 3 of its rows.
                Assert.Equal(3L, (long)Query(destination, "SELECT count(*) FROM dbo.\"Users\"").Single()[0]);
            }
        }
    }
}
