/*
 * Describes an object-revisions control in a dialog layout by a data-source mode and a formula,
 * and carries both through XML and CopyFrom. The control element is tagged with the
 * ObjectRevisions type, and its children follow the base content.
 */
using System;
using System.Xml.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class ObjectRevisionsDescription : ItemDescription
	{
		public const string ObjectRevisionsString = "ObjectRevisions";

		public const string DataSourceString = "DataSource";
		public const string FormulaString = "Formula";

		public DataSourceMode DataSource { get; set; }
		public string Formula { get; set; }

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, ObjectRevisionsString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			base.FillXmlElement( element );

			// The tests given to the helpers hold for CurrentObject and for a null or empty
			// Formula.
			this.AddXmlElement<DataSourceMode>( element, this.DataSource, DataSourceString, sm => ( sm == DataSourceMode.CurrentObject ) );
			AddStringXmlElement( element, this.Formula, FormulaString, x => string.IsNullOrEmpty( x ) );
		}

		protected internal override void ReadXmlElement( XElement element )
		{
			base.ReadXmlElement( element );

			foreach ( XElement subElement in element.Elements() )
			{
				switch ( subElement.Name.LocalName )
				{
					case DataSourceString:
						// Enum.Parse throws ArgumentException unless the text is a DataSourceMode
						// member name or a number.
						DataSourceMode mode = (DataSourceMode)Enum.Parse( typeof( DataSourceMode ), subElement.Value );
						this.DataSource = mode;
						break;

					case FormulaString:
						// Taken as it is, so an empty element gives an empty string.
						this.Formula = subElement.Value;
						break;
				}
			}
		}

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			ObjectRevisionsDescription source = description as ObjectRevisionsDescription;
			// Only the base copy runs for other types.
			if ( source == null )
				return;

			this.DataSource = source.DataSource;
			this.Formula = source.Formula;
		}
	}
}
