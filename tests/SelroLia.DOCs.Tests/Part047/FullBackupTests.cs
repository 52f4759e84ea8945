using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;
using Xunit;

namespace SelroLia.DOCs.Tests.Part047
{
    // The instance finder's full backup: one zip with the application server's database dump and
    // the file server's storages. Its MakeFullBackup does not compile under Mono (its messages are
    // WPF's), so the test runs the two steps it takes once the settings window has given the
    // format (plain, the window's first), for a local PostgreSQL server.
    public class FullBackupTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t47_backup_" + Guid.NewGuid().ToString("N"));

        public FullBackupTests() => Directory.CreateDirectory(Path.Combine(_folder, "Main", "1"));

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void Archive_HoldsTheDatabaseDumpAndTheStorageFiles()
        {
            File.WriteAllText(Path.Combine(_folder, "Main", "1", "part.grb"), "part");
            var files = new FileServerConfiguration();
            files.Storages.Clear();
            files.Storages.Add(new Storage("Main", Path.Combine(_folder, "Main"), true));
            var application = new ServerConfiguration
            {
                Platform = DatabaseServerType.PostgreSql, Server = "127.0.0.1", DatabasePort = 5432, Database = "postgres",
                UseWindowsIdentity = false, Login = "postgres", Password = "postgres",
            };

            var engine = new FullBackupEngine();
            typeof(FullBackupEngine).GetField("_isLocalhost", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, true);
            typeof(FullBackupEngine).GetField("_databaseBackupFormat", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, "p");
            string zipName = Path.Combine(_folder, "backup.zip");
            using (var stream = File.Open(zipName, FileMode.Create))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                Step("BackupDatabase").Invoke(engine, new object[] { zipName, zip, application, _folder });
                Step("BackupFiles").Invoke(engine, new object[] { zipName, zip, files });
            }

            using (var zip = ZipFile.OpenRead(zipName))
            {
                Assert.NotNull(zip.GetEntry("FileServer/Main/1/part.grb"));
                using (var reader = new StreamReader(zip.GetEntry("Application/data.sql").Open()))
                    Assert.Contains("PostgreSQL database dump", reader.ReadToEnd());
            }
        }

        static MethodInfo Step(string name) => typeof(FullBackupEngine).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
