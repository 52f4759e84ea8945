/*
 * Holds the settings for one backup or restore run as a data contract that can be serialized two
 * ways: DataContractSerializer keeps the declared Order of the members, and XmlSerializer writes
 * most scalar properties as XML attributes. ServerList pairs each target Storage with a flag
 * recording whether the run for that target has executed, so progress can be tracked per target.
 */
using System;
using System.ServiceModel;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Npgsql;

using System.Data.SqlClient;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.FileServerConfig;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	public class BackupParameters
	{
		/// <summary>
		/// With EmitDefaultValue set to false on every member here, null strings, zero numbers and
		/// false flags are left out of the serialized data.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("name")]
		public virtual string Name { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("path")]
		public virtual string Path { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("database")]
		public virtual string DatabaseName { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("index")]
		public virtual int BackupIndex { get; set; }

		/// <summary>
		/// The initializer applies whenever the object is built through its constructor, as
		/// XmlSerializer does; an explicit value of zero is omitted on output.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("timeout")]
		public virtual int CommandTimeout { get; set; } = 36000;

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute("statistics")]
		public virtual bool GatherStatistics { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlAttribute("canRestore")]
		public virtual bool CanRestore { get; set; } = true;

		/// <summary>
		/// This property has no XmlAttribute, so XmlSerializer writes it as nested elements; a
		/// newly constructed instance starts with an empty list.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual List<BackupStorage> ServerList { get; set; } = new List<BackupStorage>();

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlAttribute("backupDatabase")]
		public virtual bool BackupDatabase { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[XmlAttribute("restoreDatabase")]
		public virtual bool RestoreDatabase { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[XmlAttribute("backupFormat")]
		public virtual string BackupFormat { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlAttribute("backupCompression")]
		public virtual bool BackupCompression { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		[XmlAttribute("backupCompressionOption")]
		public virtual string BackupCompressionOption { get; set; }

		[Serializable]
		[DataContract]
		public class BackupStorage
		{
			public BackupStorage()
			{
			}

			/// <summary>
			/// Starts the target as not yet executed, while the parameterless constructor leaves
			/// both members at their defaults.
			/// </summary>
			public BackupStorage(Storage storage)
			{
				this.Executed = false;
				this.Storage = storage;
			}

			[DataMember(Order = 1, EmitDefaultValue = false)]
			[XmlAttribute("executed")]
			public virtual bool Executed { get; set; }

			[DataMember(Order = 2, EmitDefaultValue = false)]
			public virtual Storage Storage { get; set; }
		}
	}
}
