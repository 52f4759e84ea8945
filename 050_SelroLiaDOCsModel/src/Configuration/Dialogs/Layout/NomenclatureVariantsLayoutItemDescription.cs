/*
 * Describes a nomenclature-variants control in a dialog layout by a data-source mode and a formula
 * string, and writes them to XML, reads them back and copies them. It tags the control element
 * with the NomenclatureVariantsLayout type and adds its children after the base content.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public class NomenclatureVariantsLayoutItemDescription : ItemDescription
	{
		#region Константы

		public const string NomenclatureVariantsLayoutString = "NomenclatureVariantsLayout";

		public const string DataSourceString = "DataSource";
		public const string FormulaString = "Formula";

		#endregion

		#region Свойства

		public DataSourceMode DataSource { get; set; }
		public string Formula { get; set; }

		#endregion

		#region Переопределенные методы

		protected override XElement GetXmlElementInstance()
		{
			return new XElement( ControlString, new XAttribute( TypeString, NomenclatureVariantsLayoutString ) );
		}

		protected override void FillXmlElement( XElement element )
		{
			base.FillXmlElement( element );

			// Each helper gets the value, its element name and a test; the tests hold exactly for
			// CurrentObject and for a null or empty Formula.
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
						// The text must name a DataSourceMode member or be a number; otherwise
						// Enum.Parse throws ArgumentException and reading stops.
						DataSourceMode mode = (DataSourceMode)Enum.Parse( typeof( DataSourceMode ), subElement.Value );
						this.DataSource = mode;
						break;

					case FormulaString:
						this.Formula = subElement.Value;
						break;
				}
			}
		}

		#endregion

		#region Переопределенные методы ICopable

		public override void CopyFrom( Description description )
		{
			base.CopyFrom( description );

			NomenclatureVariantsLayoutItemDescription source = description as NomenclatureVariantsLayoutItemDescription;
			// Other description types get only the base copy.
			if ( source == null )
				return;

			this.DataSource = source.DataSource;
			this.Formula = source.Formula;
		}

		#endregion
	}
}
