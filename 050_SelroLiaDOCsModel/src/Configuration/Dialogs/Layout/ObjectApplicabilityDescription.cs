/*
 * Describes an object-applicability control in a dialog layout; it only creates the control
 * element tagged with the internal ObjectApplicability type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectApplicabilityDescription : ItemDescription
	{
		internal const string ObjectApplicabilityString = "ObjectApplicability";

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectApplicabilityString ) );
		}
	}
}
