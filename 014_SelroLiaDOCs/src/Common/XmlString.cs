/*
 * Carries a string of XML through IXmlSerializable. WriteXml writes text that parses as an XML
 * fragment as raw markup and escapes any other text, and ReadXml takes the element back into the
 * string. Both directions go through the _value field, which the string conversions and ToString
 * expose.
 */
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// A string that holds XML and is written into an XML document as its own markup (not as
    /// escaped text), so settings and filters keep readable XML in import/export files. Text
    /// that is not well-formed XML is written escaped and reads back unchanged.
    /// </summary>
    public sealed class XmlString : IXmlSerializable
    {
        private string _value;

        public XmlString()
        {
        }

        public XmlString( string value )
        {
            _value = value;
        }

        /// <summary>
        /// A null string converts to a null XmlString, not to an XmlString that holds null.
        /// </summary>
        public static implicit operator XmlString( string value )
        {
            return value == null ? null : new XmlString(value);
        }

        public static implicit operator string( XmlString value )
        {
            return value?._value;
        }

        public override string ToString()
        {
            return _value;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml( XmlReader reader )
        {
            reader.MoveToContent();
            // Reads the whole element and moves the reader past it. When it has child elements,
            // every child node (text between them included) is joined unformatted, so
            // "<a>1</a><b/>" comes back as markup; otherwise only the element's text is kept.
            var element = (XElement)XNode.ReadFrom(reader);
            _value = element.HasElements
                ? string.Concat(element.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)))
                : element.Value;
        }

        void IXmlSerializable.WriteXml( XmlWriter writer )
        {
            // A null or empty value leaves the element with no content.
            if ( string.IsNullOrEmpty(_value) )
                return;

            if ( IsMarkup(_value) )
                writer.WriteRaw(_value);
            else
                writer.WriteString(_value);
        }

        private static bool IsMarkup( string value )
        {
            // Text such as "a < b" fails this first test and is written escaped.
            if ( value.TrimStart().StartsWith("<") == false )
                return false;

            try
            {
                // Any XmlException, for example from an unclosed "<a>", makes the value count as
                // text rather than markup. An XML declaration or DOCTYPE is rejected, so raw
                // output never holds one inside the surrounding element.
                using ( var reader = XmlReader.Create(new System.IO.StringReader(value), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit }) )
                {
                    while ( reader.Read() )
                    {
                        if ( reader.NodeType == XmlNodeType.XmlDeclaration || reader.NodeType == XmlNodeType.DocumentType )
                            return false;
                    }
                }
                return true;
            }
            catch ( XmlException )
            {
                return false;
            }
        }
    }
}
