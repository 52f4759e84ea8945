/*
 * Defines the serializable items that make up a database snapshot. A shared abstract base
 * registers every item type for data-contract serialization and supplies a percentage helper. Each
 * concrete item copies itself member by member in Clone.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.DatabaseToolkit.ToolkitInformation;

namespace SelroLia.DOCs.DatabaseToolkit
{
	using System.Xml.Serialization;

	using SelroLia.DOCs.DatabaseToolkit.ToolkitInformation.Deadlocks;

	/// <summary>
	/// The KnownType list lets the data-contract serializer accept any of these item types where
	/// the base type is declared.
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(ToolkitDatabaseConnection))]
	[KnownType(typeof(ToolkitDatabaseFile))]
	[KnownType(typeof(ToolkitDatabaseInformation))]
	[KnownType(typeof(ToolkitIndexInformation))]
	[KnownType(typeof(ToolkitServerInformation))]
	[KnownType(typeof(ToolkitTableInformation))]
	[KnownType(typeof(ToolkitDeadlockInformation))]
	public abstract class ToolkitBaseItem : ICloneable
	{
		public abstract object Clone();

		/// <summary>
		/// Gives value as a whole percentage of summ, truncated. For example, summ 250 and value 50
		/// give rat 2.5 and a result of 20. When summ is zero or negative, the result is 0.
		/// </summary>
		public static long Ratio(long summ, long value)
		{
			if (summ == 0)
				return 0;

			var rat = summ / 100.0;
			return rat > 0 ? Convert.ToInt32(Math.Truncate(value / rat)) : 0;
		}
	}

	[Serializable]
	[DataContract]
	public class ToolkitDatabaseConnection : ToolkitBaseItem, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string ServerName { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string DatabaseName { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string Login { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual int Connections { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		public virtual DateTime LoginTime { get; set; }

		[DataMember(Order = 105, EmitDefaultValue = false)]
		public virtual DateTime LastBatch { get; set; }

		/// <summary>
		/// Writes server.database, login, login time, connection count and last batch time on one
		/// line.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}.{1} {2} at {3}, Connections:{4}, Last batch:{5}", ServerName, DatabaseName, Login, LoginTime, Connections, LastBatch);
		}

		/// <summary>
		/// The members are strings and DateTime values, so a memberwise copy produces an
		/// independent item.
		/// </summary>
		public override object Clone()
		{
			return new ToolkitDatabaseConnection
			{
				ServerName = ServerName,
				DatabaseName = DatabaseName,
				Login = Login,
				Connections = Connections,
				LoginTime = LoginTime,
				LastBatch = LastBatch
			};
		}
	}

	[Serializable]
	[DataContract]
	[XmlRoot("DatabaseFile")]
	public class ToolkitDatabaseFile : ToolkitBaseItem, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlAttribute("Name")]
		public virtual string Name { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("Size")]
		public virtual string Size { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("MaxSize")]
		public virtual string MaxSize { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlAttribute("FileType")]
		public virtual string FileType { get; set; }

		public override string ToString()
		{
			// Gives a short label made of name, file type and size.
			return string.Format("{0} {1} {2}", Name, FileType, Size);
		}

		public override object Clone()
		{
			return new ToolkitDatabaseFile
			{
				Name = Name,
				Size = Size,
				MaxSize = MaxSize,
				FileType = FileType
			};
		}
	}
}
