/*
 * Checks the caching file server's settings file: saved values load back into a new instance, a
 * missing file loads defaults, and a blank cache path is refused before anything is written. Each
 * test runs inside a SettingsFileScope for the service's config file in the machine app-data
 * folder, and the tests check that scope's FilePath and build paths under its TempFolder.
 */
using System;
using System.IO;
using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part013
{
    public class CachingFileServerConfigurationTests
    {
        // Server setup saves the caching file server's settings; the service loads them at start.
        [Fact]
        public void SavedSettingsLoadBack()
        {
            using (var scope = new SettingsFileScope("CachingFileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                // The cache folder does not exist yet, so the check after Save shows that saving
                // creates it.
                string cacheFolder = Path.Combine(scope.TempFolder, "cache");
                var saved = new CachingFileServerConfiguration
                {
                    Port = 21400,
                    StartMode = ServiceStartMode.Automatic,
                    HttpEnabled = true,
                    CachingStorage = new CachingStorage(cacheFolder),
                };
                saved.AuthorizationSettings.AccountType = ServiceAccount.User;
                saved.AuthorizationSettings.UserName = "svc";
                saved.AuthorizationSettings.Password = "secret";
                // Save writes the settings file and creates the cache folder, as the two asserts
                // after it show.
                saved.Save();

                Assert.True(File.Exists(scope.FilePath));
                Assert.True(Directory.Exists(cacheFolder));

                // A fresh instance, so every value checked below can only have come from the file.
                var loaded = new CachingFileServerConfiguration();
                loaded.Load();
                Assert.Equal(21400, loaded.Port);
                Assert.Equal(ServiceStartMode.Automatic, loaded.StartMode);
                Assert.True(loaded.HttpEnabled);
                Assert.Equal(cacheFolder, loaded.CachingStorage.Path);
                Assert.Equal(ServiceAccount.User, loaded.AuthorizationSettings.AccountType);
                Assert.Equal("svc", loaded.AuthorizationSettings.UserName);
                Assert.Equal("secret", loaded.AuthorizationSettings.Password);
            }
        }

        [Fact]
        public void MissingFileLoadsDefaults()
        {
            using (new SettingsFileScope("CachingFileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                // Port is set to 1 first, so reading 21323 afterwards shows that Load replaces the
                // value with the default when there is no file.
                var loaded = new CachingFileServerConfiguration { Port = 1 };
                loaded.Load();
                Assert.Equal(21323, loaded.Port);
                Assert.Equal(ServiceStartMode.Manual, loaded.StartMode);
                // Even with no file, the default cache storage has a non-empty path.
                Assert.False(string.IsNullOrEmpty(loaded.CachingStorage.Path));
            }
        }

        [Fact]
        public void SaveWithoutStoragePathWritesNothing()
        {
            using (var scope = new SettingsFileScope("CachingFileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                // A path of one space counts as having no storage path; Save throws, and the next
                // assert shows the refusal comes before the file is written.
                var config = new CachingFileServerConfiguration { CachingStorage = new CachingStorage(" ") };
                Assert.Throws<InvalidOperationException>(() => config.Save());
                Assert.False(File.Exists(scope.FilePath));
            }
        }
    }
}
