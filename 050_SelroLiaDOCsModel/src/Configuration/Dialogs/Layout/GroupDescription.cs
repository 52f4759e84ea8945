/*
 * Describes a dialog layout group (expand button, borders, icon, orientation, item spacing, grid
 * and child items) and writes it to and reads it from an XML control element. FillXmlElement emits
 * the grid, then the base item data unless the group is a root, then the group settings, and
 * finally an Items element built from each child's own GetXmlElement. ReadXmlElement lets the base
 * class read first, then applies the group settings it recognises by element name. Icon and
 * IconSource share state: giving either a real value clears the other, so at most one of them is
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class GroupDescription : ItemDescription
    {
        private const Double DefaultItemSpace = 4;

        public const String GroupString = "Group";
        public const String ExpandButtonLocationString = "ExpandButtonLocation";
        public const String ExpandButtonModeString = "ExpandButtonMode";
        public const String ExpandButtonVisibleString = "ExpandButtonVisible";
        public const String ExpandedString = "Expanded";
        public const String GroupBordersVisibleString = "GroupBordersVisible";
        public const String IconString = "Icon";
        public const String IconSourceString = "IconSource";
        public const String OrientationString = "Orientation";
        public const String TextAlignModeGroupString = "TextAlignModeGroup";
        public const String ItemSpaceString = "ItemSpace";

        public const String ItemsString = "Items";

        private System.Drawing.Image _icon;
        private Byte[] _iconSource;

        /// <summary>
        /// Свойство задает расстояние между дочерними элементами контроля в пикселах. По умолчанию 4 px.
        /// </summary>
        public Double ItemSpace { get; set; } = DefaultItemSpace;

        /// <summary>
        /// New groups start expanded, with borders shown, an empty grid and no items;
        /// ExpandButtonVisible and the enum settings keep their type defaults.
        /// </summary>
        public GroupDescription()
        {
            Grid = new GridDescription();
            Items = new List<BaseItemDescription>();
            Expanded = true;
            GroupBordersVisible = true;
        }

        public Boolean IsLayoutGroup { get; set; }
        public Boolean IsTab { get; set; }

        public GridDescription Grid { get; internal set; }
        public List<BaseItemDescription> Items { get; private set; }
        public GroupElementLocation ExpandButtonLocation { get; set; }
        public ExpandButtonMode ExpandButtonMode { get; set; }
        public TextAlignModeGroup TextAlignModeGroup { get; set; }

        public Boolean ExpandButtonVisible { get; set; }
        public Boolean Expanded { get; set; }
        public Boolean GroupBordersVisible { get; set; }

        /// <summary>
        /// Assigning a different image object, including null, drops any raw IconSource bytes;
        /// reassigning the same reference changes nothing.
        /// </summary>
        public System.Drawing.Image Icon
        {
            get { return _icon; }
            set
            {
                if (_icon == value)
                    return;

                _icon = value;
                _iconSource = null;
            }
        }

        /// <summary>
        /// When both the stored and the new bytes are null or empty the call is ignored, so
        /// clearing an already empty source leaves Icon alone; any other assignment, including null
        /// over existing bytes, replaces the bytes and drops the Icon.
        /// </summary>
        public Byte[] IconSource
        {
            get { return _iconSource; }
            set
            {
                if (_iconSource.IsNullOrEmpty() && value.IsNullOrEmpty())
                    return;

                _iconSource = value;
                _icon = null;
            }
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Subclasses that return true here make FillXmlElement skip the base item data.
        /// </summary>
        protected virtual Boolean IsRoot { get { return false; } }
        protected override Boolean ShowLocationInXml => !IsTab;

        /// <summary>
        /// An item counts as fixed only when IsHeightFixed is exactly true. A vertical group needs
        /// every item fixed and a horizontal one needs just one, so items with fixed and unfixed
        /// heights give false when vertical and true when horizontal; an empty group or another
        /// orientation gives false, and null is never returned.
        /// </summary>
        public Boolean? GetIsFixedHeightByItems()
        {
            if (Items.Any())
            {
                if(Orientation == Orientation.Vertical)
                { 
                    return Items.All(ableFixSize => ableFixSize.IsHeightFixed == true);
                }
                else if(Orientation == Orientation.Horizontal)
                {
                    return Items.Any(ableFixSize => ableFixSize.IsHeightFixed == true);
                }
            }
            return false;
        }

        /// <summary>
        /// Orientation plays no part here: one item with IsWidthFixed exactly true is enough, and
        /// an empty group gives false.
        /// </summary>
        public Boolean? GetIsFixedWidthByItems()
        {
            return Items.Any()
                && Items.Any(ableFixSize => ableFixSize.IsWidthFixed == true);
        }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, GroupString));
        }

        protected override void FillXmlElement(XElement element)
        {
            element.Add(Grid.GetXmlElement());
            if (!IsRoot)
                base.FillXmlElement(element);
            // Location and mode are written only when they differ from Default and Normal; on
            // reading, a missing element leaves the current value in place.
            if (ExpandButtonLocation != GroupElementLocation.Default)
                element.Add(new XElement(ExpandButtonLocationString, ExpandButtonLocation));
            if (ExpandButtonMode != ExpandButtonMode.Normal)
                element.Add(new XElement(ExpandButtonModeString, ExpandButtonMode));
            element.Add(new XElement(ExpandButtonVisibleString, ExpandButtonVisible));
            element.Add(new XElement(ExpandedString, Expanded));
            element.Add(new XElement(GroupBordersVisibleString, GroupBordersVisible));
            element.Add(new XElement(ItemSpaceString, ItemSpace));

            // Converting the image needs System.Drawing, so on other platforms an Icon is not
            // written at all; a null conversion result is skipped too.
            if (Icon != null && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var iconBytes = ImageOperations.ConvertImageToByteArray(Icon);
                if (iconBytes != null)
                    element.Add(new XElement(IconString, Convert.ToBase64String(iconBytes)));
            }

            if (!IconSource.IsNullOrEmpty())
                element.Add(new XElement(IconSourceString, Convert.ToBase64String(IconSource)));

            element.Add(new XElement(OrientationString, Orientation));
            element.Add(new XElement(TextAlignModeGroupString, TextAlignModeGroup));

            // Children are nested under one Items element in list order, so an empty Items element
            // is still written when the group has no children.
            var xitems = new XElement(ItemsString);
            foreach (var item in Items)
            {
                xitems.Add(item.GetXmlElement());
            }
            element.Add(xitems);
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            // The base class reads its own data first; the loop below then matches child elements
            // by local name, and names it does not list are ignored here.
            base.ReadXmlElement(element);

            var xmlElements = element.Elements();
            foreach (var xmlElement in xmlElements)
            {
                String name = xmlElement.Name.LocalName;
                switch (name)
                {
                    // For location, mode, the three flags and ItemSpace, text that fails to parse
                    // is skipped and the previous value kept; Enum.TryParse also accepts numeric
                    // text such as 1.
                    case ExpandButtonLocationString:
                        GroupElementLocation expandButtonLocation = GroupElementLocation.Default;
                        if (!Enum.TryParse(xmlElement.Value, out expandButtonLocation))
                            break;
                        ExpandButtonLocation = expandButtonLocation;
                        break;

                    case ExpandButtonModeString:
                        ExpandButtonMode expandButtonMode = ExpandButtonMode.Normal;
                        if (!Enum.TryParse(xmlElement.Value, out expandButtonMode))
                            break;
                        ExpandButtonMode = expandButtonMode;
                        break;

                    case ExpandButtonVisibleString:
                        Boolean expandButtonVisible = false;
                        if (!Boolean.TryParse(xmlElement.Value, out expandButtonVisible))
                            break;
                        ExpandButtonVisible = expandButtonVisible;
                        break;

                    case ExpandedString:
                        Boolean expanded = false;
                        if (!Boolean.TryParse(xmlElement.Value, out expanded))
                            break;
                        Expanded = expanded;
                        break;

                    case GroupBordersVisibleString:
                        Boolean groupBordersVisible = false;
                        if (!Boolean.TryParse(xmlElement.Value, out groupBordersVisible))
                            break;
                        GroupBordersVisible = groupBordersVisible;
                        break;

                    case IconString:
                        // Invalid Base64 text makes FromBase64String throw; on non-Windows
                        // platforms the decoded bytes are dropped and Icon stays unchanged.
                        byte[] buf = Convert.FromBase64String(xmlElement.Value);
                        if (buf != null && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // The stream is left open because the image reads from it for its whole lifetime.
                            System.IO.MemoryStream ms = new System.IO.MemoryStream(buf);
                            {
                                Icon = System.Drawing.Image.FromStream(ms);
                            }
                        }
                        break;

                    case IconSourceString:
                        // Non-empty bytes replace any icon read earlier and an icon read later
                        // replaces these bytes, so the later of Icon and IconSource in the XML
                        // wins; an empty element decodes to an empty array, which the setter
                        // ignores when no bytes are stored.
                        IconSource = Convert.FromBase64String(xmlElement.Value);
                        break;

                    case OrientationString:
                        Orientation orientation;
                        // Unlike the fields above, Orientation and TextAlignModeGroup fall back to
                        // their type default when the text does not parse, rather than keeping the
                        // current value.
                        Orientation = Enum.TryParse(xmlElement.Value, out orientation) ? orientation : default;
                        break;

                    case TextAlignModeGroupString:
                        TextAlignModeGroup textALignModeGroup;
                        TextAlignModeGroup = Enum.TryParse(xmlElement.Value, out textALignModeGroup) ? textALignModeGroup : default;
                        break;

                    case ItemSpaceString:
                        if (Double.TryParse(xmlElement.Value, out var itemSpace))
                            ItemSpace = itemSpace;
                        break;

                }
            }
        }
    }
}
