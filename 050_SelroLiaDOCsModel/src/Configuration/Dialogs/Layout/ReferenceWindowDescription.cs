/*
 * Holds the settings of a reference window control and converts them to and from XML child
 * elements. FillXmlElement writes a setting only when it differs from its default: false,
 * Guid.Empty, zero, or a null or empty string, and for ShowCreateObjectCommand, whose default is
 * true, only when it is false. ReadXmlElement goes through the child elements by local name and
 * sets the matching property, leaving a property unchanged when its value does not parse. Both
 * methods call the base implementation first, so the base class's own data is handled before these
 * settings. CopyFrom copies every setting from another ReferenceWindowDescription.
 */
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class ReferenceWindowDescription : ItemDescription
    {
        /// <summary>
        /// Value of the Type attribute on the control element; it is what marks the element as a
        /// reference window.
        /// </summary>
        public const string ReferenceWindowString = "ReferenceWindow";

        /// <summary>
        /// These constants are the child element names used by both FillXmlElement and
        /// ReadXmlElement; renaming one changes the stored format, and existing XML using the old
        /// name would no longer load into that property.
        /// </summary>
        public const string ShowHeaderString = "ShowHeader";
        public const string PrototypeModeString = "PrototypeMode";
        public const string SettingNameString = "SettingName";
        public const string ShowBorderString = "ShowBorder";
        public const string ShowToolbarString = "ShowToolbar";
        public const string SettingsViewIdString = "SettingsViewId";
        public const string SettingsViewNameString = "SettingsViewName";

        public const string ReferenceFilterGuidString = "ReferenceFilterGuid";
        public const string ReferenceContextFilterString = "ReferenceContextFilter";
        public const string RootObjectSourceTypeString = "RootObjectSourceType";
        public const string RootObjectGuidString = "RootObjectGuid";
        public const string RootObjectFormulaString = "RootObjectFormula";
        public const string ReferenceFormulaString = "ReferenceFormula";

        public const string ReferenceGuidString = "ReferenceGuid";
        public const string CatalogGuidString = "CatalogGuid";
        public const string CatalogFolderGuidString = "CatalogFolderGuid";

        public const string ShowCounterString = "ShowCounter";
        public const string ShowCreateObjectCommandString = "ShowCreateObjectCommand";
        public const string UserContextString = "UserContext";

        public const string AllowedClassesString = "AllowedClasses";

        /// <summary>
        /// Creates the root element named by the inherited ControlString, with the inherited
        /// TypeString attribute set to ReferenceWindowString.
        /// </summary>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(
                    TypeString,
                    ReferenceWindowString));
        }

        public bool ShowHeader { get; set; }
        public bool PrototypeMode { get; set; }
        public string SettingName { get; set; }
        public bool ShowBorder { get; set; }
        public bool ShowToolbar { get; set; }

        public System.Guid SettingsViewId { get; set; }
        public string SettingsViewName { get; set; }

        public System.Guid ReferenceFilterGuid { get; set; }

        public string ReferenceContextFilter { get; set; }

        /// <summary>
        /// Kept as a plain int; zero is its default and is never written to XML.
        /// </summary>
        public int RootObjectSourceType { get; set; }

        public System.Guid RootObjectGuid { get; set; }

        public string RootObjectFormula { get; set; }

        public string ReferenceFormula { get; set; }
        public System.Guid ReferenceGuid { get; set; }

        public System.Guid CatalogGuid { get; set; }

        public System.Guid CatalogFolderGuid { get; set; }

        public bool ShowCounter { get; set; }

        /// <summary>
        /// The only setting whose default is true, so it is written only when false and keeps true
        /// when its element is absent.
        /// </summary>
        public bool ShowCreateObjectCommand { get; set; } = true;

        public string UserContext { get; set; }

        /// <summary>
        /// Null means no AllowedClasses element is written; ReadXmlElement assigns a new instance
        /// whenever that element is present.
        /// </summary>
        public AllowedClassesSettings AllowedClasses { get; set; }

        /// <summary>
        /// Because defaults are skipped, an instance with only ShowHeader set to true gains a
        /// single ShowHeader child ("true") besides whatever the base writes. Bool, Guid and int
        /// values go through XElement's own conversion, and the TryParse calls in ReadXmlElement
        /// read those forms back.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
            // Base content is added first, so its children come before the ones added here.
            base.FillXmlElement(element);

            if (ShowHeader)
                element.Add(new XElement(ShowHeaderString, ShowHeader));

            if (PrototypeMode)
                element.Add(new XElement(PrototypeModeString, PrototypeMode));

            if (!string.IsNullOrEmpty(SettingName))
                element.Add(new XElement(SettingNameString, SettingName));

            if (ShowBorder)
                element.Add(new XElement(ShowBorderString, ShowBorder));

            if (ShowToolbar)
                element.Add(new XElement(ShowToolbarString, ShowToolbar));

            // Guid.Empty stands for "not set" on every Guid setting, so a Guid.Empty value is
            // simply left out and reads back as Guid.Empty on a fresh instance.
            if (SettingsViewId != System.Guid.Empty)
                element.Add(new XElement(SettingsViewIdString, SettingsViewId));

            if (!string.IsNullOrEmpty(SettingsViewName))
                element.Add(new XElement(SettingsViewNameString, SettingsViewName));

            if (ReferenceFilterGuid != System.Guid.Empty)
                element.Add(new XElement(ReferenceFilterGuidString, ReferenceFilterGuid));

            if (!string.IsNullOrEmpty(ReferenceContextFilter))
                element.Add(new XElement(ReferenceContextFilterString, ReferenceContextFilter));

            if (RootObjectSourceType != 0)
                element.Add(new XElement(RootObjectSourceTypeString, RootObjectSourceType));

            if (RootObjectGuid != System.Guid.Empty)
                element.Add(new XElement(RootObjectGuidString, RootObjectGuid));

            if (!string.IsNullOrEmpty(RootObjectFormula))
                element.Add(new XElement(RootObjectFormulaString, RootObjectFormula));

            if (ReferenceGuid != System.Guid.Empty)
                element.Add(new XElement(ReferenceGuidString, ReferenceGuid));

            if (CatalogGuid != System.Guid.Empty)
                element.Add(new XElement(CatalogGuidString, CatalogGuid));

            if (CatalogFolderGuid != System.Guid.Empty)
                element.Add(new XElement(CatalogFolderGuidString, CatalogFolderGuid));

            if (ShowCounter)
                element.Add(new XElement(ShowCounterString, ShowCounter));

            // The test is inverted because the default is true; an explicit false is the only
            // value that needs storing.
            if (!ShowCreateObjectCommand)
                element.Add(new XElement(ShowCreateObjectCommandString, ShowCreateObjectCommand));

            if (!string.IsNullOrEmpty(UserContext))
                element.Add(new XElement(UserContextString, UserContext));

            // ReferenceFormula is written near the end, but the order has no effect on reading,
            // since ReadXmlElement matches elements by name.
            if (!string.IsNullOrEmpty(ReferenceFormula))
                element.Add(new XElement(ReferenceFormulaString, ReferenceFormula));

            // AllowedClassesSettings writes its own content into a child element created here and
            // named AllowedClassesString.
            if (AllowedClasses != null)
            {
                var allowedClassesElement = new XElement(AllowedClassesString);
                AllowedClasses.WriteXElement(allowedClassesElement);
                element.Add(allowedClassesElement);
            }
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Only direct children are visited. Names with no matching case, including any the
            // base class uses, fall through the switch untouched. If a name occurs twice, the
            // later element wins.
            foreach (var child in element.Elements())
            {
                // The local name is used, so an element in any XML namespace matches the same
                // case.
                string name = child.Name.LocalName;
                switch (name)
                {
                    case ShowHeaderString:
                    {
                        // An unparsable value such as "yes" leaves ShowHeader as it was;
                        // bool.TryParse ignores case, so "True" and "true" both load.
                        if (bool.TryParse(child.Value, out var showHeader))
                            ShowHeader = showHeader;
                        break;
                    }

                    case PrototypeModeString:
                    {
                        if (bool.TryParse(child.Value, out var prototypeMode))
                            PrototypeMode = prototypeMode;
                        break;
                    }

                    case SettingNameString:
                    {
                        // String settings take the element text verbatim; an empty element gives
                        // an empty string, which FillXmlElement would then skip.
                        SettingName = child.Value;
                        break;
                    }

                    case ShowBorderString:
                    {
                        if (bool.TryParse(child.Value, out var showBorder))
                            ShowBorder = showBorder;
                        break;
                    }

                    case ShowToolbarString:
                    {
                        if (bool.TryParse(child.Value, out var showToolbar))
                            ShowToolbar = showToolbar;
                        break;
                    }

                    case SettingsViewIdString:
                    {
                        // A value that is not a valid Guid leaves SettingsViewId unchanged rather
                        // than setting it to Guid.Empty.
                        if (System.Guid.TryParse(child.Value, out var settingsViewId))
                            SettingsViewId = settingsViewId;

                        break;
                    }

                    case SettingsViewNameString:
                    {
                        SettingsViewName = child.Value;
                        break;
                    }
                    
                    case ReferenceFilterGuidString:
                    {
                        if (System.Guid.TryParse(child.Value, out var referenceFilterGuid))
                            ReferenceFilterGuid = referenceFilterGuid;

                        break;
                    }

                    case ReferenceContextFilterString:
                    {
                        ReferenceContextFilter = child.Value;
                        break;
                    }

                    case RootObjectSourceTypeString:
                    {
                        // A number outside the int range, such as "3000000000", fails to parse and
                        // leaves RootObjectSourceType unchanged.
                        if (int.TryParse(child.Value, out var rootObjectSourceType))
                            RootObjectSourceType = rootObjectSourceType;

                        break;
                    }

                    case RootObjectGuidString:
                    {
                        if (System.Guid.TryParse(child.Value, out var rootObjectGuid))
                            RootObjectGuid = rootObjectGuid;

                        break;
                    }

                    case RootObjectFormulaString:
                    {
                        RootObjectFormula = child.Value;
                        break;
                    }

                    case ReferenceGuidString:
                    {
                        if (System.Guid.TryParse(child.Value, out var referenceGuid))
                            ReferenceGuid = referenceGuid;

                        break;
                    }

                    case CatalogGuidString:
                    {
                        if (System.Guid.TryParse(child.Value, out var catalogGuid))
                            CatalogGuid = catalogGuid;

                        break;
                    }

                    case CatalogFolderGuidString:
                    {
                        if (System.Guid.TryParse(child.Value, out var catalogFolderGuid))
                            CatalogFolderGuid = catalogFolderGuid;

                        break;
                    }

                    case ShowCounterString:
                    {
                        if (bool.TryParse(child.Value, out var showCounter))
                            ShowCounter = showCounter;

                        break;
                    }

                    case ShowCreateObjectCommandString:
                    {
                        // Only a parsed false turns the command off; a missing or malformed
                        // element keeps the current value, which is true on a fresh instance.
                        if (bool.TryParse(child.Value, out var showCreateObjectCommand))
                            ShowCreateObjectCommand = showCreateObjectCommand;

                        break;
                    }

                    case UserContextString:
                    {
                        UserContext = child.Value;
                        break;
                    }

                    case ReferenceFormulaString:
                    {
                        ReferenceFormula = child.Value;
                        break;
                    }

                    case AllowedClassesString:
                    {
                        // A new instance replaces any earlier one, so an element that is present
                        // but empty still gives a non-null AllowedClasses.
                        AllowedClasses = new AllowedClassesSettings();
                        AllowedClasses.ReadXElement(child);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When the source is another type, only the base settings are copied.
        /// AllowedClasses is copied through its XML form so the copy does not share it.
        /// </summary>
        public override void CopyFrom(Description description)
        {
            // The base copy runs for any source type, before the type check.
            base.CopyFrom(description);

            // For a source of another type, the method returns here with only the base settings
            // copied.
            if (!(description is ReferenceWindowDescription desc))
                return;

            // Plain properties are assigned directly; strings are immutable and Guid, bool and int
            // are values, so nothing mutable is shared through these lines.
            ShowHeader = desc.ShowHeader;
            PrototypeMode = desc.PrototypeMode;
            ShowBorder = desc.ShowBorder;
            ShowToolbar = desc.ShowToolbar;
            RootObjectSourceType = desc.RootObjectSourceType;
            RootObjectGuid = desc.RootObjectGuid;
            RootObjectFormula = desc.RootObjectFormula;

            ReferenceGuid = desc.ReferenceGuid;
            SettingName = desc.SettingName;
            SettingsViewId = desc.SettingsViewId;
            SettingsViewName = desc.SettingsViewName;

            ReferenceFilterGuid = desc.ReferenceFilterGuid;
            ReferenceContextFilter = desc.ReferenceContextFilter;
            ReferenceFormula = desc.ReferenceFormula;

            CatalogGuid = desc.CatalogGuid;
            CatalogFolderGuid = desc.CatalogFolderGuid;
            ShowCounter = desc.ShowCounter;
            UserContext = desc.UserContext;
            ShowCreateObjectCommand = desc.ShowCreateObjectCommand;

            // Cleared first so that copying from a source without AllowedClasses also removes this
            // instance's earlier value.
            AllowedClasses = null;
            if (desc.AllowedClasses != null)
            {
                // The source writes into a temporary element and a new instance reads from it. The
                // copy therefore relies only on WriteXElement and ReadXElement, and holds exactly
                // what those two methods carry.
                var allowedClassesElement = new XElement(AllowedClassesString);
                desc.AllowedClasses.WriteXElement(allowedClassesElement);
                AllowedClasses = new AllowedClassesSettings();
                AllowedClasses.ReadXElement(allowedClassesElement);
            }
        }
    }
}
