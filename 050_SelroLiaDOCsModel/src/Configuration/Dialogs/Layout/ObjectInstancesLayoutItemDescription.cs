/*
 * Describes an object-instances control in a dialog layout; it only creates the control element
 * tagged with the ObjectInstancesLayout type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectInstancesLayoutItemDescription : ItemDescription
	{
		public const string ObjectInstancesLayoutString = "ObjectInstancesLayout";

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectInstancesLayoutString ) );
		}
	}
}
