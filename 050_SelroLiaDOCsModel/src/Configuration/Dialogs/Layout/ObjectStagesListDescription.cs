/*
 * Describes an object-stages list control; it only creates the control element tagged with the
 * internal ObjectStagesList type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectStagesListDescription : ItemDescription
	{
		internal const string ObjectStagesListString = "ObjectStagesList";

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectStagesListString ) );
		}
	}
}
