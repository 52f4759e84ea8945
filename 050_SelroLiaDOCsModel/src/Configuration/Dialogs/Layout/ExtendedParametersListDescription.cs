/*
 * Describes an extended parameters list control in a dialog layout and stores one toolbar flag on
 * top of the inherited item data. The control is saved as a Control element whose Type attribute
 * names this kind. Writing, reading and copying each run the base step first, so inherited content
 * comes before the flag in the element.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class ExtendedParametersListDescription : ItemDescription
    {
        internal const string ExtendedParametersListString = "ExtendedParametersList";

        public const string ShowToolbarString = "ShowToolbar";

        /// <summary>
        /// Defaults to true, so a new instance, or an element read with no ShowToolbar child, shows
        /// the toolbar.
        /// </summary>
        public bool ShowToolbar { get; set; } = true;

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ExtendedParametersListString));
        }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Both true and false are written, so a saved false comes back as false on read.
            if (ShowToolbar)
            {
                AddBooleanXmlElement(element, ShowToolbar, ShowToolbarString, false);
            }
            else
            {
                element.Add(new XElement(ShowToolbarString, ShowToolbar));
            }
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement xElement in element.Elements())
            {
                if (xElement.Name.LocalName == ShowToolbarString)
                {
                    // Text that does not parse as a boolean leaves the current value, so an
                    // unreadable flag keeps the default true.
                    if (bool.TryParse(xElement.Value, out bool flag))
                    {
                        ShowToolbar = flag;
                    }
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (!(description is ExtendedParametersListDescription listDescription))
                return;

            ShowToolbar = listDescription.ShowToolbar;
        }
    }
}
