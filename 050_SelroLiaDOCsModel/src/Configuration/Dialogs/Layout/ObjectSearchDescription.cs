/*
 * Describes an object-search control in a dialog layout by one settings formula string, which it
 * writes as a child element, reads back and copies between descriptions of this type.
 */
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectSearchDescription : ItemDescription
	{
		public const string ObjectSearchString = "ObjectSearch";

		#region Константы

		/// <summary>
		/// It is protected, so derived descriptions can use the same element name.
		/// </summary>
		protected const string SettingsFormulaString = "SettingsFormula";

		#endregion

		#region Свойства

		public string SettingsFormula { get; set; }

		#endregion

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectSearchString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			base.FillXmlElement( element );

			AddStringXmlElement( element, this.SettingsFormula, SettingsFormulaString, DefaultStringIsNullOrWhiteSpaceValidator );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement subElement in element.Elements() )
			{
				// Each matching child is assigned in turn, so the last SettingsFormula element
				// wins.
				if ( subElement.Name.LocalName == SettingsFormulaString )
					this.SettingsFormula = subElement.Value;
			}
		}

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			ObjectSearchDescription source = description as ObjectSearchDescription;
			// Other types get only the base copy.
			if ( source == null )
				return;

			this.SettingsFormula = source.SettingsFormula;
		}
	}
}
