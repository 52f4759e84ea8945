/*
 * Serializable lower and upper deviation, both starting at 0, exposed to XML serialization as
 * attributes.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class Tolerance
	{
		public Tolerance()
		{
			DeviationLow = DeviationHigh = 0;
		}

		/// <summary>
		/// EmitDefaultValue false leaves out a 0 deviation in data contract output, and
		/// DefaultValue(0) marks 0 as the default for XML serialization.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual double DeviationLow
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual double DeviationHigh
		{
			get;
			set;
		}
	}
}
