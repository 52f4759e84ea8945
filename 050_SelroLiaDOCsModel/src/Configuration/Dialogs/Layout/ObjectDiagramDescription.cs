/*
 * Describes an object-diagram control in a dialog layout by an objects source and an XML settings
 * string, and writes them to XML, reads them back and copies them. The children follow the base
 * content under the ObjectDiagram-typed control element.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectDiagramDescription : ItemDescription
	{
		public const string ObjectDiagramString = "ObjectDiagram";

		public const string ObjectsSourceString = "ObjectsSource";
		/// <summary>
		/// XmlSettings is stored under the element name StructureXml, not under its property name.
		/// </summary>
		public const string XmlSettingsString = "StructureXml";

		public ObjectsSource ObjectsSource { get; set; }
		public string XmlSettings { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectDiagramString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			base.FillXmlElement( element );

			// The test passed here holds for the DialogObject source.
			this.AddXmlElement<ObjectsSource>( element, this.ObjectsSource, ObjectsSourceString, sm => ( sm == ObjectsSource.DialogObject ) );
			AddStringXmlElement( element, this.XmlSettings, XmlSettingsString, DefaultStringIsNullOrWhiteSpaceValidator );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement subElement in element.Elements() )
			{
				switch ( subElement.Name.LocalName )
				{
					case ObjectsSourceString:
						// Enum.Parse throws ArgumentException unless the text names an
						// ObjectsSource member or is a number.
						ObjectsSource source = (ObjectsSource)Enum.Parse( typeof( ObjectsSource ), subElement.Value );
						this.ObjectsSource = source;
						break;

					case XmlSettingsString:
						this.XmlSettings = subElement.Value;
						break;
				}
			}
		}

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			ObjectDiagramDescription objectDiagramDescription = description as ObjectDiagramDescription;
			// Other types get only the base copy.
			if ( objectDiagramDescription == null )
				return;

			this.ObjectsSource = objectDiagramDescription.ObjectsSource;
			this.XmlSettings = objectDiagramDescription.XmlSettings;
		}
	}
}
