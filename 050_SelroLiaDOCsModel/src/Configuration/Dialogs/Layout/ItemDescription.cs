/*
 * Holds the settings shared by dialog layout controls and maps them to and from XML child
 * elements. These cover visibility and enabling formulas, filter strings, text, header visibility,
 * size, placement and alignment, tooltips, font, colours, padding, margin and alignments.
 * FillXmlElement appends them after the BaseItemDescription fields, skipping empty strings and
 * several default values. ReadXmlElement runs the base reader and then matches each child element
 * by local name, ignoring any it does not know. Subclasses call both base methods before adding
 * their own elements, and CopyFrom likewise copies the base fields before these.
 */
using System;
using System.Drawing;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public abstract class ItemDescription : BaseItemDescription
    {
        /// <summary>
        /// Starting value of HeaderToControlDistance. The distance is written on every save, so
        /// this value only survives a read when the element is missing.
        /// </summary>
        private const Int32 DefaultHeaderToControlDistance = 5;

        /// <summary>
        /// Child element names. Each one is written by FillXmlElement and matched by local name in
        /// ReadXmlElement.
        /// </summary>
        public const String FormulaVisibleString = "FormulaVisible";
        public const String FormulaEnableString = "FormulaEnable";
        public const String FilterVisibleString = "FilterVisible";
        public const String FilterEnabledString = "FilterEnabled";
        public const String TextString = "Text";
        public const String HeaderVisibleString = "HeaderVisible";
        public const String HeaderTextSizeString = "HeaderTextSize";
        public const String HeaderLocationString = "HeaderLocation";
        public const String HeaderTextAlignmentString = "HeaderTextAlignment";
        public const String HeaderToControlDistanceString = "HeaderToControlDistance";
        public const String ToolTipTypeString = "ToolTipType";
        public const String ToolTipString = "ToolTip";
        public const String ToolTipFormulaString = "ToolTipFormula";
        public const String FontString = "Font";
        public const String FontColorARGBString = "FontColorARGB";
        public const String BackColorARGBString = "BackColorARGB";
        public const String PaddingString = "Padding";
        public const String MarginString = "Margin";
        public const String ControlTextHAlignmentString = "ControlTextHAlignment";
        public const String ControlTextVAlignmentString = "ControlTextVAlignment";
        public const String ItemHAlignmentString = "ItemHAlignment";
        public const String ItemVAlignmentString = "ItemVAlignment";
        public const String IsDefaultFontString = "IsDefaultFont";

        /// <summary>
        /// Свойство задает расстояние между заголовком и элементом.
        /// </summary>
        public Int32 HeaderToControlDistance { get; set; } = DefaultHeaderToControlDistance;

        /// <summary>
        /// A new item uses the default font with zero padding and margin. The other properties
        /// start at null, false, zero or the enum's zero value.
        /// </summary>
        public ItemDescription()
        {
            IsDefaultFont = true;
            Margin = new Padding(0);
            Padding = new Padding(0);
        }
        /// <summary>
        /// These four strings are stored as raw text with no parsing. They are omitted from the XML
        /// when null or empty.
        /// </summary>
        public String FilterVisible { get; set; }
        public String FilterEnabled { get; set; }

        public String FormulaVisible { get; set; }
        public String FormulaEnable { get; set; }

        public ToolTipType ToolTipType { get; set; }
        public String ToolTip { get; set; }
        public String ToolTipFormula { get; set; }

        public String ControlName { get; set; }
        public Boolean HeaderVisible { get; set; }
        public String Text { get; set; }
        /// <summary>
        /// Размер LabelControl отвечающего за заголовок контрола, 
        /// при сдвиге заголовка вертикально или горизонтально
        /// </summary>
        public Size HeaderSize { get; set; }
        /// <summary>
        /// Положение текста заголовка относительно LabelControl, чтобы не сдвигать текст ручками
        /// </summary>
        public HeaderTextAligment HeaderTextAligment { get; set; }
        /// <summary>
        /// Положение LabelControl
        /// </summary>
        public Location HeaderLocation { get; set; }

        /// <summary>
        /// When a colour is null its element is omitted, so reading into a new instance leaves it
        /// null.
        /// </summary>
        public Int32? FontColorARGB { get; set; }
        public Font Font { get; set; }
        public Boolean IsDefaultFont { get; set; }
        public Int32? BackColorARGB { get; set; }
        public Layout.Padding Padding { get; set; }
        public Layout.Padding Margin { get; set; }
        public HorizontalAlignment ControlTextHAlignment { get; set; }
        public VerticalAlignment ControlTextVAlignment { get; set; }
        public Model.Configuration.Dialogs.HorizontalAlignment ItemHALignment { get; set; }
        public Model.Configuration.Dialogs.VerticalAlignment ItemVALignment { get; set; }

        protected override void FillXmlElement(XElement element)
        {
            // The inherited elements come first, ahead of this level's elements.
            base.FillXmlElement(element);
            if (!String.IsNullOrEmpty(FilterVisible))
                element.Add(new XElement(FilterVisibleString, FilterVisible));
            if (!String.IsNullOrEmpty(FilterEnabled))
                element.Add(new XElement(FilterEnabledString, FilterEnabled));
            if (!String.IsNullOrEmpty(FormulaVisible))
                element.Add(new XElement(FormulaVisibleString, FormulaVisible));
            if (!String.IsNullOrEmpty(FormulaEnable))
                element.Add(new XElement(FormulaEnableString, FormulaEnable));

            // Text is skipped when null or empty, so reading into a new instance leaves it null
            // rather than empty.
            if (!String.IsNullOrEmpty(Text))
                element.Add(new XElement(TextString, Text));

            // HeaderVisible, the header size, HeaderToControlDistance and ToolTipType are always
            // written.
            element.Add(new XElement(HeaderVisibleString, HeaderVisible));
            // Written as "width, height": a 120 by 20 size becomes "120, 20". ReadXmlElement
            // splits on the same ", ".
            element.Add(new XElement(HeaderTextSizeString, String.Format("{0}, {1}", HeaderSize.Width, HeaderSize.Height)));
            // Header alignment is omitted at UseParentOptions and header location at Left. When
            // either element is absent, the value already held is kept.
            if (HeaderTextAligment != HeaderTextAligment.UseParentOptions)
                element.Add(new XElement(HeaderTextAlignmentString, HeaderTextAligment));

            if (HeaderLocation != Location.Left)
                element.Add(new XElement(HeaderLocationString, HeaderLocation));
            element.Add(new XElement(HeaderToControlDistanceString, HeaderToControlDistance));

            element.Add(new XElement(ToolTipTypeString, ToolTipType));
            if (!String.IsNullOrEmpty(ToolTip))
                element.Add(new XElement(ToolTipString, ToolTip));

            if (!String.IsNullOrEmpty(ToolTipFormula))
                element.Add(new XElement(ToolTipFormulaString, ToolTipFormula));

            // A set Font or a cleared IsDefaultFont writes IsDefaultFont as false together with
            // the font text, which is empty when Font is null. A saved Font therefore reads back
            // with IsDefaultFont false. When IsDefaultFont is true and Font is null, neither
            // element appears.
            if ((!IsDefaultFont) || Font != null)
            {
                element.Add(new XElement(IsDefaultFontString, false));
                element.Add(new XElement(FontString, Font == null ? null : Font.ToString()));
            }

            if (FontColorARGB != null)
                element.Add(new XElement(FontColorARGBString, FontColorARGB.Value));
            if (BackColorARGB != null)
                element.Add(new XElement(BackColorARGBString, BackColorARGB.Value));

            // Padding and Margin are written with ToString and parsed back by
            // Layout.Padding.TryParse with a ", " separator, so the two formats have to agree.
            if (Padding != null)
                element.Add(new XElement(PaddingString, Padding.ToString()));

            if (Margin != null)
                element.Add(new XElement(MarginString, Margin.ToString()));

            // Each alignment is written only when it differs from the value it reads back as when
            // missing: Default for the control text (Layout enums), Center for the item.
            if (ControlTextHAlignment != HorizontalAlignment.Default)
                element.Add(new XElement(ControlTextHAlignmentString, ControlTextHAlignment));
            if (ControlTextVAlignment != VerticalAlignment.Default)
                element.Add(new XElement(ControlTextVAlignmentString, ControlTextVAlignment));
            if (ItemHALignment != Model.Configuration.Dialogs.HorizontalAlignment.Center)
                element.Add(new XElement(ItemHAlignmentString, ItemHALignment));
            if (ItemVALignment != Model.Configuration.Dialogs.VerticalAlignment.Center)
                element.Add(new XElement(ItemVAlignmentString, ItemVALignment));
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            // The base levels read their own elements from the same list first.
            base.ReadXmlElement(element);

            var xmlElements = element.Elements();
            // Children are scanned in document order, and a repeated element overwrites the
            // earlier value.
            foreach (var xmlElement in xmlElements)
            {
                String name = xmlElement.Name.LocalName;
                switch (name)
                {
                    case FilterVisibleString:
                        FilterVisible = xmlElement.Value;
                        break;
                    case FilterEnabledString:
                        FilterEnabled = xmlElement.Value;
                        break;
                    case FormulaVisibleString:
                        FormulaVisible = xmlElement.Value;
                        break;
                    case FormulaEnableString:
                        FormulaEnable = xmlElement.Value;
                        break;
                    case TextString:
                        Text = xmlElement.Value;
                        break;
                    case HeaderVisibleString:
                        Boolean bValue;
                        // In this case and the other parse-then-break cases, text that does not
                        // parse leaves the property at its current value.
                        if (!Boolean.TryParse(xmlElement.Value, out bValue))
                            break;
                        HeaderVisible = bValue;
                        break;

                    case HeaderTextSizeString:
                        // For example, "120, 20" splits into "120" and "20", giving Size(120, 20).
                        // A token that fails to parse becomes 0, so "abc, 20" gives Size(0, 20).
                        String[] tokens = xmlElement.Value.Split(new String[] { ", " }, StringSplitOptions.None);
                        Int32.TryParse(tokens[0], out var width);
                        Int32.TryParse(tokens[1], out var height);
                        this.HeaderSize = new System.Drawing.Size(width, height);
                        break;

                    case HeaderToControlDistanceString:
                        if (!Int32.TryParse(xmlElement.Value, out var intValue))
                            break;
                        HeaderToControlDistance = intValue;
                        break;

                    case HeaderTextAlignmentString:
                        HeaderTextAligment textAlign;
                        // The enum cases behave differently: an unrecognized value resets the
                        // property to the enum's zero value instead of keeping the old one.
                        HeaderTextAligment = Enum.TryParse(xmlElement.Value, out textAlign) ? textAlign : default;
                        break;

                    case HeaderLocationString:
                        Location headerLocation;
                        HeaderLocation = Enum.TryParse(xmlElement.Value, out headerLocation) ? headerLocation : default;
                        break;

                    case ToolTipTypeString:
                        ToolTipType toolTipType;
                        ToolTipType = Enum.TryParse(xmlElement.Value, out toolTipType) ? toolTipType : default;
                        break;

                    case ToolTipString:
                        ToolTip = xmlElement.Value;
                        break;

                    case ToolTipFormulaString:
                        ToolTipFormula = xmlElement.Value;
                        break;

                    // The braces keep val local to this case.
                    case IsDefaultFontString:
                        {
                            Boolean val;
                            if (!Boolean.TryParse(xmlElement.Value, out val))
                                break;
                            this.IsDefaultFont = val;
                        } 
                        break;
                    case FontColorARGBString:
                        Int32 fontColorARGB;
                        if (!Int32.TryParse(xmlElement.Value, out fontColorARGB))
                            break;
                        FontColorARGB = fontColorARGB;
                        break;

                    case BackColorARGBString:
                        Int32 backColorARGB;
                        if (!Int32.TryParse(xmlElement.Value, out backColorARGB))
                            break;
                        BackColorARGB = backColorARGB;
                        break;

                    case PaddingString:
                        Layout.Padding paddingResult;
                        // The value must use ", " between its parts. If it fails to parse, the
                        // current Padding stays; Margin below follows the same rule.
                        if (!Layout.Padding.TryParse(xmlElement.Value, out paddingResult, ", "))
                            break;
                        Padding = paddingResult;
                        break;

                    case MarginString:
                        Layout.Padding marginResult;
                        if (!Layout.Padding.TryParse(xmlElement.Value, out marginResult, ", "))
                            break;
                        Margin = marginResult;
                        break;

                    case FontString:
                        Layout.Font font;
                        // For a font to round-trip, Layout.Font.TryParse has to accept the text
                        // that Font.ToString produced in FillXmlElement. If parsing fails, Font
                        // keeps its value.
                        if (!Layout.Font.TryParse(xmlElement.Value, out font))
                            break;
                        this.Font = font;
                        break;

                    case ControlTextHAlignmentString:
                        HorizontalAlignment horizontalAlignment;
                        ControlTextHAlignment = Enum.TryParse(xmlElement.Value, out horizontalAlignment) ? horizontalAlignment : default;
                        break;

                    case ControlTextVAlignmentString:
                        VerticalAlignment verticalAlignment;
                        ControlTextVAlignment = Enum.TryParse(xmlElement.Value, out verticalAlignment) ? verticalAlignment : default;
                        break;

                    case ItemHAlignmentString:
                        Dialogs.HorizontalAlignment itemHAlignment;
                        ItemHALignment = Enum.TryParse(xmlElement.Value, out itemHAlignment) ? itemHAlignment : default;
                        break;

                    case ItemVAlignmentString:
                        Dialogs.VerticalAlignment itemVerticalAlignment;
                        ItemVALignment = Enum.TryParse(xmlElement.Value, out itemVerticalAlignment) ? itemVerticalAlignment : default;
                        break;

                    default:
                        break;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            // Base fields come first. If the source is not an ItemDescription, only those base
            // fields are copied.
            base.CopyFrom(description);

            var itemDescription = description as ItemDescription;
            if (itemDescription == null)
                return;

            this.Text = itemDescription.Text;
            this.BackColorARGB = itemDescription.BackColorARGB;
            this.ControlTextHAlignment = itemDescription.ControlTextHAlignment;
            this.ControlTextVAlignment = itemDescription.ControlTextVAlignment;
            this.FilterEnabled = itemDescription.FilterEnabled;
            this.FilterVisible = itemDescription.FilterVisible;
            this.FontColorARGB = itemDescription.FontColorARGB;
            this.FormulaEnable = itemDescription.FormulaEnable;
            this.FormulaVisible = itemDescription.FormulaVisible;
            this.HeaderLocation = itemDescription.HeaderLocation;
            this.HeaderSize = itemDescription.HeaderSize;
            this.HeaderTextAligment = itemDescription.HeaderTextAligment;
            this.HeaderToControlDistance = itemDescription.HeaderToControlDistance;
            this.HeaderVisible = itemDescription.HeaderVisible;
            this.IsDefaultFont = itemDescription.IsDefaultFont;
            this.ItemHALignment = itemDescription.ItemHALignment;
            this.ItemVALignment = itemDescription.ItemVALignment;
            this.Margin = itemDescription.Margin;
            this.Padding = itemDescription.Padding;
            this.ToolTip = itemDescription.ToolTip;
            this.ToolTipFormula = itemDescription.ToolTipFormula;
            this.ToolTipType = itemDescription.ToolTipType;
            this.FontColorARGB = itemDescription.FontColorARGB;
            this.Font = itemDescription.Font;
        }
    }
}
