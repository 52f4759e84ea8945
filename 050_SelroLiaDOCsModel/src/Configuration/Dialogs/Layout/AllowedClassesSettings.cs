/*
 * Stores a mode and a list of class GUIDs, and round-trips them through an XElement as child
 * elements "Mode" and "Classes", with the GUIDs joined by semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	[Serializable]
	public class AllowedClassesSettings
	{
		[XmlAttribute]
		public AllowedClassesMode Mode { get; set; }

		[XmlArray]
		public List<Guid> Classes { get; set; }

		public void WriteXElement( XElement element )
		{
			element.Add( new XElement( "Mode", this.Mode ) );
			// A null list is written as an empty Classes element.
			element.Add( new XElement( "Classes", string.Join( ";", Classes ?? new List<Guid>() ) ) );
		}

		public void ReadXElement( XElement element )
		{
			foreach ( var subElement in element.Elements() )
			{
				if ( subElement.Name == "Mode" )
				{
					AllowedClassesMode mode = AllowedClassesMode.AllowSelected;
					// If parsing fails, Mode keeps its previous value.
					if ( Enum.TryParse( subElement.Value, out mode ) )
						Mode = mode;
				}
				else if ( subElement.Name == "Classes" )
				{
					// Pieces that do not parse become Guid.Empty and are dropped, so an empty
					// element yields an empty list rather than null.
					Classes = subElement.Value.Split( new[] { ';' } ).Select( x =>
					{
						Guid guid;
						Guid.TryParse( x, out guid );
						return guid;
					} ).Where( x => x != Guid.Empty ).ToList();
				}
			}
		}
	}
}
