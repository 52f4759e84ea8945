using System;
using System.IO;
using System.Linq;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part012
{
    public class CachingFileServerTests
    {
        private const string ServicePrincipal = "docs/fileserver";

        // The caching file server program, started on the configuration the setup console writes,
        // signs in to the file server with Kerberos (its service account's keytab), fetches a file
        // with the client's token for it, keeps it in its cache folder and serves it; asked again
        // once the file server has stopped, it serves the file from its cache. Ctrl+C stops it.
        [Fact]
        public void ServesAFileItFetchedThenFromItsCache()
        {
            byte[] content = new byte[100 * 1024];
            new Random(12).NextBytes(content);

            using (var realm = new KerberosRealm(ServicePrincipal, "cachingserver"))
            using (var servers = new FileServers())
            using (var caching = servers.StartCachingFileServer(realm.ClientEnvironment))
            using (var client = NewClient(servers))
            {
                servers.UseKerberos(realm.ServicePrincipal);
                using (var fileServer = servers.StartFileServer(realm.ServerEnvironment))
                {
                    Upload(servers, 301, 1, content);
                    Assert.Equal(content, Download(client, servers, 301, 1));
                    Assert.Equal(content, File.ReadAllBytes(Path.Combine(servers.CachePath, "301", "1")));
                    Assert.Equal(0, fileServer.Stop().ExitCode);
                }

                Assert.Equal(content, Download(client, servers, 301, 1));

                // It logs to its log folder only (a background service), so its exit code tells.
                var (exitCode, output) = caching.Stop();
                Assert.True(exitCode == 0, "exit code " + exitCode + "\n" + output);
            }
        }

        // The cache keeps, of each file, the newest version it holds and the version just asked
        // for, and gives the properties of a cached version with its checksum; a version it no
        // longer holds is fetched from the file server again.
        [Fact]
        public void KeepsTheNewestAndTheLastAskedVersionAndFetchesOthersAgain()
        {
            byte[][] versions = { new byte[] { 1, 1, 1 }, new byte[] { 2, 2 }, new byte[] { 3 } };

            using (var realm = new KerberosRealm(ServicePrincipal, "cachingserver"))
            using (var servers = new FileServers())
            using (var caching = servers.StartCachingFileServer(realm.ClientEnvironment))
            using (var client = NewClient(servers))
            {
                servers.UseKerberos(realm.ServicePrincipal);
                using var fileServer = servers.StartFileServer(realm.ServerEnvironment);
                for (int version = 1; version <= versions.Length; version++)
                    Upload(servers, 302, version, versions[version - 1]);
                string[] Cached() => Directory.GetFiles(Path.Combine(servers.CachePath, "302")).Select(Path.GetFileName).OrderBy(n => n).ToArray();

                Assert.Equal(versions[0], Download(client, servers, 302, 1));
                Assert.Equal(versions[2], Download(client, servers, 302, 3));
                Assert.Equal(new[] { "3" }, Cached());
                Assert.Equal(versions[1], Download(client, servers, 302, 2));
                Assert.Equal(new[] { "2", "3" }, Cached());

                // Version 1 left the cache: asked again, it is fetched from the file server.
                File.WriteAllBytes(Path.Combine(servers.StoragePath("Default"), "302", "1"), new byte[] { 9 });
                Assert.Equal(new byte[] { 9 }, Download(client, servers, 302, 1));
                Assert.Equal(new[] { "1", "3" }, Cached());

                // A cached version's properties come from the cache, with its checksum, each time.
                var checksum = new Adler32();
                checksum.Update(versions[2], 0, versions[2].Length);
                File.Delete(Path.Combine(servers.StoragePath("Default"), "302", "3"));
                for (int i = 0; i < 2; i++)
                {
                    var (token, fileServerToken) = Tokens(client, servers, 302);
                    var properties = client.GetFileProperties(new CachingFilePropertiesRequest
                    {
                        Id = 302, Version = 3, Storage = "Default", RealServer = FileServer(servers), FileName = "file.bin",
                        AuthToken = token, FileServerAuthToken = fileServerToken,
                    });
                    Assert.Null(properties.Error);
                    Assert.Equal(checksum.Value, properties.Value.Checksum);
                }
            }
        }

        private static CachingFileClient NewClient(FileServers servers) =>
            ServiceManager.Create<CachingFileClient>(new ClientSettings("127.0.0.1:" + servers.CachingFileServerPort,
                CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));

        private static void Upload(FileServers servers, int fileId, int version, byte[] content)
        {
            using (var gateway = new FileServerClientGateway("127.0.0.1:" + servers.FileServerPort, servers.Folder))
            using (var stream = new MemoryStream(content))
            {
                var checksum = new Adler32();
                checksum.Update(content, 0, content.Length);
                Assert.True(gateway.UploadFile(stream, "Default", fileId, "file.bin", version,
                    new FileProperties(DateTime.UtcNow, DateTime.UtcNow, content.Length, checksum.Value)));
            }
        }

        private static byte[] Download(CachingFileClient client, FileServers servers, int fileId, int version)
        {
            var (token, fileServerToken) = Tokens(client, servers, fileId);
            var message = client.DownloadFile(new DownloadCachingFile
            {
                Id = fileId, Version = version, Storage = "Default", RealServer = FileServer(servers), FileName = "file.bin",
                AuthToken = token, FileServerAuthToken = fileServerToken,
            });
            Assert.Null(message.GetData().Error);
            using (var stream = new MemoryStream())
            {
                using (message.Stream)
                    message.Stream.CopyTo(stream);
                return stream.ToArray();
            }
        }

        private static string FileServer(FileServers servers) => "127.0.0.1:" + servers.FileServerPort;

        // A request's two tokens for the file, made as the application server makes them: one for
        // the caching server, one for the file server as the caching server names it.
        private static (FileAuthToken, FileAuthToken) Tokens(CachingFileClient client, FileServers servers, int fileId)
        {
            var result = client.GetFileServerAuthInfo(FileServer(servers));
            Assert.True(result.Error == null, result.Error?.GetErrorMessage());
            AuthInfo fileServer = result.Value;
            byte[] content = BitConverter.GetBytes(fileId);
            return (Token(new AuthInfo("test-client", client.Channel.EndpointAddress), content), Token(fileServer, content));
        }

        private static FileAuthToken Token(AuthInfo info, byte[] content)
        {
            var data = new FileAuthTokenData { RequestDate = DateTime.UtcNow, ExpirationDate = DateTime.UtcNow.AddMinutes(5), RequestId = Guid.NewGuid() };
            data.Sign(info, content);
            return new FileAuthToken(info.Client, data);
        }
    }
}
