/*
 * Describes one index and its usage counters, and derives from them read/write shares, an
 * efficiency rating and whether the index may be disabled. The derived values are recomputed from
 * the stored counters on each access and are not DataContract members. Clone copies only the
 * stored values.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("Index")]
	public class ToolkitIndexInformation : ToolkitBaseItem, ICloneable
	{
		/// <summary>
		/// This is the writes-to-reads ratio at or above which an index with reads counts as
		/// Ineffective. For example, 500 writes and 100 reads give 5.0, which is Ineffective, while
		/// 499 and 100 give 4.99, which is Normal.
		/// </summary>
		public static readonly double RWDifference = 5.0;

		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlAttribute("Table")]
		public virtual string TableName { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("Name")]
		public virtual string IndexName { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("Type")]
		public virtual string IndexType { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlAttribute("Disabled")]
		public virtual bool IsDisabled { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		[XmlAttribute("PK")]
		public virtual bool IsPK { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		[XmlAttribute("Unique")]
		public virtual bool IsUnique { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		[XmlAttribute("UniqueConstraint")]
		public virtual bool IsUniqueConstraint { get; set; }

		[DataMember(Order = 107, EmitDefaultValue = false)]
		[XmlAttribute("Rows")]
		public virtual int RowsCount { get; set; }

		[IgnoreDataMember]
		[XmlAttribute("Efficiency")]
		public ToolkitIndexEfficiency Efficiency
		{
			get
			{
				// Checking zero reads before dividing avoids division by zero, so any index with
				// no reads is Unused however many writes it has.
				if (Reads == 0)
					return ToolkitIndexEfficiency.Unused;

				return Writes / (double)Reads >= RWDifference
					? ToolkitIndexEfficiency.Ineffective
					: ToolkitIndexEfficiency.Normal;
			}
		}

		[DataMember(Order = 108, EmitDefaultValue = false)]
		[XmlAttribute("Seeks")]
		public virtual long Seeks { get; set; }

		[DataMember(Order = 109, EmitDefaultValue = false)]
		[XmlAttribute("Scans")]
		public virtual long Scans { get; set; }

		[DataMember(Order = 110, EmitDefaultValue = false)]
		[XmlAttribute("Lookups")]
		public virtual long Lookups { get; set; }

		[DataMember(Order = 111, EmitDefaultValue = false)]
		[XmlAttribute("Reads")]
		public virtual long Reads { get; set; }

		[DataMember(Order = 112, EmitDefaultValue = false)]
		[XmlAttribute("Writes")]
		public virtual long Writes { get; set; }

		/// <summary>
		/// ReadsRatio comes from the base-class Ratio applied to total activity and reads.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public long ReadsRatio { get => Ratio(ReadWrites, Reads); }

		/// <summary>
		/// WritesRatio is 100 minus ReadsRatio whenever there is any activity and 0 otherwise, so
		/// the two sum to 100 for an active index.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public long WritesRatio { get => ReadWrites > 0 ? 100 - ReadsRatio : 0; }

		/// <summary>
		/// Unlike the table class, total activity here is computed as Reads plus Writes rather than
		/// stored.
		/// </summary>
		[IgnoreDataMember]
		public long ReadWrites { get => Reads + Writes; }

		/// <summary>
		/// Difference is positive when writes outnumber reads.
		/// </summary>
		[IgnoreDataMember]
		public long Difference { get => Writes - Reads; }

		[DataMember(Order = 113, EmitDefaultValue = false)]
		[XmlAttribute("LastScan")]
		public virtual DateTime LastScan { get; set; }

		[DataMember(Order = 114, EmitDefaultValue = false)]
		[XmlAttribute("LastWrite")]
		public virtual DateTime LastWrite { get; set; }

		[IgnoreDataMember]
		[XmlAttribute("CanBeDisabled")]
		public bool CanBeDisabled
		{
			// Primary keys, unique indexes, unique constraints and indexes whose type is exactly
			// "CLUSTERED" are never candidates. The type test is case-sensitive. Any other index
			// qualifies only when it is Ineffective or Unused.
			get => !IsPK && !IsUnique && !IsUniqueConstraint && IndexType != "CLUSTERED" &&
					(Efficiency == ToolkitIndexEfficiency.Ineffective || Efficiency == ToolkitIndexEfficiency.Unused);
		}

		public override string ToString()
		{
			// An enabled index is shown as "[x]" and a disabled one as "[ ]".
			char disabled = IsDisabled ? ' ' : 'x';
			return $"[{disabled}] {TableName}.{IndexName} SSL: {Seeks}/{Scans}/{Lookups} RW:{Reads}/{Writes}/{Efficiency}, LastScan/Write: {LastScan}/{LastWrite}";
		}

		public override object Clone()
		{
			return new ToolkitIndexInformation
			{
				TableName = TableName,
				IndexName = IndexName,
				IndexType = IndexType,
				IsDisabled = IsDisabled,
				IsPK = IsPK,
				IsUnique = IsUnique,
				IsUniqueConstraint = IsUniqueConstraint,
				RowsCount = RowsCount,
				Seeks = Seeks,
				Scans = Scans,
				Lookups = Lookups,
				Reads = Reads,
				Writes = Writes,
				LastScan = LastScan,
				LastWrite = LastWrite
			};
		}
	}
}
