/*
 * Describes one layout row as a size value plus a SizeType, both stored in the attributes of a Row
 * element rather than in child elements.
 */
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    [DebuggerDisplay("{Value}-{SizeType}")]
    public class RowDescription : Description
    {
        public const string RowString = "Row";
        public const string ValueString = "Value";
        public const string TypeString = "Type";

        public double Value { get; set; }

        public SizeType SizeType { get; set; }

        /// <summary>
        /// Left empty because GetXmlElementInstance already puts both values into attributes.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
        }

        protected override XElement GetXmlElementInstance()
        {
            // Invariant culture keeps the decimal point fixed, so 1.5 is written as "1.5" even
            // where the local separator is a comma, and the reader parses it with the same
            // culture.
            return new XElement(
                RowString,
                new XAttribute(ValueString, Value.ToString(CultureInfo.InvariantCulture)),
                new XAttribute(TypeString, SizeType));
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            // Unknown attributes are skipped, and unparsable values keep the current ones.
            // Enum.TryParse here is case-sensitive and also accepts a numeric string.
            foreach (var a in element.Attributes())
            {
                if (a.Name.LocalName == ValueString)
                {
                    if (double.TryParse(a.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                    {
                        Value = value;
                    }
                }

                else if (a.Name.LocalName == TypeString)
                {
                    if (System.Enum.TryParse<SizeType>(a.Value, out var sizeType))
                    {
                        SizeType = sizeType;
                    }
                }
            }
        }
        
        /// <summary>
        /// No base call is made here, and a source of another type leaves this row unchanged.
        /// </summary>
        public override void CopyFrom(Description description)
        {
            if (!(description is RowDescription desc))
            {
                return;
            }

            Value = desc.Value;
            SizeType = desc.SizeType;
        }
    }
}
