/*
 * Stores a dialog relationship control as a path string and an editable flag, and converts it to
 * and from a control element typed Relationship. CopyFrom takes both values from another
 * RelationshipDescription after the base copy.
 */
using System.Diagnostics;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    [DebuggerDisplay("{Text}={Path}")]
    public class RelationshipDescription : ItemDescription
    {
        public const string RelationshipString = "Relationship";

        public const string PathString = "Path";
        public const string EditableString = "Editable";

        /// <summary>
        /// Editable starts as true, so a new description, and one read from an element without an
        /// Editable child, stays editable.
        /// </summary>
        public RelationshipDescription()
        {
            Editable = true;
        }

        public string Path { get; set; }
        public bool Editable { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(
                    TypeString,
                    RelationshipString));
        }

        /// <summary>
        /// Both children are always written. A null Path yields an empty Path element, which
        /// ReadXmlElement reads back as an empty string.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);
            element.Add(new XElement(PathString, Path));
            element.Add(new XElement(EditableString, Editable));
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);
            // Children are matched by local name; unknown ones are skipped, and a repeated name
            // lets the later element win.
            foreach (XElement child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case PathString:
                        Path = child.Value;
                        break;

                    // Text that is not a boolean leaves Editable as it was, which is true when it
                    // comes from the constructor.
                    case EditableString:
                        if (bool.TryParse(child.Value, out var editable))
                            Editable = editable;

                        break;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);
            if (!(description is RelationshipDescription desc))
                return;

            Path = desc.Path;
            Editable = desc.Editable;
        }
    }
}
