/*
 * Shared base for link items in a dialog layout, holding the link identity and selection settings
 * and their XML round trip for LinkToOneDescription and LinkToManyDescription.
 * GetXmlElementInstance builds a Control element tagged with Type Link and the subclass's LinkType
 * attribute, and FillXmlElement adds the link values as child elements. ReadXmlElement pulls the
 * same values back from those children, while the parser uses the LinkType attribute to choose the
 * subclass. CopyFrom carries the link values across from another LinkDescription.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public abstract class LinkDescription : ItemDescription
    {
        /// <summary>
        /// Serves both as the Type attribute value in GetXmlElementInstance and as the name of the
        /// child element that holds LinkGuid.
        /// </summary>
        public const string LinkString = "Link";
        public const string LinkTypeString = "LinkType";
        public const string ToOneString = "ToOne";
        public const string ToManyString = "ToMany";

        public const string SwappedLinkToSameReferenceString = "SwappedLinkToSameReference";
        public const string AllowedClassesString = "AllowedClasses";
        public const string SelectionSettingsViewIdString = "SelectionSettingsViewId";

        #region Свойства

        public Guid LinkGuid { get; set; }

        public bool SwappedLinkToSameReference { get; set; }

        /// <summary>
        /// This flag and IsObjectInstanceLink are neither written to XML nor read from it here;
        /// only CopyFrom moves them between descriptions.
        /// </summary>
        public bool IsHierarchyLink { get; set; }

        public bool IsObjectInstanceLink { get; set; }

        /// <summary>
        /// Настройки ограничений для выбора объектов для данной связи.
        /// </summary>
        public AllowedClassesSettings AllowedClasses { get; set; }

        /// <summary>
        /// ИД представления настроек селектора в котором будет открываться окно выбора объектов.
        /// </summary>
        public Guid SelectionSettingsViewId { get; set; } 

        #endregion

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // LinkGuid is written even when it is Guid.Empty, whereas the subclasses leave some of
            // their values out.
            element.Add(new XElement(LinkString, this.LinkGuid));

            element.Add(new XElement(SwappedLinkToSameReferenceString, this.SwappedLinkToSameReference));
            element.Add(new XElement(SelectionSettingsViewIdString, this.SelectionSettingsViewId));

            if (this.AllowedClasses != null)
            {
                var allowedClassesElement = new XElement(AllowedClassesString);
                this.AllowedClasses.WriteXElement(allowedClassesElement);
                element.Add(allowedClassesElement);
            }
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Any value whose child element is missing or fails to parse keeps what the object
            // already holds, so reading into a new instance leaves it at its default.
            if (element == null)
                return;

            XElement linkElement = element.Elements().FirstOrDefault(o => o.Name.LocalName == LinkString);
            if (linkElement != null && Guid.TryParse(linkElement.Value, out var guid))
                this.LinkGuid = guid;

            XElement swappedLinkToSameReferenceElement =
                element.Elements().FirstOrDefault(o => o.Name.LocalName == SwappedLinkToSameReferenceString);
            if (swappedLinkToSameReferenceElement != null &&
                bool.TryParse(swappedLinkToSameReferenceElement.Value, out var swapped))
                this.SwappedLinkToSameReference = swapped;

            XElement selectionSettingsViewIdElement =
                element.Elements().FirstOrDefault(o => o.Name.LocalName == SelectionSettingsViewIdString);
            if (selectionSettingsViewIdElement != null &&
                Guid.TryParse(selectionSettingsViewIdElement.Value, out var selectionSettingsViewId))
                this.SelectionSettingsViewId = selectionSettingsViewId;

            // Element(name) matches only a child with no namespace, while the lookups above
            // compare LocalName alone. AllowedClasses is replaced by a new settings object only
            // when this element exists.
            var allowedClassesElement = element.Element(AllowedClassesString);
            if (allowedClassesElement != null)
            {
                this.AllowedClasses = new AllowedClassesSettings();
                this.AllowedClasses.ReadXElement(allowedClassesElement);
            }
        }

        protected abstract string XmlLinkType { get; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString,
                                new XAttribute(TypeString, LinkString),
                                new XAttribute(LinkTypeString, this.XmlLinkType),
                                new XAttribute(SwappedLinkToSameReferenceString, this.SwappedLinkToSameReference)
                               );
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            var link = description as LinkDescription;

            // When the source is not a LinkDescription, only the values handled by the base
            // CopyFrom are copied.
            if (link == null)
                return;

            this.LinkGuid = link.LinkGuid;
            this.SwappedLinkToSameReference = link.SwappedLinkToSameReference;
            this.IsHierarchyLink = link.IsHierarchyLink;
            this.IsObjectInstanceLink = link.IsObjectInstanceLink;
            this.SelectionSettingsViewId = link.SelectionSettingsViewId;
            this.AllowedClasses = link.AllowedClasses;
        }
    }
}
