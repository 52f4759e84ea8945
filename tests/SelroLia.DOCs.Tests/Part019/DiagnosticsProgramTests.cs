using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SelroLia.DOCs.Tests.Helpers;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;

namespace SelroLia.DOCs.Tests.Part019
{
    // The diagnostics program (019 with 020's checks) on a product database the setup console made:
    // its settings written by "new", then "info" and "go".
    public class DiagnosticsProgramTests
    {
        // The checks that run on the setup console's database (the reference-files check runs on
        // files in Part050's FileReferenceTests), by their settings name and the description the
        // report shows.
        static readonly (string Type, string Description)[] Checks =
        {
            ("SystemTablesDiagnostics", "System tables"),
            ("SystemColumnsDiagnostics", "System columns"),
            ("DatabaseObjectsDiagnostics", "Database objects"),
            ("TableNamesDiagnostics", "Table names"),
            ("ReferencesLinkedObjectsDiagnostics", "Linked objects of references"),
            ("LinkTableRelationsDiagnostics", "Link table relations"),
            ("ComplexHierarchyCyclesDiagnostics", "Cycles in complex hierarchy"),
            ("ForeignKeysIndexingDiagnostics", "Indexing of foreign keys"),
        };

        // The settings for the database: the checks above, the template's whole list, or the
        // checks named.
        internal static string WriteSettings(ConsoleTool tool, string database, bool wholeTemplate = false, params string[] checks)
        {
            var path = Path.Combine(tool.Folder, "diagnostics.xml");
            var (exitCode, output) = tool.Run(path, "new");
            Assert.True(exitCode == 0, output);

            var settings = XDocument.Load(path);
            var target = settings.Root.Element("TargetDatabase");
            target.SetAttributeValue("platform", "PostgreSql");
            target.SetAttributeValue("server", "127.0.0.1");
            target.SetAttributeValue("port", "5432");
            target.SetAttributeValue("database", database);
            target.SetAttributeValue("user", "postgres");
            target.SetAttributeValue("password", "postgres");
            target.SetAttributeValue("databasepassword", "postgres");
            if (!wholeTemplate)
                settings.Root.Element("DiagnosticProcedures").Elements("Diagnostics")
                    .Where(x => !(checks.Length > 0 ? checks : Checks.Select(c => c.Type)).Contains((string)x.Attribute("type"))).Remove();
            settings.Save(path);
            return path;
        }

        [Fact]
        public void InfoShowsTheDatabaseAndGoReportsEveryCheckTheSettingsList()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.CreateProductDatabase();
                var settings = WriteSettings(tool, database);

                var (exitCode, output) = tool.Run(settings, "info", "go");

                Assert.True(exitCode == 0, output);
                Assert.Contains(database, output);
                Assert.Contains("180003000", output);
                // Each check is reported with a begin and an end line.
                foreach (var (_, description) in Checks)
                    Assert.True(output.Split('\n').Count(l => l.Contains(": " + description)) >= 2, description + "\n" + output);
            }
        }

        // Every check the template lists, in its order, on the setup's database: each one reports
        // no error (the system columns its groups name, the simple hierarchies' parents, the typed
        // tables' owners are there, the Files reference is there, the complex hierarchies have no
        // cycle) and the run goes on to its end; an objects list's foreign key has its index.
        [Fact]
        public void TheTemplatesWholeCheckListRunsToItsEndWithoutFalseErrors()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var settings = WriteSettings(tool, tool.CreateProductDatabase(), wholeTemplate: true);

                var (exitCode, output) = tool.Run(settings, "go");

                Assert.True(exitCode == 0, output);
                var sections = output.Split(new[] { "Начало проверки: " }, StringSplitOptions.None).Skip(1).ToList();
                Assert.Equal(XDocument.Load(settings).Root.Element("DiagnosticProcedures").Elements("Diagnostics").Count(), sections.Count);
                foreach (var section in sections)
                {
                    if (section.StartsWith("Lagged sequences"))
                        // No empty table's sequence: only the two tables whose ids the users'
                        // import numbers itself while their sequences stay unused (README).
                        Assert.Equal(new[] { "SQ_UserParameters", "SQ_UsersHierarchy" },
                            Regex.Matches(section, "Последовательность '(\\w+)'").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(n => n, StringComparer.Ordinal));
                    else
                        Assert.True(section.Contains("Ошибок не найдено") && section.Contains("Проверка завершена"), section);
                }
            }
        }

        [Fact]
        public void LinksToMissingObjectsAndASecondSlaveOfAManyToOneLinkAreReported()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.CreateProductDatabase();
                // The setup's many-to-one link of processes to their procedure: process 1 and
                // procedure 1 exist; process 2 (missing) links to procedure 1 and to procedure 5 (missing).
                Execute(ServerConnectionString + ";Database=" + database,
                    "INSERT INTO dbo.\"Processes\" (\"Id\", \"IsActualVersion\") VALUES (1, 1); " +
                    "INSERT INTO dbo.\"Procedures\" (\"Id\", \"IsActualVersion\") VALUES (1, 1); " +
                    "INSERT INTO dbo.\"ProcessProcedure\" (\"MasterID\", \"SlaveID\") VALUES (1, 1), (2, 1), (2, 5)");
                var settings = WriteSettings(tool, database);

                var (exitCode, output) = tool.Run(settings, "go");

                Assert.True(exitCode == 0, output);
                Assert.Contains("Объект 2 группы 'Processes'", output);
                Assert.Contains("Объект 5 группы 'Procedures'", output);
                Assert.DoesNotContain("Объект 1 группы", output);
                Assert.Contains("«многие к одному»", output);
            }
        }

        [Fact]
        public void ACycleMadeInAComplexHierarchyIsReportedWithItsObjects()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.CreateProductDatabase();
                // The setup's users hierarchy: the administrators group (1) holds the system user
                // (2) and the administrator (3) by links 1 and 2; link 3 puts the group into the
                // system user.
                Execute(ServerConnectionString + ";Database=" + database,
                    "INSERT INTO dbo.\"UsersHierarchy\" (\"Id\", \"ObjectId\", \"ParentId\") VALUES (3, 1, 2)");
                var settings = WriteSettings(tool, database);

                var (exitCode, output) = tool.Run(settings, "go");

                Assert.True(exitCode == 0, output);
                Assert.Contains("в сложной иерархии найден цикл", output);
                Assert.Contains("[1, {23652bb9-627c-41df-a285-876202e69e15}]", output);
                Assert.Contains("[2, {df7ea1ff-e22c-4152-89e5-1175ca068c8f}]", output);
                Assert.DoesNotContain("[3, {", output);
            }
        }

        [Fact]
        public void ADatabaseOfAnotherFormatVersionIsRefusedWithItsVersions()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.CreateProductDatabase();
                Execute(ServerConnectionString + ";Database=" + database,
                    "CREATE OR REPLACE FUNCTION dbo.f_GetDatabaseVersion() RETURNS integer AS $$ SELECT 170001000 $$ LANGUAGE sql IMMUTABLE");
                var settings = WriteSettings(tool, database);

                var (exitCode, output) = tool.Run(settings, "go");

                // The refusal ends the program as an unhandled error (-255; Unix shows 1).
                Assert.True(exitCode == 1, output);
                Assert.Contains("170001000", output);
                Assert.Contains("180003000", output);
                Assert.DoesNotContain(": System tables", output);
            }
        }
    }
}
