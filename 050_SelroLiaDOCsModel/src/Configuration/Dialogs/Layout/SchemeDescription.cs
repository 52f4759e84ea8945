/*
 * Holds a scheme control's selected type and link group Guid, creates its control element typed
 * Scheme, and copies both values from another SchemeDescription after the base copy. This class's
 * own overrides cover only creating the element and copying.
 */
using System;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class SchemeDescription : ItemDescription
    {
        public const string SchemeString = "Scheme";
        
        /// <summary>
        /// Both properties start at their type defaults, zero and Guid.Empty; the initializers only
        /// make that explicit.
        /// </summary>
        public int SelectedType { get; set; } = 0;

        public Guid LinkGroupGuid { get; set; } = Guid.Empty;

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(TypeString, SchemeString));
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (!(description is SchemeDescription desc))
                return;

            SelectedType = desc.SelectedType;
            LinkGroupGuid = desc.LinkGroupGuid;
        }
    }
}
