/*
 * Describes an object-instance parameter: a ParameterDescription whose only change is to tag the
 * control element with the ObjectInstanceParameter type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectInstanceParameterDescription : ParameterDescription
	{
		#region Константы

		public const string ObjectInstanceParameterString = "ObjectInstanceParameter";

		#endregion

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectInstanceParameterString ) );
		}
	}
}
