using System;
using System.IO;
using System.Linq;
using System.Text;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part040
{
    public class FileServerTests
    {
        // The file server program, started on the configuration the setup console writes, keeps
        // the files a client of 042's gateway uploads in the storage's folder, gives their
        // properties, sends them back byte for byte, copies a version to another storage and
        // deletes a version; Ctrl+C stops it.
        [Fact]
        public void AGatewayClientStoresFilesAndReadsThemBack()
        {
            var random = new Random(40);
            var files = new[] { (Id: 101, Name: "drawing.bin", Content: new byte[300 * 1024]), (Id: 102, Name: "notes.txt", Content: Encoding.UTF8.GetBytes("Draft notes")) };
            random.NextBytes(files[0].Content);

            using (var servers = new FileServers())
            using (var server = servers.StartFileServer())
            {
                using (var gateway = NewGateway(servers))
                {
                    Assert.Equal(new[] { "Default", "Archive" }, gateway.GetStorages());
                    foreach (var file in files)
                    {
                        gateway.CreateFile(file.Name, file.Content);
                        gateway.CheckIn("Default", file.Id, file.Name, 1, keepCheckedOut: true);
                        Assert.True(File.Exists(Path.Combine(servers.StoragePath("Default"), file.Id.ToString(), "1")));

                        var properties = gateway.GetServerFileProperties("Default", file.Id, file.Name, 1, false, false);
                        var checksum = new Adler32();
                        checksum.Update(file.Content, 0, file.Content.Length);
                        Assert.Equal(file.Content.Length, properties.Size);
                        Assert.Equal(checksum.Value, properties.Checksum);
                    }

                    foreach (var file in files)
                        Assert.Equal(file.Content, Download(gateway, servers, "Default", file.Id, 1));

                    Assert.True(gateway.CopyFileVersion("Default", "Archive", 101, 1));
                    Assert.Equal(files[0].Content, Download(gateway, servers, "Archive", 101, 1));

                    Assert.True(gateway.DeleteFileVersion("Default", 101, 1));
                    Assert.Null(gateway.GetServerFileProperties("Default", 101, files[0].Name, 1, false, false));
                    Assert.Equal(RequestErrorCode.FileNotFound, gateway.LastError.Code);
                    Assert.Throws<FileDownloadErrorException>(() => Download(gateway, servers, "Default", 101, 1));
                    Assert.Equal(files[0].Content, Download(gateway, servers, "Archive", 101, 1));
                }

                var (exitCode, output) = server.Stop();
                Assert.True(exitCode == 0, "exit code " + exitCode + "\n" + output);
                Assert.Contains("Services successfully stopped", output);
            }
        }

        // Every request carries a file token: signed, as the application server signs them, for
        // the client, this file server and the request's files. A token signed for another server
        // or another file, or whose signature was changed, is refused with the server's internal
        // error naming the signature, and the gateway's call fails.
        [Fact]
        public void ARequestWhoseTokenWasNotSignedForItIsRefused()
        {
            using (var servers = new FileServers())
            using (var server = servers.StartFileServer())
            using (var gateway = NewGateway(servers))
            {
                gateway.CreateFile("a.txt", Encoding.UTF8.GetBytes("text"));
                gateway.CheckIn("Default", 7, "a.txt", 1, keepCheckedOut: true);
                Assert.Null(gateway.Client.GetFileProperties(7, 1, "Default", gateway.Token(7)).Error);

                FileAuthToken altered = gateway.Token(7);
                altered.AuthTokenData.Signature[0] ^= 0xFF;
                string endpoint = gateway.SignedFor;
                gateway.SignedFor = "127.0.0.1:1/" + FileClient.Info.Name;
                FileAuthToken otherServer = gateway.Token(7);
                gateway.SignedFor = endpoint;

                foreach (var token in new[] { otherServer, gateway.Token(8), altered })
                {
                    var error = gateway.Client.GetFileProperties(7, 1, "Default", token).Error;
                    Assert.Equal(RequestErrorCode.Internal, error.Code);
                    Assert.Contains("Signature does not match", error.GetErrorMessage());
                }

                gateway.SignedFor = "127.0.0.1:1/" + FileClient.Info.Name;
                Assert.Throws<FileDownloadErrorException>(() => Download(gateway, servers, "Default", 7, 1));
                Assert.Throws<FileUploadErrorException>(() => gateway.CheckIn("Default", 7, "a.txt", 2, keepCheckedOut: true));
                Assert.False(File.Exists(Path.Combine(servers.StoragePath("Default"), "7", "2")));
            }
        }

        // With full-text indexing on (the setup console makes the file content index on the
        // search server), a file uploaded to an indexed storage is indexed through 044 and a
        // full-text search of file contents finds it by a word it holds, not by one it lacks.
        [Fact]
        public void AnUploadedFileIsFoundByAWordOfItsText()
        {
            string folder = Path.Combine(Path.GetTempPath(), "docs-fts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                using (var search = FileServers.StartElasticsearch(folder, out string address))
                using (var servers = new FileServers(address))
                using (var server = servers.StartFileServer())
                using (var gateway = NewGateway(servers))
                {
                    gateway.CreateFile("delivery.txt", Encoding.UTF8.GetBytes("Отчёт о поставке: насосы и задвижки"));
                    gateway.CheckIn("Default", 201, "delivery.txt", 1, keepCheckedOut: true);

                    var service = new FullTextSearchService(new FullTextSearchConnectionSettings { ServerAddress = address }, 300, 1);
                    Assert.Equal(new[] { (201, 1) }, service.SearchFiles(Query("насосы")).Select(v => (v.Id.Value, v.Version)));
                    Assert.Empty(service.SearchFiles(Query("турбины")));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static FileServerClientGateway NewGateway(FileServers servers)
        {
            string workingFolder = Path.Combine(servers.Folder, "client");
            Directory.CreateDirectory(workingFolder);
            return new FileServerClientGateway("127.0.0.1:" + servers.FileServerPort, workingFolder);
        }

        private static byte[] Download(FileServerClientGateway gateway, FileServers servers, string storage, int fileId, int version)
        {
            string path = Path.Combine(servers.Folder, "download-" + Guid.NewGuid().ToString("N"));
            gateway.GetFileVersion(storage, fileId, version, path, false);
            return File.ReadAllBytes(path);
        }

        // The search of file contents as the application server builds it for a full-text term.
        private static FullTextSearch.Domain.Models.Searching.SearchQueries.SearchQuery Query(string text) =>
            new SearchQueryFactory().CreateFileContentSearchQuery(new SearchTerm
            {
                Operation = OperationType.FullTextSearchMatch,
                Second = ValueOperand.Create(text),
            });
    }
}
