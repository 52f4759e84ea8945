/*
 * Describes one file entry of a database backup as a serializable contract tagged with both the
 * PostgreSql and MSSQL engine values. Identity rests on LogicalName alone, compared without regard
 * to case, and ToString shows the logical name beside the physical name.
 */
using System;
using System.Data.Common;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DatabasePlatform(DatabaseEngine.PostgreSql | DatabaseEngine.MSSQL)]
	[DataContract]
	public class SqlServerBackupItem
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("logicalName")]
		public virtual string LogicalName { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("physicalName")]
		public virtual string PhysicalName { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("type")]
		public virtual string Type { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("fileGroupName")]
		public virtual string FileGroupName { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("size")]
		public virtual long Size { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("maxSize")]
		public virtual long MaxSize { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("fileId")]
		public virtual long FileId { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlAttribute("uniqueId")]
		public virtual string UniqueId { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("backupSizeInBytes")]
		public virtual long BackupSizeInBytes { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute("fileGroupId")]
		public virtual long FileGroupId { get; set; }

		/// <summary>
		/// Stored as an int rather than a bool; because EmitDefaultValue is off, a value of 0 is
		/// left out when the item is serialized.
		/// </summary>
		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlAttribute("isReadOnly")]
		public virtual int IsReadOnly { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlAttribute("isPresent")]
		public virtual int IsPresent { get; set; }

		/// <summary>
		/// String.Compare with ignoreCase true uses the current culture, so "Data" and "DATA" are
		/// equal and all other properties are ignored; two null names also count as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			if (!(obj is SqlServerBackupItem item))
				return false;

			return
				String.Compare(this.LogicalName, item.LogicalName, true) == 0;
		}

		/// <summary>
		/// Follows the same current-culture, case-insensitive rule as Equals, so "Data" and "DATA"
		/// get the same hash.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(LogicalName);
		}

		/// <summary>
		/// A null part concatenates as empty, so a logical name "Db" with a null PhysicalName gives
		/// "Db ()".
		/// </summary>
		public override string ToString()
		{
			return LogicalName + " (" + PhysicalName + ")";
		}
	}
}
