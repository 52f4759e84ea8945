using System.IO;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.Tools;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class MacroToolsSettingsTests
    {
        // The macro tools' language chosen by the user is stored in the tools settings: English
        // written out and read back stays English, and Russian stays Russian.
        [Fact]
        public void TheToolsLanguageSurvivesASaveAndLoad()
        {
            var serializer = new XmlSerializer(typeof(ToolsManagerData));

            foreach (var language in new[] { Language.EN, Language.RU })
            {
                var writer = new StringWriter();
                serializer.Serialize(writer, new ToolsManagerData { MacroLanguage = language });

                var read = (ToolsManagerData) serializer.Deserialize(new StringReader(writer.ToString()));

                Assert.Equal(language, read.MacroLanguage);
            }
        }
    }
}
