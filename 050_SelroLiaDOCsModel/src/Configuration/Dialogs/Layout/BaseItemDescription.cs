/*
 * Holds the grid position, spans, sizes, size restriction and tab-order settings of one dialog
 * layout item, and converts them to and from an XML element. FillXmlElement writes location and
 * size values as attributes and the naming and tab values as child elements, leaving out values
 * that equal their defaults. ReadXmlElement parses the attributes first, then derives a
 * restriction for layouts that carry only the two fixed flags, then reads the child elements. The
 * SizeRestriction setter keeps IsWidthFixed and IsHeightFixed in step through
 * UpdateSizeFixedStates, so any explicit assignment of those flags has to come after it.
 */
#nullable enable

using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Describes one element on a dialog layout grid. The location block is written to XML as
    /// attributes and Name, TabIndex and IsTabStop as child elements. ReadXmlElement reads
    /// TabIndex and IsTabStop from attributes or child elements and Name only from a child element.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay(
        "Column = {Column}, ColumnSpan = {ColumnSpan}, Row = {Row}, RowSpan = {RowSpan}, " +
        "Type = {GetType().Name}, Width = {Width}, Height = {Height}")]
    public abstract class BaseItemDescription
        : Description
    {
        /// <summary>
        /// The XML names are built with nameof, so each one equals its property name and changes
        /// with it. FillXmlElement and ReadXmlElement both match on these constants, which keeps
        /// the written and the read names identical.
        /// </summary>
        public const string WidthString = nameof(Width);
        public const string MinWidthString = nameof(MinWidth);
        public const string HeightString = nameof(Height);
        public const string MinHeightString = nameof(MinHeight);
        public const string SizeRestrictionString = nameof(SizeRestriction);
        public const string AllowHorizontalSizingString = nameof(AllowHorizontalSizing);
        public const string AllowVerticalSizingString = nameof(AllowVerticalSizing);
        public const string IsWidthFixedString = nameof(IsWidthFixed);
        public const string IsHeightFixedString = nameof(IsHeightFixed);
        public const string ColumnString = nameof(Column);
        public const string RowString = nameof(Row);
        public const string ColumnSpanString = nameof(ColumnSpan);
        public const string RowSpanString = nameof(RowSpan);
        public const string NameString = nameof(Name);
        /// <summary>
        /// These two are plain literals and are not tied to any property of this class.
        /// </summary>
        public const string ControlString = "Control";
        public const string TypeString = "Type";
        public const string TabIndexString = nameof(TabIndex);
        public const string IsTabStopString = nameof(IsTabStop);

        /// <summary>
        /// TabIndex starts at Int32.MaxValue, and FillXmlElement writes a TabIndex element only
        /// when the value differs from it. An item that was never given a tab index therefore
        /// leaves no TabIndex in the XML and reads back as Int32.MaxValue.
        /// </summary>
        private const int TabIndexDefaultValue = Int32.MaxValue;
        /// <summary>
        /// IsTabStop is written only when it is false, so a missing element means true.
        /// </summary>
        private const bool IsTabStopDefaultValue = true;

        /// <summary>
        /// Shared predicates: the first returns true for null or empty text, the second also for
        /// whitespace-only text, so " " passes the second but not the first.
        /// </summary>
        protected static Func<string?, bool> DefaultStringIsNullOrEmptyValidator = x => String.IsNullOrEmpty(x);
        protected static Func<string?, bool> DefaultStringIsNullOrWhiteSpaceValidator = x => String.IsNullOrWhiteSpace(x);

        /// <summary>
        /// Null means no restriction was set or read, and FillXmlElement then leaves out the
        /// SizeRestriction attribute.
        /// </summary>
        private SizeRestriction? _sizeRestriction;

        /// <summary>
        /// UpdateSizeFixedStates uses this when SizeRestriction.Default is assigned. Default then
        /// gets FixHeight's flags, IsWidthFixed null and IsHeightFixed true, while SizeRestriction
        /// itself keeps the value Default.
        /// </summary>
        public SizeRestriction DefaultSizeRestriction { get; } = SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixHeight;


        /// <summary>
        /// Spans start at 1 because FillXmlElement writes only spans above 1, and ReadXmlElement
        /// keeps this value when no span attribute is present. A ColumnSpan of 0 is therefore not
        /// written and reads back as 1.
        /// </summary>
        public BaseItemDescription()
        {
            this.ColumnSpan = 1;
            this.RowSpan = 1;
            this.TabIndex = TabIndexDefaultValue;
            this.IsTabStop = IsTabStopDefaultValue;
        }

        public int Column { get; set; }
        public int Row { get; set; }
        /// <summary>
        /// Количество колонок, которые занимает элемент
        /// </summary>
        public int ColumnSpan { get; set; }
        /// <summary>
        /// Количество строк, которые занимает элемент
        /// </summary>
        public int RowSpan { get; set; }

        /// <summary>
        /// Ширина элемента.
        /// </summary>
        public float Width { get; set; }
        /// <summary>
        /// Высотка элемента.
        /// </summary>
        public float Height { get; set; }
        public float MinWidth { get; set; }
        public float MinHeight { get; set; }
        /// <summary>
        /// Assigning a value also rewrites IsWidthFixed and IsHeightFixed through
        /// UpdateSizeFixedStates. Assigning null leaves both flags as they were.
        /// </summary>
        public SizeRestriction? SizeRestriction
        {
            get => _sizeRestriction;
            set
            {
                _sizeRestriction = value;

                if (_sizeRestriction.HasValue)
                {
                    UpdateSizeFixedStates(_sizeRestriction.Value);
                }
            }
        }
        /// <summary>
        /// Разрешает выравнивание (растягивание) элемента по горизонтали.
        /// </summary>
        public bool AllowHorizontalSizing { get; set; }
        /// <summary>
        /// Разрешает выравнивание (растягивание) элемента по вертикали.
        /// </summary>
        public bool AllowVerticalSizing { get; set; }
        public bool IsCustomSizeConstraintsType { get; set; }
        /// <summary>
        /// These flags are nullable, and UpdateSizeFixedStates stores "not fixed" as null, never as
        /// false.
        /// </summary>
        public bool? IsWidthFixed { get; set; }
        public bool? IsHeightFixed { get; set; }
        public string? Name { get; set; }
        public int TabIndex { get; set; }
        public bool IsTabStop { get; set; }

        /// <summary>
        /// A derived item overrides this with false to leave out every location and size attribute;
        /// Name, TabIndex and IsTabStop are still written.
        /// </summary>
        protected virtual bool ShowLocationInXml => true;

        protected override void FillXmlElement(XElement element)
        {
            // A null element is ignored and nothing is written.
            if (element is null)
            {
                return;
            }

            if (ShowLocationInXml)
            {
                element.Add(new XAttribute(RowString, Row));
                element.Add(new XAttribute(ColumnString, Column));

                // A span of 1 or less is omitted because reading falls back to the constructor's
                // 1.
                if (ColumnSpan > 1)
                {
                    element.Add(new XAttribute(ColumnSpanString, ColumnSpan));
                }

                if (RowSpan > 1)
                {
                    element.Add(new XAttribute(RowSpanString, RowSpan));
                }

                // Floats are written with the invariant format, so 1.5 becomes "1.5" under any
                // current culture, and ReadXmlElement parses them with the same format.
                element.Add(new XAttribute(WidthString, Width.ToString(CultureInfo.InvariantCulture.NumberFormat)));
                element.Add(new XAttribute(MinWidthString, MinWidth.ToString(CultureInfo.InvariantCulture.NumberFormat)));
                element.Add(new XAttribute(HeightString, Height.ToString(CultureInfo.InvariantCulture.NumberFormat)));
                element.Add(new XAttribute(MinHeightString, MinHeight.ToString(CultureInfo.InvariantCulture.NumberFormat)));
                element.Add(new XAttribute(AllowHorizontalSizingString, AllowHorizontalSizing));
                element.Add(new XAttribute(AllowVerticalSizingString, AllowVerticalSizing));

                // SizeRestriction is added before IsWidthFixed and IsHeightFixed. ReadXmlElement
                // visits attributes in document order, so on read-back the setter derives the
                // flags first and the explicit flag attributes then replace them.
                if (this.SizeRestriction is not null)
                {
                    element.Add(new XAttribute(SizeRestrictionString, this.SizeRestriction));
                }

                if (IsWidthFixed is not null)
                {
                    element.Add(new XAttribute(IsWidthFixedString, IsWidthFixed.Value));
                }

                if (IsHeightFixed is not null)
                {
                    element.Add(new XAttribute(IsHeightFixedString, IsHeightFixed.Value));
                }
            }

            // Name, TabIndex and IsTabStop are child elements rather than attributes, whatever
            // ShowLocationInXml returns.
            if (!String.IsNullOrEmpty(Name))
            {
                element.Add(new XElement(NameString, Name));
            }

            if (TabIndex != TabIndexDefaultValue)
            {
                element.Add(new XElement(TabIndexString, TabIndex));
            }

            if (!IsTabStop)
            {
                element.Add(new XElement(IsTabStopString, IsTabStop));
            }
        }
        protected internal override void ReadXmlElement(XElement element)
        {
            // Attributes are handled in document order and unknown names are skipped. A value that
            // fails to parse leaves its property unchanged. Integers and booleans are parsed
            // without a format argument, while floats use the invariant format.
            foreach (var attribute in element.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case ColumnString:
                        if (Int32.TryParse(attribute.Value, out var column))
                        {
                            Column = column;
                        }
                        break;

                    case RowString:
                        if (Int32.TryParse(attribute.Value, out var row))
                        {
                            Row = row;
                        }
                        break;

                    case ColumnSpanString:
                        if (Int32.TryParse(attribute.Value, out var columnSpan))
                        {
                            ColumnSpan = columnSpan;
                        }
                        break;

                    case RowSpanString:
                        if (Int32.TryParse(attribute.Value, out var rowSpan))
                        {
                            RowSpan = rowSpan;
                        }
                        break;

                    // Enum.TryParse accepts member names and numeric strings. A number that
                    // matches no member still parses, and then UpdateSizeFixedStates, called from
                    // the setter, throws ArgumentOutOfRangeException out of ReadXmlElement.
                    case SizeRestrictionString:
                        if (Enum.TryParse<SizeRestriction>(attribute.Value, out var sizeRestriction))
                        {
                            SizeRestriction = sizeRestriction;
                        }
                        break;

                    case AllowHorizontalSizingString:
                        if (Boolean.TryParse(attribute.Value, out var allowHorizontalSizing))
                        {
                            AllowHorizontalSizing = allowHorizontalSizing;
                        }
                        break;

                    case AllowVerticalSizingString:
                        if (Boolean.TryParse(attribute.Value, out var allowVerticalSizing))
                        {
                            AllowVerticalSizing = allowVerticalSizing;
                        }
                        break;

                    // If this attribute follows SizeRestriction, its value replaces the one the
                    // setter derived. If it comes first, a later SizeRestriction attribute
                    // overwrites it.
                    case IsWidthFixedString:
                        if (Boolean.TryParse(attribute.Value, out var isWidthFixed))
                        {
                            IsWidthFixed = isWidthFixed;
                        }
                        break;

                    case IsHeightFixedString:
                        if (Boolean.TryParse(attribute.Value, out var isHeightFixed))
                        {
                            IsHeightFixed = isHeightFixed;
                        }
                        break;

                    case WidthString:
                        if (Single.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var width))
                        {
                            Width = width;
                        }
                        break;

                    case MinWidthString:
                        if (Single.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var minWidth))
                        {
                            MinWidth = minWidth;
                        }
                        break;

                    case HeightString:
                        if (Single.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var height))
                        {
                            Height = height;
                        }
                        break;

                    case MinHeightString:
                        if (Single.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out var minHeight))
                        {
                            MinHeight = minHeight;
                        }
                        break;

                    case TabIndexString:
                        if (Int32.TryParse(attribute.Value, out var tabIndex))
                        {
                            TabIndex = tabIndex;
                        }
                        break;

                    case IsTabStopString:
                        if (Boolean.TryParse(attribute.Value, out var isTabStop))
                        {
                            IsTabStop = isTabStop;
                        }
                        break;
                }
            }

            // Для обратной совместимости со старыми макетами
            if (this.SizeRestriction is null)
            {
                // A restriction is derived only when both flags were read; with just one flag
                // SizeRestriction stays null. For example, IsWidthFixed true and IsHeightFixed
                // false give FixWidth, and the setter then leaves IsWidthFixed true and sets
                // IsHeightFixed to null, so the read false becomes null.
                if (IsWidthFixed is not null)
                {
                    if (IsHeightFixed is not null)
                    {
                        UpdateSizeRestriction(IsWidthFixed.Value, IsHeightFixed.Value);
                    }
                }
            }

            // Name is read only from a child element whose name has no namespace, and the first
            // match is used. An empty element gives an empty Name rather than null.
            var nameElement = element.Elements().FirstOrDefault(e => e.Name == NameString);

            if (nameElement is not null)
            {
                Name = nameElement.Value;
            }

            // Child elements are read after the attribute loop, so a TabIndex or IsTabStop child
            // element overrides an attribute of the same name.
            var tabIndexElement = element.Elements().FirstOrDefault(e => e.Name == TabIndexString);

            if (tabIndexElement is not null && Int32.TryParse(tabIndexElement.Value, out var tabIndexValue))
            {
                TabIndex = tabIndexValue;
            }

            var isTabStopElement = element.Elements().FirstOrDefault(e => e.Name == IsTabStopString);

            if (isTabStopElement is not null && Boolean.TryParse(isTabStopElement.Value, out var isTabStopValue))
            {
                IsTabStop = isTabStopValue;
            }
        }

        /// <summary>
        /// Maps the two flags to one of four restrictions and never yields Default. Because it
        /// assigns through the property, UpdateSizeFixedStates runs again and turns each false flag
        /// into null.
        /// </summary>
        private void UpdateSizeRestriction(bool fixWidth, bool fixHeight)
        {
            if (fixWidth && fixHeight)
            {
                SizeRestriction = SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixSize;
            }
            else if (!fixWidth && !fixHeight)
            {
                SizeRestriction = SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FreeSize;
            }
            else if (fixWidth)
            {
                SizeRestriction = SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixWidth;
            }
            else
            {
                SizeRestriction = SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixHeight;
            }
        }

        /// <summary>
        /// Sets the flags that match a restriction, with "not fixed" stored as null. Default is
        /// resolved through DefaultSizeRestriction, which is FixHeight, so this recursion happens
        /// only once.
        /// </summary>
        private void UpdateSizeFixedStates(SizeRestriction sizeRestriction)
        {
            switch (sizeRestriction)
            {
                case SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.Default:
                    UpdateSizeFixedStates(DefaultSizeRestriction);
                    break;

                case SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FreeSize:
                    IsWidthFixed = default;
                    IsHeightFixed = default;
                    break;

                case SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixSize:
                    IsWidthFixed = true;
                    IsHeightFixed = true;
                    break;

                case SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixWidth:
                    IsWidthFixed = true;
                    IsHeightFixed = default;
                    break;

                case SelroLia.DOCs.Model.Configuration.Dialogs.Layout.SizeRestriction.FixHeight:
                    IsWidthFixed = default;
                    IsHeightFixed = true;
                    break;

                default:
                    // Reached by any value that is not a named member, such as an integer cast to
                    // SizeRestriction or a numeric string read from XML.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void CopyFrom(Description description)
        {
            // A source that is not a BaseItemDescription, including null, is ignored and nothing
            // is copied.
            if (!(description is BaseItemDescription baseItemDescription))
            {
                return;
            }

            Column = baseItemDescription.Column;
            Row = baseItemDescription.Row;
            RowSpan = baseItemDescription.RowSpan;
            ColumnSpan = baseItemDescription.ColumnSpan;
            Name = baseItemDescription.Name;
            MinHeight = baseItemDescription.MinHeight;
            MinWidth = baseItemDescription.MinWidth;
            Width = baseItemDescription.Width;
            Height = baseItemDescription.Height;
            TabIndex = baseItemDescription.TabIndex;
            IsTabStop = baseItemDescription.IsTabStop;
            // SizeRestriction is copied before the two flags because its setter rewrites them. The
            // next two lines then restore the source's exact flag values, even when they differ
            // from what the restriction would derive.
            SizeRestriction = baseItemDescription.SizeRestriction;
            IsWidthFixed = baseItemDescription.IsWidthFixed;
            IsHeightFixed = baseItemDescription.IsHeightFixed;
            AllowHorizontalSizing = baseItemDescription.AllowHorizontalSizing;
            AllowVerticalSizing = baseItemDescription.AllowVerticalSizing;
        }
    }
}
