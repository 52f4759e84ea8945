/*
 * Holds a remarks control's filter text and converts it to and from a control element typed
 * Remarks. The filter is written only when it is non-empty, and CopyFrom takes it from another
 * RemarksDescription.
 */
using System.Linq;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class RemarksDescription : ItemDescription
    {
        public const string RemarksFilterString = "RemarksFilter";
        /// <summary>
        /// The stored type value is Remarks, which differs from this constant's name.
        /// </summary>
        public const string RemarksTypeString = "Remarks";
        public string RemarksFilter { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(
                    TypeString,
                    RemarksTypeString));
        }
        
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            if (!string.IsNullOrEmpty(RemarksFilter))
                element.Add(new XElement(RemarksFilterString, RemarksFilter));
        }
        
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Only the first RemarksFilter child counts. With a null element, the null-conditional
            // chain yields null and the filter stays unchanged.
            var remarksFilterElement = element?.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(RemarksFilterString));

            if (remarksFilterElement != null)
                RemarksFilter = remarksFilterElement.Value;
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);
            // A source of another type gets only the base copy and leaves RemarksFilter as it was.
            if (description is RemarksDescription desc)
                RemarksFilter = desc.RemarksFilter;
        }
    }
}
