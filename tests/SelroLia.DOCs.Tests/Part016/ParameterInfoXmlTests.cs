/*
 * Round-trips a ParameterInfo through XmlSerializer, the form its saved state takes. The
 * list-value types are passed as extra types so the serializer can handle them. Type, field name,
 * key Guid and flags must survive.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part016
{
    public class ParameterInfoXmlTests
    {
        [Fact]
        public void ParameterStateSurvivesXmlSnapshot()
        {
            // The saved parameter state (PreviousState) is an XmlSerializer snapshot.
            var serializer = new XmlSerializer(typeof(ParameterInfo), new[] { typeof(ParameterListValue), typeof(UpdatedParameterListValue) });
            // Encrypted is never set here, yet the copy reports true; it follows from the
            // non-empty CertificateGuid.
            var source = new ParameterInfo(ParameterTypeId.Int)
            {
                Key = new GuidKey(4, Guid.NewGuid()),
                FieldName = "Amount",
                Length = -1,
                IsIndexed = true,
                CertificateGuid = Guid.NewGuid(),
            };

            var text = new StringWriter();
            serializer.Serialize(text, source);
            var copy = (ParameterInfo)serializer.Deserialize(new StringReader(text.ToString()));

            Assert.Equal(ParameterTypeId.Int, copy.ParameterType);
            Assert.Equal("Amount", copy.FieldName);
            Assert.Equal(source.Key.Guid, copy.Key.Guid);
            Assert.True(copy.IsIndexed);
            Assert.True(copy.Encrypted);
        }
    }
}
