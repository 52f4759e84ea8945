/*
 * Describes one table: its size figures, its read/write counters with a derived activity class,
 * and its indexes. XML writes the scalars as attributes of a "Table" element and each index as an
 * Index child. IsSameTable compares a possibly quoted table reference with a schema and name pair.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("Table")]
	public class ToolkitTableInformation : ToolkitBaseItem, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlAttribute("SchemaName")]
		public virtual string SchemaName { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("Name")]
		public virtual string TableName { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("TableType")]
		public virtual string TableType { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlAttribute("CreateDate")]
		public virtual DateTime CreateDate { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		[XmlAttribute("RowsCount")]
		public virtual int RowsCount { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		[XmlAttribute("Reserved")]
		public virtual long Reserved { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		[XmlAttribute("DataSize")]
		public virtual long DataSize { get; set; }

		[DataMember(Order = 107, EmitDefaultValue = false)]
		[XmlAttribute("IndexSize")]
		public virtual long IndexSize { get; set; }

		[DataMember(Order = 108, EmitDefaultValue = false)]
		[XmlAttribute("Unused")]
		public virtual long Unused { get; set; }

		/// <summary>
		/// Both ratios use the stored ReadWrites, not Reads plus Writes.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public long ReadsRatio { get => Ratio(ReadWrites, Reads); }

		[IgnoreDataMember]
		[XmlIgnore]
		public long WritesRatio { get => ReadWrites > 0 ? 100 - ReadsRatio : 0; }

		[DataMember(Order = 109, EmitDefaultValue = false)]
		[XmlAttribute("Reads")]
		public virtual long Reads { get; set; }

		[DataMember(Order = 110, EmitDefaultValue = false)]
		[XmlAttribute("Writes")]
		public virtual long Writes { get; set; }

		/// <summary>
		/// Total activity is stored separately here, unlike in the index class, so it can differ
		/// from Reads plus Writes. TableActivity and the ratios rely on this stored value.
		/// </summary>
		[DataMember(Order = 111, EmitDefaultValue = false)]
		[XmlAttribute("ReadWrites")]
		public virtual long ReadWrites { get; set; }

		[DataMember(Order = 112, EmitDefaultValue = false)]
		[XmlAttribute("SampleDays")]
		public virtual double SampleDays { get; set; }

		[IgnoreDataMember]
		[XmlAttribute("TableActivity")]
		public ToolkitTableActivity TableActivity
		{
			get
			{
				// A total of 10 or less counts as Unused. Once past this check onePercent is
				// always positive, so the guards below never fall back to zero.
				if (ReadWrites <= 10)
					return ToolkitTableActivity.Unused;

				// For example, with 200 total and 150 reads, readPercent is 75, which gives Reads.
				// With 60 reads and 100 writes, the percentages are 30 and 50, which gives Writes.
				var onePercent = ReadWrites / 100.0;
				var readPercent = onePercent > 0 ? Reads / onePercent : 0.0;
				var writePercent = onePercent > 0 ? Writes / onePercent : 0.0;

				// Reads is tested first, so when the stored total lets both thresholds be met, the
				// table is classed as Reads.
				if (readPercent >= 75.0)
					return ToolkitTableActivity.Reads;

				if (writePercent >= 50.0)
					return ToolkitTableActivity.Writes;

				return ToolkitTableActivity.Normal;
			}
		}

		[DataMember(Order = 113, EmitDefaultValue = false)]
		[XmlElement(typeof(ToolkitIndexInformation), ElementName = "Index")]
		public virtual System.Collections.ObjectModel.ObservableCollection<ToolkitIndexInformation> Indexes { get; set; }

		public override string ToString()
		{
			// A null index collection counts as zero.
			var iCount = Indexes?.Count ?? 0;
			return $"{SchemaName}.{TableName} [{TableType}] Rows: {RowsCount}, Indexes: {iCount}, RWA:{Reads}/{Writes}/{TableActivity}, Days: {SampleDays}, Create: {CreateDate}";
		}

		public override object Clone()
		{
			return new ToolkitTableInformation
			{
				SchemaName = SchemaName,
				TableName = TableName,
				TableType = TableType,
				CreateDate = CreateDate,
				RowsCount = RowsCount,
				Reserved = Reserved,
				DataSize = DataSize,
				IndexSize = IndexSize,
				Unused = Unused,
				Reads = Reads,
				Writes = Writes,
				ReadWrites = ReadWrites,
				SampleDays = SampleDays,
				Indexes = CloneHelper.Clone(this.Indexes, false) as System.Collections.ObjectModel.ObservableCollection<ToolkitIndexInformation>
			};
		}

		/// <summary>
		/// Both sides are normalized before comparison: brackets and double quotes are removed and
		/// ".." becomes ".". For example, "[dbo].[Docs]" and the pair "dbo" and "Docs" both become
		/// "dbo.Docs" and match. A null tableName throws, while a null schemaName joins as empty
		/// text, giving ".name".
		/// </summary>
		public static bool IsSameTable(string tableName, string schemaName, string name)
		{
			tableName = tableName.Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty).Replace("..", ".");
			var tableNameCompare = (schemaName + '.' + name).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\"", string.Empty).Replace("..", ".");
			// The comparison ignores case under the invariant culture.
			return string.Compare(tableName, tableNameCompare, StringComparison.InvariantCultureIgnoreCase) == 0;
		}
	}
}
