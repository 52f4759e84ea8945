/*
 * Round-trips SetupSwitches through XmlSerializer, from a StringWriter back through a
 * StringReader, and checks that a switch the user turned off is still off.
 */
using System.IO;
using System.Xml.Serialization;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;

namespace SelroLia.DOCs.Tests.Part068
{
    // Setup switches saved as XML and read back keep what the user chose.
    public class SetupSwitchesXmlTests
    {
        [Fact]
        public void OverrideUserDefinedAccessesTurnedOff_StaysOffAfterSaveAndLoad()
        {
            var serializer = new XmlSerializer(typeof(SetupSwitches));
            var writer = new StringWriter();
            // The switch is set to false explicitly, so the loaded value must come from the XML
            // text, not from what a new object holds.
            serializer.Serialize(writer, new SetupSwitches { OverrideUserDefinedAccesses = false });

            var loaded = (SetupSwitches)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.False(loaded.OverrideUserDefinedAccesses);
        }
    }
}
