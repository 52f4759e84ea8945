using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Search;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // A filter list read back from XML.
    public class FilterDataCollectionXmlTests
    {
        // An empty child element is passed over and the read ends after the list.
        [Fact]
        public void AnEmptyChildElementIsPassedOver()
        {
            var collection = new FilterDataCollection();
            var reader = XmlReader.Create(new StringReader("<Root><Filters><CustomFilter /></Filters><Next /></Root>"));
            reader.ReadStartElement("Root");

            var read = Task.Run(() => ((IXmlSerializable)collection).ReadXml(reader));

            Assert.True(read.Wait(5000));
            Assert.Empty(collection);
            Assert.Equal("Next", reader.Name);
        }
    }
}
