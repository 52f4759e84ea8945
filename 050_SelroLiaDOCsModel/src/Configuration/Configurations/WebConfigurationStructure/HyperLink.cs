/*
 * A menu link that cannot hold children and shows its Resource value as its text unless different
 * text was set. Cloning goes through the copy constructor.
 */
namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public sealed class HyperLink : MenuLink
    {
        public HyperLink()
        {
        }

        public HyperLink(bool isRoot) : base(isRoot)
        {
        }

        public HyperLink(HyperLink source) : base(source)
        {
            Resource = source.Resource;
        }

        [XmlIgnore]
        public override string Text
        {
            get
            {
                // SourceText empty or null means no own text was set, so Resource is shown
                // instead.
                return string.IsNullOrEmpty(SourceText) ? Resource : SourceText;
            }
            set
            {
                // Setting the text to the Resource value stores an empty SourceText, so later
                // Resource changes still show through Text.
                if (value == Resource)
                {
                    SourceText = string.Empty;
                }
                else
                {
                    SourceText = value;
                }
            }
        }

        [XmlAttributeAttribute("Resource")]
        public string Resource { get; set; }

        public override bool CanContainChildren
        {
            get { return false; }
        }

        public override MenuLinkGroup Clone()
        {
            // The copy constructor adds Resource to what the base copy constructor copies.
            return new HyperLink(this);
        }
    }
}
