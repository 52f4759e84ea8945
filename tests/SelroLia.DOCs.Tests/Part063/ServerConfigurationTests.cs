/*
 * Round-trips the application server's settings file inside a SettingsFileScope, which points that
 * file at a temporary folder. The first test fills the connection, scheduled task, service
 * account, auto-update and full-text search settings, saves them, loads a new instance and
 * compares each value. The second loads with no file present and expects the defaults to replace
 * values set beforehand.
 */
using System;
using System.IO;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part063
{
    public class ServerConfigurationTests
    {
        // Server setup saves the application server's settings; the server loads them at start.
        [Fact]
        public void SavedSettingsLoadBack()
        {
            using (var scope = new SettingsFileScope("ApplicationServerService.config", PathHelper.AppDataFolderType.Local))
            {
                // The scope's file path must lie in its temporary folder before anything is saved,
                // so the test writes nowhere else.
                Assert.StartsWith(scope.TempFolder, scope.FilePath);

                var saved = new ServerConfiguration
                {
                    Platform = DatabaseServerType.PostgreSql,
                    Port = 21600,
                    Server = "127.0.0.1",
                    Database = "docs_test",
                    DatabasePort = 5432,
                    UseWindowsIdentity = false,
                    Login = "postgres",
                    Password = "postgres",
                    FullTextSearchingEnabled = true,
                };
                saved.Tasks.Tasks = TaskType.Backup | TaskType.Shrink;
                // Only the time of day is compared, and the date part is the earliest one DateTime
                // allows.
                saved.Tasks.TimeOfDay = new DateTime(1, 1, 1, 2, 30, 0);
                // The defaults are set first, then Sunday is turned on and Monday off; Tuesday is
                // left to the defaults and is later expected to be true.
                saved.Tasks.SetDefaultDays();
                saved.Tasks[DayOfWeek.Sunday] = true;
                saved.Tasks[DayOfWeek.Monday] = false;
                saved.AuthorizationSettings.AccountType = ServiceAccount.User;
                saved.AuthorizationSettings.UserName = "svc";
                saved.AutoUpdate.Enabled = true;
                saved.FullTextSearchConnectionSettings.ServerAddress = "http://127.0.0.1:9202";
                saved.Save();

                Assert.True(File.Exists(scope.FilePath));

                var loaded = new ServerConfiguration();
                loaded.Load();
                Assert.Equal(DatabaseServerType.PostgreSql, loaded.Platform);
                Assert.Equal(21600, loaded.Port);
                Assert.Equal("127.0.0.1", loaded.Server);
                Assert.Equal("docs_test", loaded.Database);
                Assert.Equal(5432, loaded.DatabasePort);
                Assert.False(loaded.UseWindowsIdentity);
                Assert.Equal("postgres", loaded.Login);
                Assert.Equal("postgres", loaded.Password);
                // TokenSeed is never set here, so whatever the new instance holds must come back
                // unchanged from the file.
                Assert.Equal(saved.TokenSeed, loaded.TokenSeed);
                Assert.Equal(TaskType.Backup | TaskType.Shrink, loaded.Tasks.Tasks);
                Assert.Equal(new DateTime(1, 1, 1, 2, 30, 0), loaded.Tasks.TimeOfDay);
                Assert.True(loaded.Tasks[DayOfWeek.Sunday]);
                Assert.False(loaded.Tasks[DayOfWeek.Monday]);
                Assert.True(loaded.Tasks[DayOfWeek.Tuesday]);
                Assert.Equal("svc", loaded.AuthorizationSettings.UserName);
                Assert.True(loaded.AutoUpdate.Enabled);
                Assert.True(loaded.FullTextSearchingEnabled);
                Assert.Equal("http://127.0.0.1:9202", loaded.FullTextSearchConnectionSettings.ServerAddress);
            }
        }

        [Fact]
        public void MissingFileLoadsDefaults()
        {
            using (new SettingsFileScope("ApplicationServerService.config", PathHelper.AppDataFolderType.Local))
            {
                // Load must overwrite both of these: the expected results are port 21321 and an
                // empty login.
                var loaded = new ServerConfiguration { Port = 1, Login = "x" };
                loaded.Load();
                Assert.Equal(21321, loaded.Port);
                Assert.Equal(string.Empty, loaded.Login);
                Assert.True(loaded.Tasks.CanRun);
            }
        }
    }
}
