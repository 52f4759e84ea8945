/*
 * Drives the file server's upload indexing handler against a search server started by
 * FileServers.StartElasticsearch, then checks through a content search which files reached the
 * file content index. WithSearchServer makes a temporary folder, starts the server on it, creates
 * the index and its pipeline, and runs the test body with the connection settings and the folder
 * for sample files. FullTextSearchFactory builds the handler from a FileServerConfiguration, so
 * whether a file is indexed depends on the server-wide flag, the flag of the named storage and the
 * request size limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part044
{
    public class FileIndexingTests
    {
        // The file server's handler indexes an uploaded file's text only when indexing is on for
        // the server and for the file's storage (an unknown storage is ignored); an indexed file is
        // found by the words of its text, under its id and version.
        [Theory]
        [InlineData(true, true, "Default", true)]
        [InlineData(false, true, "Default", false)]
        [InlineData(true, false, "Default", false)]
        [InlineData(true, true, "Unknown", false)]
        public void AnUploadedFileIsIndexedWhenItsServerAndStorageIndex(bool serverIndexing, bool storageIndexing, string storage, bool indexed)
        {
            WithSearchServer((settings, folder) =>
            {
                var configuration = new FileServerConfiguration { FullTextSearchIndexingEnabled = serverIndexing, FullTextSearchConnectionSettings = settings };
                // Only the first storage's flag is set, so the Unknown row names a storage absent
                // from the list and expects nothing indexed even with both flags on.
                configuration.Storages[0].FullTextSearchIndexingEnabled = storageIndexing;
                string path = Path.Combine(folder, "1");
                File.WriteAllText(path, "Акт приёмки насосов", Encoding.UTF8);

                FullTextSearchFactory.CreateIndexUploadedFileHandler(configuration)
                    .Handle(new UploadedFile { FileId = 31, FileVersion = 2, FilePath = path, StorageName = storage });

                var found = Search(settings, "насосов");
                // Hits are compared as (file id, version) pairs exactly as the handler was given
                // them, here (31, 2); rows with indexed false require an empty result.
                Assert.Equal(indexed ? new[] { (31, 2) } : new (int, int)[0], found);
            });
        }

        // A file whose request to the search server would pass the size limit is left out of the
        // index (with a warning), and the file indexed next is still indexed.
        [Fact]
        public void AFileOverTheSizeLimitIsNotIndexed()
        {
            WithSearchServer((settings, folder) =>
            {
                int limit = FileFullTextSearchOptions.HttpMaxContentLength;
                // The limit is a static value shared by every handler in the process, so the old
                // value is saved and restored in finally to keep later tests on the normal limit.
                FileFullTextSearchOptions.HttpMaxContentLength = 1;
                try
                {
                    var configuration = new FileServerConfiguration { FullTextSearchIndexingEnabled = true, FullTextSearchConnectionSettings = settings };
                    configuration.Storages[0].FullTextSearchIndexingEnabled = true;
                    var handler = FullTextSearchFactory.CreateIndexUploadedFileHandler(configuration);

                    string large = Path.Combine(folder, "large");
                    // About 800 KB of filler follows the same word the small file holds, so only
                    // the size separates the two files.
                    File.WriteAllText(large, "турбина " + new string('x', 800 * 1024));
                    string small = Path.Combine(folder, "small");
                    File.WriteAllText(small, "турбина");
                    handler.Handle(new UploadedFile { FileId = 41, FileVersion = 1, FilePath = large, StorageName = "Default" });
                    // The small file goes through the same handler after the large one was left
                    // out, showing the refusal does not stop later indexing.
                    handler.Handle(new UploadedFile { FileId = 42, FileVersion = 1, FilePath = small, StorageName = "Default" });

                    Assert.Equal(new[] { (42, 1) }, Search(settings, "турбина"));
                }
                finally
                {
                    FileFullTextSearchOptions.HttpMaxContentLength = limit;
                }
            });
        }

        // Runs the test against the Elasticsearch stand-in with the file content index the setup
        // makes.
        private static void WithSearchServer(Action<FullTextSearchConnectionSettings, string> test)
        {
            string folder = Path.Combine(Path.GetTempPath(), "docs-index-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (FileServers.StartElasticsearch(folder, out string address))
                {
                    var settings = new FullTextSearchConnectionSettings { ServerAddress = address };
                    // Creates the pipeline and the file content index from the same settings
                    // before the body indexes anything into them.
                    new CreateFileIndexService(new FilePipelineService(settings), new FileIndexService(settings)).Create();
                    test(settings, folder);
                }
            }
            finally
            {
                // Runs after the using has disposed the search server, removing its data together
                // with the sample files.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Searches the attachment.content field for one word and reduces each hit to an (id,
        /// version) pair, so results compare directly with expected arrays.
        /// </summary>
        private static (int, int)[] Search(FullTextSearchConnectionSettings settings, string word) =>
            new FullTextSearchService(settings, 300, 1)
                .SearchFiles(new SearchQuery("attachment.content", new WordSearchText(word)))
                .Select(v => (v.Id.Value, v.Version))
                .ToArray();
    }
}
