/*
 * Round-trips the file server's settings inside a SettingsFileScope for FileServerService.config:
 * values saved by one FileServerConfiguration are read back by a fresh one. Loading with no file
 * present, and loading registry values that have no Storages subkey through
 * ServerConfiguration.LoadFrom, both end with a single general storage named Default. For the
 * missing file the port also becomes 21322, replacing whatever the object held before Load.
 */
using System;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Tests.Helpers;
using Microsoft.Win32;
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
                // Clears the list first so the saved storages are exactly Main then Archive; the
                // load check compares the names in that order.
                saved.Storages.Clear();
                saved.Storages.Add(new Storage("Main", Path.Combine(scope.TempFolder, "Main"), true));
                saved.Storages.Add(new Storage("Archive", Path.Combine(scope.TempFolder, "Archive"), false));
                saved.FullTextSearchConnectionSettings.ServerAddress = "http://127.0.0.1:9201";
                saved.FullTextSearchConnectionSettings.BasicAuthenticationEnabled = true;
                saved.FullTextSearchConnectionSettings.BasicAuthenticationCredentials.UserName = "elastic";
                saved.Save();

                // Save also creates the storage folders: Archive exists afterwards, though the
                // test never made it.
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
                // Port 1 and the Old storage are set before Load, so the asserts show that Load
                // overwrites them rather than keeping or merging them.
                var loaded = new FileServerConfiguration { Port = 1 };
                loaded.Storages.Add(new Storage("Old", "/old", false));
                loaded.Load();
                Assert.Equal(21322, loaded.Port);
                Storage storage = Assert.Single(loaded.Storages);
                Assert.True(storage.General);
                Assert.Equal("Default", storage.Name);
            }
        }

        // Settings kept in the registry by an older version have no Storages subkey; they load
        // with the default storage.
        [Fact]
        public void RegistrySettingsWithoutStoragesLoadDefaultStorage()
        {
            // A per-run key name (the GUID in N format, 32 hex digits without hyphens) keeps runs
            // from reading each other's values under HKEY_CURRENT_USER.
            string root = @"SOFTWARE\FileServerConfigTests." + Guid.NewGuid().ToString("N");
            try
            {
                // Only the FileServer subkey with a Port value is written; LoadFrom is handed the
                // parent key and still finds Port there.
                using (var key = Registry.CurrentUser.CreateSubKey(root + @"\FileServer"))
                    key.SetValue("Port", 21422);

                var loaded = new ServerConfiguration();
                using (var key = Registry.CurrentUser.OpenSubKey(root))
                    loaded.LoadFrom(key);

                Assert.Equal(21422, loaded.Port);
                var storage = Assert.Single(loaded.Storages);
                Assert.Equal("Default", storage.Name);
                Assert.True(storage.General);
            }
            finally
            {
                // Passing false lets the cleanup finish without throwing when the key was never
                // created.
                Registry.CurrentUser.DeleteSubKeyTree(root, false);
            }
        }
    }
}
