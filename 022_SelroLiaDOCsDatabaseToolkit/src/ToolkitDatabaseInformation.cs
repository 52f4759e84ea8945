/*
 * Holds one database's properties together with its files, tables, deadlock reports and
 * connections, and serializes them through both DataContract and XmlSerializer. In XML it becomes
 * a "Database" element: scalars are attributes, and the files, tables and deadlocks are repeated
 * child elements. Connections is excluded from both serializers, so only in-memory copies and
 * clones carry it. ShortAnnotation and Annotation build Russian display strings, and they add the
 * DOCs version only when IsDOCsDatabase is true. Clone copies the scalar values and passes each
 * collection through CloneHelper.Clone.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[Serializable]
	[DataContract]
	[XmlRoot("Database")]
	public class ToolkitDatabaseInformation : ToolkitBaseItem, ICloneable
	{
		/// <summary>
		/// With EmitDefaultValue false, DataContract output omits null strings, zero numbers, false
		/// flags and default dates, so readers must treat a missing member as its default. The XML
		/// attribute for Database is "Name", not "Database".
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		[XmlAttribute("Name")]
		public virtual string Database { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		[XmlAttribute("ServerName")]
		public virtual string ServerName { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		[XmlAttribute("DataFile")]
		public virtual string DataFile { get; set; }

		[DataMember(Order = 103, EmitDefaultValue = false)]
		[XmlAttribute("CompatibilityLevel")]
		public virtual int CompatibilityLevel { get; set; }

		[DataMember(Order = 104, EmitDefaultValue = false)]
		[XmlAttribute("CreateDate")]
		public virtual DateTime CreateDate { get; set; }

		/// <summary>
		/// State is written under the attribute name "DatabaseState".
		/// </summary>
		[DataMember(Order = 105, EmitDefaultValue = false)]
		[XmlAttribute("DatabaseState")]
		public virtual string State { get; set; }

		[DataMember(Order = 106, EmitDefaultValue = false)]
		[XmlAttribute("RecoveryModel")]
		public virtual string RecoveryModel { get; set; }

		/// <summary>
		/// This flag chooses between the two annotation formats below, and it alone decides whether
		/// DatabaseDOCsVersion is shown.
		/// </summary>
		[DataMember(Order = 107, EmitDefaultValue = false)]
		[XmlAttribute("IsDOCsDatabase")]
		public virtual bool IsDOCsDatabase { get; set; }

		[DataMember(Order = 108, EmitDefaultValue = false)]
		[XmlAttribute("DatabaseDOCsVersion")]
		public virtual int DatabaseDOCsVersion { get; set; }

		/// <summary>
		/// XmlElement on a collection writes each item as its own File element directly under
		/// Database, with no wrapping element; Tables and Deadlocks follow the same pattern.
		/// </summary>
		[DataMember(Order = 109, EmitDefaultValue = false)]
		[XmlElement(typeof(ToolkitDatabaseFile), ElementName = "File")]
		public virtual ObservableCollection<ToolkitDatabaseFile> Files { get; set; }

		[DataMember(Order = 110, EmitDefaultValue = false)]
		[XmlElement(typeof(ToolkitTableInformation), ElementName = "Table")]
		public virtual ObservableCollection<ToolkitTableInformation> Tables { get; set; }

		[DataMember(Order = 111, EmitDefaultValue = false)]
		[XmlElement(typeof(ToolkitDeadlockInformation), ElementName = "DeadlockInfo")]
		public virtual ObservableCollection<ToolkitDeadlockInformation> Deadlocks { get; set; }

		/// <summary>
		/// Connections is ignored by both serializers, so a serialized and reloaded object has no
		/// connections.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public ObservableCollection<ToolkitDatabaseConnection> Connections { get; set; }

		public string ShortAnnotation
		{
			get
			{
				string dataFile = DataFile;
				// For example, a DOCs database "Docs" with version 5 and level 150 gives "База
				// данных: 'Docs', версия DOCs: 5, уровень SQL: 150, файл данных: '...'"; for other
				// databases the version part is dropped.
				return IsDOCsDatabase ?
					$"База данных: '{Database}', версия DOCs: {DatabaseDOCsVersion}, уровень SQL: {CompatibilityLevel}, файл данных: '{dataFile}'" :
					$"База данных: '{Database}', уровень SQL: {CompatibilityLevel}, файл данных: '{dataFile}'";
			}
		}

		public string Annotation
		{
			get
			{
				// When Tables is null the count is a null int?, which interpolates as empty text,
				// so the string then reads "таблиц: ," rather than showing a zero.
				int? tablesCount = Tables?.Count;
				string dataFile = DataFile;
				return IsDOCsDatabase ?
					$"Версия DOCs: {DatabaseDOCsVersion}, уровень SQL: {CompatibilityLevel}, таблиц: {tablesCount}, файл данных: '{dataFile}'" :
					$"Уровень SQL: {CompatibilityLevel}, таблиц: {tablesCount}, файл данных: '{dataFile}'";
			}
		}

		public override string ToString()
		{
			return $"{ServerName}.{Database} [{CompatibilityLevel}] IsDocs:{IsDOCsDatabase}, DocsVersion:{DatabaseDOCsVersion}, State:{State}";
		}

		/// <summary>
		/// Connections is copied here even though serialization drops it. Each "as" cast yields
		/// null if CloneHelper returns a different collection type.
		/// </summary>
		public override object Clone()
		{
			return new ToolkitDatabaseInformation
			{
				Database = Database,
				ServerName = ServerName,
				DataFile = DataFile,
				CompatibilityLevel = CompatibilityLevel,
				CreateDate = CreateDate,
				State = State,
				RecoveryModel = RecoveryModel,
				IsDOCsDatabase = IsDOCsDatabase,
				DatabaseDOCsVersion = DatabaseDOCsVersion,
				Files = CloneHelper.Clone(Files, false) as ObservableCollection<ToolkitDatabaseFile>,
				Tables = CloneHelper.Clone(Tables, false) as ObservableCollection<ToolkitTableInformation>,
				Connections = CloneHelper.Clone(Connections, false) as ObservableCollection<ToolkitDatabaseConnection>,
				Deadlocks = CloneHelper.Clone(Deadlocks, false) as ObservableCollection<ToolkitDeadlockInformation>
			};
		}
	}
}
