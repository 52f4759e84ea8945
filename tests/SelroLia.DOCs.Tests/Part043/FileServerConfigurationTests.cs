/*
 * Round-trips the file server configuration through its machine-wide settings file, each test
 * inside a SettingsFileScope for that file name and folder type. The first test saves the port,
 * start mode, two storages and the search connection settings, then loads them into a new instance
 * and compares field by field. The second loads with no saved file and expects Load to replace
 * whatever the instance held with the default port and a single storage.
 */
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part043
{
    public class FileServerConfigurationTests
    {
        // Server setup saves the file server's port and storages; the file server loads them at start.
        [Fact]
        public void SavedSettingsLoadBack()
        {
            using (var scope = new SettingsFileScope("FileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                var saved = new FileServerConfiguration { Port = 21422, StartMode = ServiceStartMode.Disabled, FullTextSearchIndexingEnabled = true };
                // A new configuration already holds a storage (FileIndexingTests uses Storages[0]
                // of one), so clearing leaves exactly the two added here, in the order the loaded
                // names are checked against.
                saved.Storages.Clear();
                saved.Storages.Add(new Storage("Main", Path.Combine(scope.TempFolder, "Main"), true));
                saved.Storages.Add(new Storage("Archive", Path.Combine(scope.TempFolder, "Archive"), false));
                saved.FullTextSearchConnectionSettings.ServerAddress = "http://127.0.0.1:9201";
                saved.FullTextSearchConnectionSettings.BasicAuthenticationEnabled = true;
                saved.FullTextSearchConnectionSettings.BasicAuthenticationCredentials.UserName = "elastic";
                saved.Save();

                // The test never creates this folder itself, so its existence shows that saving
                // made it.
                Assert.True(Directory.Exists(Path.Combine(scope.TempFolder, "Archive")));

                var loaded = new FileServerConfiguration();
                loaded.Load();
                Assert.Equal(21422, loaded.Port);
                Assert.Equal(ServiceStartMode.Disabled, loaded.StartMode);
                Assert.True(loaded.FullTextSearchIndexingEnabled);
                Assert.Equal(new[] { "Main", "Archive" }, loaded.Storages.Select(s => s.Name));
                Assert.Equal(Path.Combine(scope.TempFolder, "Archive"), loaded.Storages[1].Path);
                Assert.True(loaded.Storages[0].General);
                Assert.False(loaded.Storages[1].General);
                Assert.Equal("http://127.0.0.1:9201", loaded.FullTextSearchConnectionSettings.ServerAddress);
                Assert.True(loaded.FullTextSearchConnectionSettings.BasicAuthenticationEnabled);
                Assert.Equal("elastic", loaded.FullTextSearchConnectionSettings.BasicAuthenticationCredentials.UserName);
            }
        }

        [Fact]
        public void MissingFileLoadsDefaultStorage()
        {
            using (new SettingsFileScope("FileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                // Port 1 and the Old storage are set first so the assertions prove Load overwrites
                // them: with no file the port becomes 21322 and the list holds only the general
                // Default storage.
                var loaded = new FileServerConfiguration { Port = 1 };
                loaded.Storages.Add(new Storage("Old", "/old", false));
                loaded.Load();
                Assert.Equal(21322, loaded.Port);
                Storage storage = Assert.Single(loaded.Storages);
                Assert.True(storage.General);
                Assert.Equal("Default", storage.Name);
            }
        }
    }
}
