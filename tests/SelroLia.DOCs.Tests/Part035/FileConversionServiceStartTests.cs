using System;
using System.IO;
using System.Xml.Linq;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part060;
using Xunit;

namespace SelroLia.DOCs.Tests.Part035
{
    public class FileConversionServiceStartTests
    {
        // <root>/035_.../bin/<Configuration>, beside the setup console's <root>/070_.../bin/<Configuration>.
        static string ExePath
        {
            get
            {
                var consoleBin = Path.GetDirectoryName(SetupConsole.ExePath);
                return Path.GetFullPath(Path.Combine(consoleBin, "..", "..", "..", "035_SelroLiaDOCsFileConversionServic", "bin",
                    Path.GetFileName(consoleBin), "SelroLia.DOCs.FileConversionService.exe"));
            }
        }

        // The service, set up by the setup console on the README's sample (pointed at the server's
        // port), starts and logs on to the application server as its configured user, with no
        // client configuration named: the user's password and default configuration are let in,
        // and the login is refused with the licence error, as no key grants the licence; the
        // program stops with the error before the service starts. The model's workflow classes load
        // (the System.Activities stand-in beside the program).
        [Fact]
        public void TheServiceStartsAndItsLoginIsRefusedWithTheLicenceError()
        {
            ServerStartTests.WithProductDatabase((name, configuration) => ServerStartTests.WithServer(name, (port, log) =>
            {
                using (var settings = new SettingsFileScope("FileConversionService.config", PathHelper.AppDataFolderType.CommonApplicationData))
                {
                    var sample = XDocument.Load(Path.Combine(Path.GetDirectoryName(SetupConsole.SamplePath), "fileconversion.xml"));
                    sample.Root.Element("FileConversionServiceConfig").SetElementValue("ServerDocs", "127.0.0.1:" + port);
                    string sampleCopy = Path.Combine(settings.TempFolder, "fileconversion.xml");
                    sample.Save(sampleCopy);
                    var (setupExit, setupOutput) = SetupConsole.Run(sampleCopy);
                    Assert.True(setupExit == 0, setupOutput);
                    Assert.True(File.Exists(settings.FilePath), setupOutput);

                    var (exitCode, output) = SetupConsole.RunProgram(ExePath);
                    Assert.True(exitCode != 0 && output.Contains("Connecting to the server: '127.0.0.1:" + port + "'. User: 'Administrator'")
                        && output.Contains("SelroLia.DOCs.Model.LicenseException") && !output.Contains("Service started")
                        && !output.Contains("System.Activities"), output);
                }
            }), "docs_fcs035_");
        }
    }
}
