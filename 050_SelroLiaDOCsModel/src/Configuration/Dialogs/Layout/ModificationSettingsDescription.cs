/*
 * Describes a modification-settings control in a dialog layout; it only creates the control
 * element tagged with the ModificationSettings type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ModificationSettingsDescription : ItemDescription
	{
		public const string ModificationSettingsString = "ModificationSettings";

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ModificationSettingsString ) );
		}
	}
}
