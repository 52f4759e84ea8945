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
    // on the setup's database, whose settings register the file server the test runs on this
    // computer (its address names the computer, as an install on one machine does) as the
    // database's file storage.
    public class FileReferenceTests
    {
        // A folder under the storage and a file in it are made through the model; the file's check-in
        // uploads its content to the file server, and the file found again reads back the same bytes.
        // The diagnostics' reference-files check then finds the file in the local storage, and once
        // its stored version is removed reports it as an error, which a later file held on another
        // server leaves standing, each time running to its end.
        [Fact]
        public void AFileMadeInTheFilesReferenceIsUploadedAndReadsBackFromTheFileServer()
        {
            var content = new byte[] { 0, 1, 2, 250, 13, 10, 77 };
            int id = 0;
            OnFilesReference((servers, tool, connection, files, folder) =>
            {
                var file = AddFile(tool, files, folder, "drawing.bin", content);
                Assert.Equal(@"Drawings\drawing.bin", file.Path.Value);
                file.CheckIn("upload");
                Assert.Contains(Directory.EnumerateFiles(servers.StoragePath("Default"), "*", SearchOption.AllDirectories), f => File.ReadAllBytes(f).SequenceEqual(content));
                Assert.Equal(content, ReadBack(tool, connection, file.Id));
                id = file.Id;
            }, (servers, tool, database) =>
            {
                var settings = DiagnosticsProgramTests.WriteSettings(tool, database, false, "ReferenceFilesDiagnostics");
                var (checkExit, report) = tool.Run(settings, "go");
                Assert.True(checkExit == 0, report);
                Assert.Contains("Ошибок не найдено", report);
                Assert.DoesNotContain("drawing.bin", report);

                File.Delete(Path.Combine(servers.StoragePath("Default"), id.ToString(), "1"));
                // A later file of the class (one the table holds after it, once compacted) is held
                // on another computer's file server.
                PostgreSql.Execute(PostgreSql.ServerConnectionString + ";Database=" + database, "VACUUM FULL dbo.\"Files\"");
                PostgreSql.Execute(PostgreSql.ServerConnectionString + ";Database=" + database,
                    "INSERT INTO dbo.\"FileServers\" (\"Id\", \"Name\", \"ServerAddress\", \"Storage\", \"IsActualVersion\") VALUES (990, 'OTHER', 'other-host:1', 'Default', 1); " +
                    "INSERT INTO dbo.\"Files\" (\"Id\", \"Version\", \"Name\", \"Path\", \"FileServerID\", \"ClassID\", \"IsActualVersion\") " +
                    "SELECT 990, 1, 'remote.bin', 'Drawings\\remote.bin', 990, \"ClassID\", 1 FROM dbo.\"Files\" WHERE \"Id\" = " + id + " LIMIT 1");
                (checkExit, report) = tool.Run(settings, "go");
                Assert.True(checkExit == 0, report);
                Assert.Contains("Файл 'drawing.bin'", report);
                Assert.Contains("remote.bin", report);
                Assert.DoesNotContain("Ошибок не найдено", report);
                Assert.Contains("Проверка завершена: Reference files", report);
            });
        }

        // As 035's saver replaces a result and deletes one: a checked-in file checked out, its local
        // copy changed and checked in keeps its id and reads the new content; a check-out undone
        // leaves the first content; a check-out for deletion checked in removes the file.
        [Fact]
        public void CheckedInFilesAreCheckedOutChangedUndoneAndDeleted()
        {
            byte[] first = { 1, 2, 3 }, second = { 4, 5, 6, 7 };
            OnFilesReference((servers, tool, connection, files, folder) =>
            {
                var changed = AddFile(tool, files, folder, "changed.bin", first);
                var undone = AddFile(tool, files, folder, "undone.bin", first);
                var deleted = AddFile(tool, files, folder, "deleted.bin", first);
                foreach (var file in new[] { changed, undone, deleted })
                    file.CheckIn("upload");

                changed.CheckOut();
                Assert.True(changed.IsCheckedOut);
                File.WriteAllBytes(changed.LocalPath, second);
                changed.CheckIn("change");
                Assert.Equal(second, ReadBack(tool, connection, changed.Id));

                undone.CheckOut();
                undone.UndoCheckOut();
                Assert.False(undone.IsCheckedOut);
                Assert.Equal(first, ReadBack(tool, connection, undone.Id));

                deleted.CheckOut(true);
                deleted.CheckIn("delete");
                Assert.Null(new FileReference(connection).Find(deleted.Id));
            });
        }

        private static FileObject AddFile(ConsoleTool tool, FileReference files, FolderObject folder, string name, byte[] content)
        {
            string local = Path.Combine(tool.Folder, name);
            File.WriteAllBytes(local, content);
            // Import errors stop the import, as 035's saver has them.
            var import = new ImportParameters { DestinationFolder = folder, CreateClasses = false };
            import.Error += (sender, e) => throw e.Error;
            return Assert.IsType<FileObject>(Assert.Single(files.AddFiles(new[] { local }, import)));
        }

        private static byte[] ReadBack(ConsoleTool tool, ServerConnection connection, int id)
        {
            var found = (FileObject)new FileReference(connection).Find(id);
            return File.ReadAllBytes(found.GetHeadRevision(Path.Combine(tool.Folder, "back" + id + ".bin")));
        }

        // A database made by the setup console with the test's file server as its storage, the server
        // and the file server running, a system session and a "Drawings" folder in the storage; then
        // the check after the server stopped.
        private static void OnFilesReference(Action<FileServers, ConsoleTool, ServerConnection, FileReference, FolderObject> job,
            Action<FileServers, ConsoleTool, string> after = null)
        {
            using (var servers = new FileServers())
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var database = tool.NewDatabaseName();
                tool.Databases.Add(database);
                var path = SetupConsole.WriteSettings(tool.Folder, database);
                var settings = XDocument.Load(path);
                settings.Root.Element("FileReferenceStorages").Element("FileReferenceStorage").SetAttributeValue("address", Environment.MachineName + ":" + servers.FileServerPort);
                settings.Save(path);
                var (exitCode, output) = SetupConsole.Run(path);
                Assert.True(exitCode == 0, output);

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
                            job(servers, tool, connection, files, folder);
                            // The system user's working folder (machine-wide) goes with the test's database.
                            Directory.Delete(connection.WorkingFolder, true);
                        }
                        finally
                        {
                            connection.Close();
                        }
                    });
                after?.Invoke(servers, tool, database);
            }
        }
    }
}
