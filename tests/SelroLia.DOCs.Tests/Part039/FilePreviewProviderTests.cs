using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
    // The file preview provider, started by the client model's viewer service (050's starter) as
    // the client starts it, on the connection of a session the server opens (the system session:
    // the event service's ServerExchange service is hosted here as in Part060, since other logins
    // need a licence no key grants), serves the built-in picture previewer over its named pipe.
    public class FilePreviewProviderTests
    {
        [Fact]
        public void ProviderServesAnImageOverItsPipeAndEndsWithItsOwner()
        {
            string image = Path.Combine(Path.GetTempPath(), "preview039_" + Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(30, 20))
                bitmap.Save(image, ImageFormat.Png);

            int exchangePort = ConsoleProgram.GetFreePort();
            EventServiceExchange.Token = exchangePort.ToString();
            try
            {
                using (new ServerSettings(typeof(EventServiceExchange), CommunicationMode.HttpNet,
                    new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 }, exchangePort).Run())
                {
                    WithProductDatabase((name, configuration) => WithServer(name, (port, log) =>
                    {
                        using (var connection = ServerConnection.Open("$System", new MD5HashString(EventServiceExchange.Token, false), "127.0.0.1:" + port,
                            configuration, CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None))
                        {
                            var owner = new ServiceCallbackOwnerInfo(connection.ConnectionParameters) { Type = new FilePreviewType("png", "picture") };
                            var provider = connection.ViewerService.GetCallback(owner, out Process process);
                            try
                            {
                                Assert.True(provider.IsInstalledPreviewProgram(owner.OwnerId, "png", false));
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
                        }
                    }), "docs_pv039_");
                }
            }
            finally
            {
                File.Delete(image);
            }
        }
    }
}
