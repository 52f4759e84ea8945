using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.ScheduleChart.Styles;
using Xunit;

namespace SelroLia.DOCs.Tests.Part050
{
    // Chart text items read one after another from the same XML.
    public class TextSettingXmlTests
    {
        // An empty item and an item with a font are each read past, so the next one is read next.
        [Fact]
        public void EachItemIsReadPastSoTheNextOneFollows()
        {
            var reader = XmlReader.Create(new StringReader(
                "<Items><Text Parameter=\"First\" /><Text Parameter=\"Second\"><Font FontFamily=\"Arial\" FontSize=\"9\" /></Text><Text Parameter=\"Third\" /></Items>"));
            reader.ReadStartElement("Items");

            var first = new TextSetting();
            var second = new TextSetting();
            var third = new TextSetting();
            ((IXmlSerializable)first).ReadXml(reader);
            ((IXmlSerializable)second).ReadXml(reader);
            ((IXmlSerializable)third).ReadXml(reader);

            Assert.Equal("First", first.Parameter);
            Assert.Equal("Second", second.Parameter);
            Assert.Equal("Arial", second.Font.FontFamily);
            Assert.Equal("Third", third.Parameter);
        }
    }
}
