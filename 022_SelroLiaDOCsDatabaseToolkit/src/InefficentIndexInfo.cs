/*
 * Holds one index row, naming database, schema, table and index, with its write and read counts,
 * their difference, row count and write percentage. It can be written either as a data contract or
 * as XML with every value in an attribute of an InefficentIndex element.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("InefficentIndex")]
	public class InefficentIndexInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("Database")]
		public virtual string Database { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("Schema")]
		public virtual string Schema { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("Table")]
		public virtual string Table { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("Index")]
		public virtual string Index { get; set; }

		/// <summary>
		/// Because EmitDefaultValue is false, a zero count is left out of data-contract output and
		/// reads back as zero.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("Writes")]
		public virtual long Writes { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("Reads")]
		public virtual long Reads { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("Difference")]
		public virtual long Difference { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("RowsCount")]
		public virtual long RowsCount { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("WritesPercent")]
		public virtual double WritesPercent { get; set; }
	}
}
