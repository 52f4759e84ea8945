using System.IO;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References.Nomenclature.StructureVariants;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Structure variant filter data written to XML after it was read from XML.
    public class StructureVariantFilterDataXmlTests
    {
        // Data read without a connection has no active variant and is written back without an
        // error.
        [Fact]
        public void DataReadWithoutAConnectionIsWrittenBack()
        {
            var serializer = new XmlSerializer(typeof(StructureVariantFilterData));
            var data = (StructureVariantFilterData)serializer.Deserialize(new StringReader(
                "<StructureVariantFilterData><StructureVariant Guid=\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\" IsActive=\"True\" /></StructureVariantFilterData>"));

            var writer = new StringWriter();
            serializer.Serialize(writer, data);

            Assert.Null(data.ActiveStructureVariant);
            Assert.Contains("StructureVariantFilterData", writer.ToString());
        }
    }
}
