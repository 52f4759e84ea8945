using System;
using System.IO;
using System.Xml;
using SelroLia.DOCs.Model.Plugins.Applications;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class LocalApplicationSettingsTests
    {
        // A legacy plugin entry written without whitespace between its elements reads back whole:
        // the key, the plugin's name and its assembly file.
        [Fact]
        public void ACompactPluginEntryReadsBackEveryElement()
        {
            var key = new Guid("0b5c6a52-3f1e-4d7a-9c0e-5a2f8d1e7b43");
            var xml = "<Plugin><Key>" + key + "</Key><PluginName>Reports</PluginName><AssemblyFileName>C:\\Plugins\\Reports.dll</AssemblyFileName></Plugin>";

            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                var settings = LocalAppSettings.Deserialize(reader);

                Assert.Equal(key, settings.Key);
                Assert.Equal("Reports", settings.Name);
                Assert.Equal("C:\\Plugins\\Reports.dll", settings.AssemblyPath);
            }
        }
    }
}
