using System.IO;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    public class ComparisonRulesXmlTests
    {
        // A rule tree holding the rule the factory makes for an HTML parameter is saved and read
        // back with the XML serializer: the rule keeps its type and its name.
        [Fact]
        public void AnHtmlParameterRuleSurvivesASaveAndLoad()
        {
            var root = new ComparisonRulesRoot();
            root.Add(new HtmlParameterRule { Name = "Description", ReferencePath = "[Description]" });

            var serializer = new XmlSerializer(typeof(ComparisonRulesRoot));
            var writer = new StringWriter();
            serializer.Serialize(writer, root);
            var loaded = (ComparisonRulesRoot)serializer.Deserialize(new StringReader(writer.ToString()));

            var rule = Assert.Single(loaded.ChildrenRules);
            Assert.IsType<HtmlParameterRule>(rule);
            Assert.Equal("Description", rule.Name);
        }
    }
}
