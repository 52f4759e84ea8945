using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Dialogs.Serialization;
using SelroLia.DOCs.Tests.Part050;
using Xunit;

namespace SelroLia.DOCs.Tests.Part054
{
    // 054's dialogs data is written into a procedure's XML among other sections and read back from
    // it, in the system session.
    public class DialogsDataTests : IClassFixture<SessionRulesTests.SystemSession>
    {
        readonly ServerConnection _connection;

        public DialogsDataTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

        // Saved with dialogs and no usage section, the data is read back whole and the reader
        // stands on the section that follows it.
        [Fact]
        public void ReadingDataWithoutUsagesLeavesTheReaderOnTheNextSection()
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("Procedure");
                writer.WriteStartElement("DialogsData");
                ((IXmlSerializable)new DialogsData(_connection) { Dialogs = new DialogDataCollection(_connection) }).WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteElementString("Variables", "x");
                writer.WriteEndElement();
            }

            var read = new DialogsData(_connection);
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                reader.ReadStartElement("Procedure");
                ((IXmlSerializable)read).ReadXml(reader);

                Assert.NotNull(read.Dialogs);
                Assert.Null(read.DialogUsing);
                Assert.Equal("Variables", reader.Name);
            }
        }
    }
}
