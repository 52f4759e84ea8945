using System.IO;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Model.Configuration.Variables;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Configuration variables written to XML and read back into a new variable.
    public class VariableXmlTests
    {
        // A nullable array with a null element in the middle reads back with the null in its place.
        [Fact]
        public void ANullableArrayWithANullElementReadsBackWithTheNullInPlace()
        {
            var source = new VariableArray<int?> { Name = "Values" };
            source.Value = new int?[] { 1, null, 3 };

            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("Int32NullableArray");
                source.Write(writer);
                writer.WriteEndElement();
            }

            var read = new VariableArray<int?>();
            using (var reader = XmlReader.Create(new StringReader(xml.ToString())))
            {
                reader.MoveToContent();
                read.Read(reader);
            }

            Assert.Equal("Values", read.Name);
            Assert.Equal(new int?[] { 1, null, 3 }, read.Value);
        }
    }
}
