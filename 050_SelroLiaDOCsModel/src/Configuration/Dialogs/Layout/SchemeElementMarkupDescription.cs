/*
 * Holds five Guids, for a markup reference, a reference object, a parameter, a data source
 * reference and a data source parameter, plus a read-only flag, for a control element typed
 * SchemeElementMarkup. This class's own overrides create that element and, in CopyFrom, take all
 * six values from another SchemeElementMarkupDescription after the base copy. A source of any
 * other type gets only the base copy.
 */
using System;
using System.Xml.Linq;

#pragma warning disable CS1591

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class SchemeElementMarkupDescription : ItemDescription
    {
        public const string SchemeElementMarkupString = "SchemeElementMarkup";

        public Guid MarkupReferenceGuid { get; set; }

        public Guid MarkupReferenceObjectGuid { get; set; }

        public Guid MarkupParameterGuid { get; set; }

        public Guid DataSourceReferenceGuid { get; set; }

        public Guid DataSourceParameterGuid { get; set; }

        public bool ReadOnly { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(
                ControlString,
                new XAttribute(TypeString, SchemeElementMarkupString));
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // The pattern match both checks the source type and gives typed access to its
            // properties in one step.
            if (!(description is SchemeElementMarkupDescription desc))
                return;

            MarkupReferenceGuid = desc.MarkupReferenceGuid;
            MarkupReferenceObjectGuid = desc.MarkupReferenceObjectGuid;
            MarkupParameterGuid = desc.MarkupParameterGuid;
            DataSourceReferenceGuid = desc.DataSourceReferenceGuid;
            DataSourceParameterGuid = desc.DataSourceParameterGuid;
            ReadOnly = desc.ReadOnly;
        }
    }
}
