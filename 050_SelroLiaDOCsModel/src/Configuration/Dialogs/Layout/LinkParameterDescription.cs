/*
 * Describes a link parameter in a dialog layout as a link Guid and an object-instance flag, and
 * moves both through XML and CopyFrom. GetXmlElementInstance creates the control element tagged
 * with the LinkParameter type, FillXmlElement appends children after the base content, and
 * ReadXmlElement picks them out by local name.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class LinkParameterDescription : ParameterDescription
	{
		#region Константы

		public const string LinkParameterString = "LinkParameter";

		/// <summary>
		/// XML-элемент IsObjectInstanceLink.
		/// </summary>
		public const string IsObjectInstanceLinkString = "IsObjectInstanceLink";

		#endregion

		public LinkParameterDescription()
		{
		}

		public Guid Link { get; set; }

		public bool IsObjectInstanceLink { get; set; }

		#region Переопределенные методы

		protected override XElement GetXmlElementInstance()
		{
			// IsObjectInstanceLink goes on the root as an attribute here and again as a child
			// element in FillXmlElement; ReadXmlElement reads only the child element.
			return new XElement( ControlString, new XAttribute( TypeString, LinkParameterString ), new XAttribute( IsObjectInstanceLinkString, IsObjectInstanceLink ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			base.FillXmlElement( element );

			// Link is written even when it is Guid.Empty.
			element.Add(
				new XElement( "Link", Link )
			);

			element.Add(
				new XElement( IsObjectInstanceLinkString, IsObjectInstanceLink )
			);
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement i in element.Elements() )
			{
				switch ( i.Name.LocalName )
				{
					case "Link":
						Guid linkGuid;
						// An unparseable value leaves Link as it was.
						if ( !Guid.TryParse( i.Value, out linkGuid ) )
							break;

						this.Link = linkGuid;
						break;

					case IsObjectInstanceLinkString:
						bool isObjectInstanceLink;
						if ( bool.TryParse( i.Value, out isObjectInstanceLink ) )
							IsObjectInstanceLink = isObjectInstanceLink;
						break;
				}
			}
		}

		#endregion

		#region Переопределенные методы ICopyable

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			LinkParameterDescription linkParameterDescription = description as LinkParameterDescription;

			// A source of another type gets only the base copy.
			if ( linkParameterDescription == null )
				return;

			this.Link = linkParameterDescription.Link;
			this.IsObjectInstanceLink = linkParameterDescription.IsObjectInstanceLink;
		}

		#endregion
	}
}
