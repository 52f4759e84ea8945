/*
 * Describes a control that finds an object within any reference, holding a reference Guid, a link
 * Guid and a filter string. Its only overrides are GetXmlElementInstance, which tags the element
 * with ObjectInAnyReferenceLink, and CopyFrom, which copies the three properties when the source
 * has the same type.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectInAnyReferenceLinkDescription : ItemDescription
	{
		internal const string ObjectAnyLinkString = "ObjectInAnyReferenceLink";

		public Guid ReferenceGuid { get; set; }
		public Guid AnyReferenceLinkGuid { get; set; }
		public string FilterString { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectAnyLinkString ) );
		}

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			ObjectInAnyReferenceLinkDescription source = description as ObjectInAnyReferenceLinkDescription;
			if ( source == null )
				return;

			ReferenceGuid = source.ReferenceGuid;
			AnyReferenceLinkGuid = source.AnyReferenceLinkGuid;
			FilterString = source.FilterString;
		}
	}
}
