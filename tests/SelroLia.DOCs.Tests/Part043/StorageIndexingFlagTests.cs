using System.IO;
using System.Linq;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part043
{
    public class StorageIndexingFlagTests
    {
        // Setup chooses per storage whether its files are indexed for full-text search (or removed
        // from the index); the file server reads the same flag when a file is uploaded.
        [Fact]
        public void EachStorageKeepsItsOwnIndexingFlag()
        {
            using (var scope = new SettingsFileScope("FileServerService.config", PathHelper.AppDataFolderType.Machine))
            {
                var saved = new FileServerConfiguration();
                saved.Storages.Clear();
                saved.Storages.Add(new Storage("Indexed", Path.Combine(scope.TempFolder, "Indexed"), true) { FullTextSearchIndexingEnabled = true });
                saved.Storages.Add(new Storage("Plain", Path.Combine(scope.TempFolder, "Plain"), false));
                saved.Save();

                var loaded = new FileServerConfiguration();
                loaded.Load();
                Assert.Equal(new[] { true, false }, loaded.Storages.Select(s => s.FullTextSearchIndexingEnabled));
            }
        }
    }
}
