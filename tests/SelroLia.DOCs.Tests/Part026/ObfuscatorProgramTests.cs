/*
 * Runs the masking program on a product database. The settings are written with "new" and pointed
 * at the source. They tell the program to write the masked copy to a new database, not to drop it
 * and not to take a backup, and name the Users FullName parameter as the one to mask. After "go",
 * the copy must hold the same user ids, with "Administrator" replaced by a different value of the
 * same length, while the source still reads "Administrator".
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Tests.Helpers;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;

namespace SelroLia.DOCs.Tests.Part026
{
    // The obfuscator program (026 with 027's engine) on a product database the setup console made:
    // a masked DDO copy, as its settings (written by "new") say.
    public class ObfuscatorProgramTests
    {
        // The Users reference's FullName parameter (Users.xml).
        const string FullNameParameter = "beb2d7d1-07ef-40aa-b45b-23ef3d72e5aa";

        [Fact]
        public void TheCopyHoldsMaskedValuesAndTheSourceKeepsItsOwn()
        {
            using (var tool = new ConsoleTool(ConsoleTool.Obfuscator))
            {
                var source = tool.CreateProductDatabase();
                var copy = tool.NewDatabaseName();
                tool.Databases.Add(copy);
                var path = Path.Combine(tool.Folder, "obfuscator.xml");
                var (exitCode, output) = tool.Run(path, "new");
                Assert.True(exitCode == 0, output);

                var settings = XDocument.Load(path);
                var database = settings.Root.Element("Database");
                database.SetAttributeValue("platform", "PostgreSql");
                database.SetAttributeValue("server", "127.0.0.1");
                database.SetAttributeValue("port", "5432");
                database.SetAttributeValue("database", source);
                database.SetAttributeValue("user", "postgres");
                database.SetAttributeValue("password", "postgres");
                database.SetAttributeValue("databasepassword", "postgres");
                settings.Root.Element("DdoDatabaseName").Value = copy;
                settings.Root.Element("DropDdoDatabase").Value = "false";
                settings.Root.Element("CreateBackup").Value = "false";
                settings.Root.Element("ExcludeParameterTypes").AddBeforeSelf(
                    new XElement("ObfuscateParameters", new XElement("Parameter", FullNameParameter)));
                settings.Save(path);

                (exitCode, output) = tool.Run(path, "go");

                Assert.True(exitCode == 0, output);
                const string names = "SELECT \"Id\", \"FullName\" FROM dbo.\"Users\" ORDER BY \"Id\"";
                // Rows are keyed by Id, so the original and masked name of the same user are
                // compared.
                var original = Query(source, names).ToDictionary(r => (int)r[0], r => (string)r[1]);
                var masked = Query(copy, names).ToDictionary(r => (int)r[0], r => (string)r[1]);
                Assert.Equal(original.Keys, masked.Keys);
                // Single fails unless exactly one source user is named Administrator.
                var administrator = original.Single(p => p.Value == "Administrator").Key;
                Assert.NotEqual("Administrator", masked[administrator]);
                // The masked name keeps the original's length, in line with the masking rules.
                Assert.Equal("Administrator".Length, masked[administrator].Length);
                Assert.Equal("Administrator", (string)Query(source, "SELECT \"FullName\" FROM dbo.\"Users\" WHERE \"Id\" = " + administrator).Single()[0]);
            }
        }
    }
}
