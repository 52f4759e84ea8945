/*
 * Describes a to-one link item in a dialog layout, adding in-place editing, editability and a
 * shown-parameter id to the shared link data. FillXmlElement appends these as child elements after
 * the base link elements, and ReadXmlElement reads them back by local name. Missing or unparsable
 * entries keep their current values. The ToOne LinkType lets the parser rebuild this class.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class LinkToOneDescription : LinkDescription
    {
        public const string InplaceEditString = "InplaceEdit";
        public const string EditableString = "Editable";
        public const string ShownParameterGuidString = "ShownParameterGuid";
        public LinkToOneDescription()
        {
            // Editable starts true, so a stored layout without an Editable element reads back as
            // editable.
            this.Editable = true;
        }

        /// <summary>
        /// Null means not set: the value is then left out of the XML, and it stays null on read
        /// when the element is absent.
        /// </summary>
        public bool? InplaceEdit { get; set; }

        public bool Editable { get; set; }

        public Guid ShownParameterGuid { get; set; }

        protected override string XmlLinkType => ToOneString;

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            if (this.InplaceEdit != null)
                element.Add(new XElement(InplaceEditString, this.InplaceEdit.Value));

            element.Add(new XElement(EditableString, this.Editable));

            // Written even when the value is Guid.Empty, unlike the optional InplaceEdit above.
            element.Add(new XElement(ShownParameterGuidString, this.ShownParameterGuid.ToString()));
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (var xItem in element.Elements())
            {
                switch (xItem.Name.LocalName)
                {
                    case InplaceEditString:
                        if (bool.TryParse(xItem.Value, out var inplaceEdit))
                            this.InplaceEdit = inplaceEdit;
                        break;
                    case EditableString:
                        if (bool.TryParse(xItem.Value, out var editable))
                            this.Editable = editable;
                        break;
                    case ShownParameterGuidString:
                        if (Guid.TryParse(xItem.Value, out Guid shownParameterGuid))
                            this.ShownParameterGuid = shownParameterGuid;
                        break;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            var link = description as LinkToOneDescription;

            // A source of any other type leaves only the base values copied.
            if (link == null)
                return;

            this.InplaceEdit = link.InplaceEdit;
            this.Editable = link.Editable;
            this.IsHierarchyLink = link.IsHierarchyLink;
            this.IsObjectInstanceLink = link.IsObjectInstanceLink;
            this.ShownParameterGuid = link.ShownParameterGuid;
        }
    }
}
