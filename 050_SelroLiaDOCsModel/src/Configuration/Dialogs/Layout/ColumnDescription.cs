/*
 * Describes one layout column as a numeric value plus a size type. Both are kept as attributes of
 * a Column element rather than as child elements, so FillXmlElement adds nothing and
 * ReadXmlElement only scans attributes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	[DebuggerDisplay("{Value}-{SizeType}")]
	public class ColumnDescription : Description
	{
		public const String ColumnString = "Column";
		public const String ValueString = "Value";
		public const String TypeString = "Type";

		public ColumnDescription()
		{ }

		public double Value { get; set; }

		public SizeType SizeType { get; set; }

		/// <summary>
		/// Nothing to add, because both values are already placed as attributes by
		/// GetXmlElementInstance.
		/// </summary>
		protected override void FillXmlElement(XElement element) { }

		protected override XElement GetXmlElementInstance()
		{
			// The invariant culture keeps a decimal point, so 12.5 is written as 12.5 and not 12,5
			// under a comma culture. ReadXmlElement parses with the same culture. SizeType is
			// written as its member name.
			return new XElement(ColumnString,
				new XAttribute(ValueString, Value.ToString(CultureInfo.InvariantCulture)),
				new XAttribute(TypeString, SizeType));
		}

		protected internal override void ReadXmlElement(XElement element)
		{
			foreach (var xmlAttribute in element.Attributes())
			{
				if (xmlAttribute.Name.LocalName == ValueString)
				{
					// NumberStyles.Number allows a sign, a decimal point and thousands separators
					// but no exponent, so 1e3 fails and Value is left unchanged.
					if (double.TryParse(xmlAttribute.Value, NumberStyles.Number, CultureInfo.InvariantCulture,
						out var value))
						Value = value;
				}
				else if (xmlAttribute.Name.LocalName == TypeString)
				{
					// Enum.TryParse accepts the member name that is written and also a numeric
					// string. On failure SizeType keeps its previous value.
					if (Enum.TryParse(xmlAttribute.Value, out SizeType type))
						SizeType = type;
				}
			}
		}

		public override void CopyFrom(Description description)
		{
			if (!(description is ColumnDescription columnDescription))
				return;

			Value = columnDescription.Value;
			SizeType = columnDescription.SizeType;
		}
	}
}
