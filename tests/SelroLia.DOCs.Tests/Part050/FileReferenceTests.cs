using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part019;
using SelroLia.DOCs.Tests.Part060;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // The Files reference the setup ships (Files.xml), in the system session (the event service's)
    // on the setup's database, whose settings register the file server the test runs as the
    // database's file storage.
    public class FileReferenceTests
    {
        // A folder under the storage and a file in it are made through the model; the file's check-in
        // uploads its content to the file server, and the file found again reads back the same bytes.
        // The diagnostics' reference-files check then runs over the two records to its end.
        [Fact]
        public void AFileMadeInTheFilesReferenceIsUploadedAndReadsBackFromTheFileServer()
        {
            using (var servers = new FileServers())
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.NewDatabaseName();
                tool.Databases.Add(database);
                var path = SetupConsole.WriteSettings(tool.Folder, database);
                var settings = XDocument.Load(path);
                settings.Root.Element("FileReferenceStorages").Element("FileReferenceStorage").SetAttributeValue("address", "127.0.0.1:" + servers.FileServerPort);
                settings.Save(path);
                var (exitCode, output) = SetupConsole.Run(path);
                Assert.True(exitCode == 0, output);

                var content = new byte[] { 0, 1, 2, 250, 13, 10, 77 };
                string local = Path.Combine(tool.Folder, "drawing.bin");
                File.WriteAllBytes(local, content);

                int exchangePort = ConsoleProgram.GetFreePort();
                EventServiceExchange.Token = exchangePort.ToString();
                using (new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                    new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run())
                using (servers.StartFileServer())
                    ServerStartTests.WithServer(database, (port, log) =>
                    {
                        var connection = ServerConnection.OpenAsync("$System", new MD5HashString(EventServiceExchange.Token, false), "127.0.0.1:" + port, null,
                            CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None).GetAwaiter().GetResult();
                        try
                        {
                            var files = new FileReference(connection);
                            var folder = (FolderObject)files.CreateReferenceObject(null, files.Classes.Folder);
                            folder.Name.Value = "Drawings";
                            folder.Server.Value = files.FileServers.Objects.Cast<Model.References.FileServers.FileServerObject>().Single();
                            folder.EndChanges();
                            // Import errors stop the import, as 035's saver has them.
                            var import = new ImportParameters { DestinationFolder = folder, CreateClasses = false };
                            import.Error += (sender, e) => throw e.Error;
                            var file = Assert.IsType<FileObject>(Assert.Single(files.AddFiles(new[] { local }, import)));
                            Assert.Equal(@"Drawings\drawing.bin", file.Path.Value);
                            file.CheckIn("upload");
                            Assert.Contains(Directory.EnumerateFiles(servers.StoragePath("Default"), "*", SearchOption.AllDirectories), f => File.ReadAllBytes(f).SequenceEqual(content));

                            var found = (FileObject)new FileReference(connection).Find(file.Id);
                            string back = found.GetHeadRevision(Path.Combine(tool.Folder, "back.bin"));
                            Assert.Equal(content, File.ReadAllBytes(back));
                            // The system user's working folder (machine-wide) goes with the test's database.
                            Directory.Delete(connection.WorkingFolder, true);
                        }
                        finally
                        {
                            connection.Close();
                        }
                    });

                var (checkExit, report) = tool.Run(DiagnosticsProgramTests.WriteSettings(tool, database, false, "ReferenceFilesDiagnostics"), "go");
                Assert.True(checkExit == 0, report);
                Assert.Contains("Файл 'drawing.bin'", report);
                Assert.Contains("Проверка завершена: Reference files", report);
            }
        }
    }
}
