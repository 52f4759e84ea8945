/*
 * Describes one text item: where its text comes from (SourceType with Parameter, Formula or
 * UniversalPath), plus its format, indent, visibility and optional font. It moves these to and
 * from XML attributes plus a Font child element. WriteXml leaves out values that ReadXml fills in
 * by itself when an attribute is absent, such as an indent of 4, not visible, or empty strings.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles;

public class TextSetting : IXmlSerializable
{
	public TextSetting()
	{
	}

	/// <summary>
	/// Sets Format to empty, while SourceType, Formula, UniversalPath and Font keep their type
	/// defaults.
	/// </summary>
	public TextSetting(String parameter, Boolean isVisible, Double indent)
	{
		Parameter = parameter;
		IsVisible = isVisible;
		Indent = indent;
		Format = String.Empty;
	}

	public Double Indent { get; set; }
	public Boolean IsVisible { get; set; }
	public TextSourceType SourceType { get; set; }
	public String Parameter { get; set; }
	public FormulaMacro Formula { get; set; }
	public String UniversalPath { get; set; }
	public String Format { get; set; }
	public FontSetting Font { get; set; }

	XmlSchema IXmlSerializable.GetSchema()
	{
		return null;
	}

	void IXmlSerializable.ReadXml(XmlReader reader)
	{
		if (Enum.TryParse<TextSourceType>(reader.GetAttribute("SourceType"), out var result))
		{
			SourceType = result;
		}

		// A whitespace-only Parameter is not written, so it reads back as an empty string.
		Parameter = reader.GetAttribute("Parameter") ?? String.Empty;

		var formula = reader.GetAttribute("Formula");
		if (formula != null)
		{
			Formula = new FormulaMacro(formula);
		}
		
		Format = reader.GetAttribute("Format") ?? String.Empty;
		UniversalPath = reader.GetAttribute("UniversalPath") ?? String.Empty;
		var attribute = reader.GetAttribute("Indent");
		// 4.0 matches the indent value that WriteXml leaves out.
		Indent = attribute == null ? 4.0 : Convert.ToDouble(attribute, CultureInfo.InvariantCulture);
		// This is an exact, case-sensitive match with "True", the text true.ToString() gives, so
		// "true" or a missing attribute reads as false.
		IsVisible = reader.GetAttribute("IsVisible") == true.ToString();

		if (reader.IsEmptyElement)
		{
			reader.Read();
			return;
		}

		// ReadEndElement below expects the closing tag next, so only a single Font child is
		// consumed.
		reader.ReadStartElement();

		if (reader.Name == "Font")
		{
			Font = new FontSetting();
			((IXmlSerializable)Font).ReadXml(reader);
			// FontSetting reads only its attributes and leaves the reader on its element.
			reader.Skip();
		}

		reader.ReadEndElement();
	}

	void IXmlSerializable.WriteXml(XmlWriter writer)
	{
		// ReferencePath (0) is the implied source type, so it is written only when it differs.
		if (SourceType != TextSourceType.ReferencePath)
		{
			writer.WriteAttributeString("SourceType", SourceType.ToString());
		}

		if (!String.IsNullOrWhiteSpace(Parameter))
		{
			writer.WriteAttributeString("Parameter", Parameter);
		}

		if (Formula != null)
		{
			writer.WriteAttributeString("Formula", Formula.Formula);
		}

		if (!String.IsNullOrWhiteSpace(UniversalPath))
		{
			writer.WriteAttributeString("UniversalPath", UniversalPath);
		}

		if (!String.IsNullOrWhiteSpace(Format))
		{
			writer.WriteAttributeString("Format", Format);
		}

		if (Indent != 4)
		{
			writer.WriteAttributeString("Indent", Convert.ToString(Indent, CultureInfo.InvariantCulture));
		}

		if (IsVisible)
		{
			writer.WriteAttributeString("IsVisible", true.ToString());
		}

		if (Font != null)
		{
			writer.WriteStartElement("Font");
			((IXmlSerializable)Font).WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
