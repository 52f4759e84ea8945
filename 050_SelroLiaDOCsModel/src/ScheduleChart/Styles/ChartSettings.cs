/*
 * Holds the colors, line thickness, row-height values and header font of a chart and moves them to
 * and from XML by hand through IXmlSerializable. Each property starts at a matching Default value.
 * WriteXml writes nothing at all when every property still matches. Otherwise it writes five color
 * attributes unconditionally, writes the rest only when changed, and adds a HeaderFontSettings
 * child element. ReadXml takes the attributes first while the reader sits on the start tag, then
 * reads the header font from the first child and skips everything else up to the matching end tag.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles;

public class ChartSettings : IXmlSerializable
{
	/// <summary>
	/// These are the XML attribute and element names, and ReadXml looks up exactly these strings.
	/// That is why a stored name can differ from its property (RowOddColor is stored as
	/// RowUnevenColor), and changing a string stops existing documents from being read into that
	/// property.
	/// </summary>
	private const String RowEvenColorString = "RowEvenColor";
	private const String RowOddColorString = "RowUnevenColor";
	private const String RowReadOnlyColorString = "RowReadOnlyColor";
	private const String SelectedRowHighlightColorString = "SelectedRowHighlightColor";
	private const String ColumnHolidayColorString = "ColumnHolidayColor";
	private const String ColumnCurrentColorString = "ColumnCurrentColor";
	private const String LineColorString = "VerticalLineColor";
	private const String LineThicknessString = "VerticalLineThickness";
	private const String HeaderColorString = "HeaderColor";
	private const String HeaderCurrentColorString = "HeaderCurrentColor";
	private const String HeaderFontSettingsString = "HeaderFontSettings";
	private const String RowHeightStepString = "RowHeightStep";
	private const String ElementRelativeRowHeightString = "ElementRelativeRowHeight";
	private const String SelectedElementBorderColorString = "SelectedElementBorderColor";
	private const String FocusedElementBorderColorString = "SelectedElementBorderThickness";

	/// <summary>
	/// These are the properties' starting values. WriteXml compares each property against them to
	/// decide which attributes to leave out, relying on a fresh instance already holding them when
	/// it is read.
	/// </summary>
	public static readonly Int32 DefaultRowEvenColor = -983041;
	public static readonly Int32 DefaultRowOddColor = -1828;
	/// <summary>
	/// The default is null, so the RowReadOnlyColor attribute is written only after a value has
	/// been assigned.
	/// </summary>
	public static readonly Int32? DefaultRowReadOnlyColor = null;
	public static readonly Int32 DefaultSelectedRowHighlightColor = -5192482;
	public static readonly Int32 DefaultColumnHolidayColor = 855613562;
	public static readonly Int32 DefaultColumnCurrentColor = 843776130;
	public static readonly Int32 DefaultLineColor = -8355712;
	public static readonly Int32 DefaultHeaderColor = -984833;
	public static readonly Int32 DefaultHeaderCurrentColor = -331546;
	/// <summary>
	/// static readonly fixes only the reference; the FontSetting object it points to is shared by
	/// every instance, which is why HeaderFontSettings and ReadXml work on the result of Clone()
	/// instead.
	/// </summary>
	public static readonly FontSetting DefaultHeaderFontSettings = FontSetting.CreateDefault();
	public static readonly Int32 DefaultSelectedElementBorderColor = -16777216;
	public static readonly Int32 DefaultFocusedElementBorderColor = -11908534;

	/// <summary>
	/// WriteXml compares these doubles exactly, so a thickness of 0.40000001 counts as changed and
	/// is written.
	/// </summary>
	public const Double DefaultLineThickness = 0.4;
	public const Double DefaultRowHeightStep = 30;
	public const Double DefaultElementRelativeRowHeight = 0.7;

	public Int32 RowEvenColor { get; set; } = DefaultRowEvenColor;
	public Int32 RowOddColor { get; set; } = DefaultRowOddColor;
	public Int32? RowReadOnlyColor { get; set; } = DefaultRowReadOnlyColor;
	public Int32 SelectedRowHighlightColor { get; set; } = DefaultSelectedRowHighlightColor;
	public Int32 ColumnHolidayColor { get; set; } = DefaultColumnHolidayColor;
	public Int32 ColumnCurrentColor { get; set; } = DefaultColumnCurrentColor;
	public Int32 LineColor { get; set; } = DefaultLineColor;
	public Double LineThickness { get; set; } = DefaultLineThickness;
	public Double RowHeightStep { get; set; } = DefaultRowHeightStep;
	public Double ElementRelativeRowHeight { get; set; } = DefaultElementRelativeRowHeight;
	public Int32 HeaderColor { get; set; } = DefaultHeaderColor;
	public Int32 HeaderCurrentColor { get; set; } = DefaultHeaderCurrentColor;
	public FontSetting HeaderFontSettings { get; set; } = DefaultHeaderFontSettings.Clone();
	public Int32 SelectedElementBorderColor { get; set; } = DefaultSelectedElementBorderColor;
	public Int32 FocusedElementBorderColor { get; set; } = DefaultFocusedElementBorderColor;

	public ChartSettings()
	{
	}

	XmlSchema IXmlSerializable.GetSchema()
	{
		return null;
	}

	void IXmlSerializable.WriteXml(XmlWriter writer)
	{
		// When every property still equals its default, the method returns before writing
		// anything, leaving the element with no attributes or child for ReadXml to apply.
		if (RowEvenColor == DefaultRowEvenColor &&
		    RowOddColor == DefaultRowOddColor &&
		    RowReadOnlyColor == DefaultRowReadOnlyColor &&
		    SelectedRowHighlightColor == DefaultSelectedRowHighlightColor &&
		    ColumnHolidayColor == DefaultColumnHolidayColor &&
		    ColumnCurrentColor == DefaultColumnCurrentColor &&
		    LineColor == DefaultLineColor &&
		    LineThickness == DefaultLineThickness &&
		    RowHeightStep == DefaultRowHeightStep &&
		    ElementRelativeRowHeight == DefaultElementRelativeRowHeight &&
		    HeaderColor == DefaultHeaderColor &&
		    HeaderCurrentColor == DefaultHeaderCurrentColor &&
		    SelectedElementBorderColor == DefaultSelectedElementBorderColor &&
		    FocusedElementBorderColor == DefaultFocusedElementBorderColor &&
		    HeaderFontSettings == DefaultHeaderFontSettings)
		{
			return;
		}

		// Once any value differs, these five colors are written whether changed or not. For
		// example, with only RowHeightStep set to 40, the output holds these five attributes plus
		// RowHeightStep="40".
		writer.WriteAttributeString(RowEvenColorString, TextToColorConverter.GetText(RowEvenColor));
		writer.WriteAttributeString(RowOddColorString, TextToColorConverter.GetText(RowOddColor));
		writer.WriteAttributeString(ColumnHolidayColorString, TextToColorConverter.GetText(ColumnHolidayColor));
		writer.WriteAttributeString(ColumnCurrentColorString, TextToColorConverter.GetText(ColumnCurrentColor));
		writer.WriteAttributeString(LineColorString, TextToColorConverter.GetText(LineColor));
		if (RowReadOnlyColor != DefaultRowReadOnlyColor)
		{
			writer.WriteAttributeString(RowReadOnlyColorString, TextToColorConverter.GetText(RowReadOnlyColor));
		}

		if (LineThickness != DefaultLineThickness)
		{
			// The invariant culture keeps the decimal separator a '.' whatever the current
			// culture, matching the parse in ReadXml.
			writer.WriteAttributeString(LineThicknessString, Convert.ToString(LineThickness, CultureInfo.InvariantCulture));
		}

		if (RowHeightStep != DefaultRowHeightStep)
		{
			writer.WriteAttributeString(RowHeightStepString, Convert.ToString(RowHeightStep, CultureInfo.InvariantCulture));
		}

		if (ElementRelativeRowHeight != DefaultElementRelativeRowHeight)
		{
			writer.WriteAttributeString(ElementRelativeRowHeightString, Convert.ToString(ElementRelativeRowHeight, CultureInfo.InvariantCulture));
		}

		if (SelectedRowHighlightColor != DefaultSelectedRowHighlightColor)
		{
			writer.WriteAttributeString(SelectedRowHighlightColorString, TextToColorConverter.GetText(SelectedRowHighlightColor));
		}

		if (HeaderColor != DefaultHeaderColor)
		{
			writer.WriteAttributeString(HeaderColorString, TextToColorConverter.GetText(HeaderColor));
		}

		if (HeaderCurrentColor != DefaultHeaderCurrentColor)
		{
			writer.WriteAttributeString(HeaderCurrentColorString, TextToColorConverter.GetText(HeaderCurrentColor));
		}

		if (SelectedElementBorderColor != DefaultSelectedElementBorderColor)
		{
			writer.WriteAttributeString(SelectedElementBorderColorString, TextToColorConverter.GetText(SelectedElementBorderColor));
		}

		if (FocusedElementBorderColor != DefaultFocusedElementBorderColor)
		{
			writer.WriteAttributeString(FocusedElementBorderColorString,
										TextToColorConverter.GetText(FocusedElementBorderColor));
		}

		// A null font is not written, so after a round trip HeaderFontSettings holds the
		// constructor's initial value rather than null.
		if (HeaderFontSettings != null && HeaderFontSettings != DefaultHeaderFontSettings)
		{
			writer.WriteStartElement(HeaderFontSettingsString);
			((IXmlSerializable)HeaderFontSettings).WriteXml(writer);
			writer.WriteEndElement();
		}
	}

	/// <summary>
	/// Attributes are read first because GetAttribute does not move the reader, while the content
	/// handling below advances it past the element.
	/// </summary>
	void IXmlSerializable.ReadXml(XmlReader reader)
	{
		TextToColorConverter.TrySetColor(reader.GetAttribute(RowEvenColorString), x => RowEvenColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(RowOddColorString), x => RowOddColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(RowReadOnlyColorString), x => RowReadOnlyColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(SelectedRowHighlightColorString), x => SelectedRowHighlightColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(ColumnHolidayColorString), x => ColumnHolidayColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(ColumnCurrentColorString), x => ColumnCurrentColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(LineColorString), x => LineColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(HeaderColorString), x => HeaderColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(HeaderCurrentColorString), x => HeaderCurrentColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(SelectedElementBorderColorString), x => SelectedElementBorderColor = x);
		TextToColorConverter.TrySetColor(reader.GetAttribute(FocusedElementBorderColorString), x => FocusedElementBorderColor = x);

		var attribute = reader.GetAttribute(LineThicknessString);
		if (!String.IsNullOrEmpty(attribute))
		{
			LineThickness = Convert.ToDouble(attribute, CultureInfo.InvariantCulture);
		}

		attribute = reader.GetAttribute(RowHeightStepString);
		if (!String.IsNullOrEmpty(attribute))
		{
			RowHeightStep = Convert.ToDouble(attribute, CultureInfo.InvariantCulture);
		}

		attribute = reader.GetAttribute(ElementRelativeRowHeightString);
		if (!String.IsNullOrEmpty(attribute))
		{
			ElementRelativeRowHeight = Convert.ToDouble(attribute, CultureInfo.InvariantCulture);
		}

		// A self-closing element has no child to read. Read() moves past it because the
		// XmlSerializer contract needs ReadXml to consume the whole element.
		if (reader.IsEmptyElement)
		{
			reader.Read();
			return;
		}

		// This is the depth of the start tag. Its matching end tag has the same depth while
		// children sit one deeper, which is how the skip loop below knows where to stop.
		var depth = reader.Depth;
		reader.ReadStartElement();
		// Only the node straight after the start tag is checked, so a HeaderFontSettings element
		// that follows another child is skipped rather than read.
		if (reader.Name == HeaderFontSettingsString)
		{
			// The font is read into the result of Clone() instead of into
			// DefaultHeaderFontSettings, the static object shared by every instance.
			HeaderFontSettings = DefaultHeaderFontSettings.Clone();
			((IXmlSerializable)HeaderFontSettings).ReadXml(reader);
		}

		// Skips the font element if its reader stopped on it, plus any unknown children, until the
		// matching end tag; the EOF check ends the loop on truncated input.
		while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
		{
			reader.Skip();
		}

		// Consumes the closing tag, leaving the reader on the node after this element.
		reader.ReadEndElement();
	}
}
