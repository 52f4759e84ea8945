using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part060;
using Xunit;
using static SelroLia.DOCs.Tests.Part060.ServerStartTests;

namespace SelroLia.DOCs.Tests.Part039
{
    // The file preview provider, started with the arguments 050's starter gives it (owner process,
    // start id, preview type, owner id, the owner's connection parameters, plug-in assembly and
    // path, web settings, preview key, debug), opens its own session on the owner's connection
    // parameters (the system session: the event service's ServerExchange service is hosted here as
    // in Part060, since other logins need a licence no key grants), hosts its named pipe
    // FilePreview<pid>, and ends when its owner ends.
    public class FilePreviewProviderTests
    {
        // 050's viewer service starts the provider for the built-in picture previewer and asks it
        // over its pipe for an image's preview, page count and, once shown, its information.
        [Fact]
        public void ViewerServiceStartsTheProviderAndGetsAnImagesPreviewOverItsPipe()
        {
            string image = Path.Combine(Path.GetTempPath(), "preview039_" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(30, 20))
                bitmap.Save(image, ImageFormat.Png);

            try
            {
                WithSystemConnection(connection =>
                {
                    var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters) { Type = new FilePreviewType("png", "picture") };
                    var provider = connection.ViewerService.GetCallback(owner, out Process process);
                    try
                    {
                        Assert.Equal(1, provider.GetImagePageCount(owner.OwnerId, image));
                        using (var preview = Image.FromStream(new MemoryStream(provider.GetPreviewImage(owner.OwnerId, image, 1))))
                            Assert.Equal(new Size(30, 20), preview.Size);

                        Assert.NotEqual(IntPtr.Zero, provider.ShowFile(owner.OwnerId, new ShowFileContext(image)));
                        Assert.Equal("30 x 20", provider.GetFilePreviewInformation(owner.OwnerId));
                    }
                    finally
                    {
                        ViewerService.CloseProcess(process);
                    }
                });
            }
            finally
            {
                File.Delete(image);
            }
        }

        // A server session on a product database: the system login (see above).
        internal static void WithSystemConnection(Action<ServerConnection> test)
        {
            int exchangePort = ConsoleProgram.GetFreePort();
            EventServiceExchange.Token = exchangePort.ToString();
            using (new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run())
            {
                WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
                {
                    using (var connection = ServerConnection.Open("$System", new MD5HashString(EventServiceExchange.Token, false), "127.0.0.1:" + port,
                        configuration, CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None))
                        test(connection);
                }), "docs_pv039_");
            }
        }

        [Fact]
        public void ProviderHostsItsPipeOnTheOwnersConnectionAndEndsWithItsOwner()
        {
            WithSystemConnection(connection =>
            {
                using (var owner = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false }))
                {
                    string program = Path.Combine(Path.GetDirectoryName(typeof(ServerConnection).Assembly.Location), "SelroLia.DOCs.FilePreview.Provider.exe");
                    var arguments = $"{owner.Id} {Guid.NewGuid()} picture 2 \"{connection.ConnectionParameters.Serialize()}\" \"\" \"\" \"\" \"\" True";
                    using (var provider = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(program) }))
                    {
                        try
                        {
                            // Mono's named pipes are Unix sockets in the temporary folder.
                            var deadline = DateTime.Now.AddSeconds(60);
                            while (!Directory.GetFiles(Path.GetTempPath(), "CoreFxPipe_*FilePreview" + provider.Id).Any() && !provider.HasExited && DateTime.Now < deadline)
                                Thread.Sleep(200);
                            Assert.False(provider.HasExited, "the provider ended before it hosted its pipe");
                            Assert.True(DateTime.Now < deadline, "the provider hosted no pipe FilePreview" + provider.Id);

                            owner.Kill();
                            Assert.True(provider.WaitForExit(20000), "the provider did not end with its owner");
                        }
                        finally
                        {
                            if (!provider.HasExited)
                                provider.Kill();
                        }
                    }
                }
            });
        }
    }
}
