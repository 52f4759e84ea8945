using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Actions.Diagnostics;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	using Configuration = SelroLia.DOCs.ServerSetup.Configuration.Configuration;
	using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;

	/// <summary>
	/// Each member is marked for both DataContract and XmlSerializer, so a renamed property needs
	/// both its DataMember and its Xml attribute checked to keep existing files readable.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SetupConfiguration
	{
		/// <summary>
		/// EmitDefaultValue = false on the members here means null sections are left out when
		/// written; on reading they stay at the initializer value where one exists.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 1)]
		[XmlAttribute("name")]
		public virtual string Name { get; set; }

		/// <summary>
		/// Параметры подключения и управление процессом установки
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 2)]
		public virtual SetupDatabaseInfo Database { get; set; } = new SetupDatabaseInfo();

		/// <summary>
		/// Параметры резервного копирования/восстановления
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 3)]
		public virtual BackupParameters Backup { get; set; } = new BackupParameters();

		/// <summary>
		/// Параметры установки
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 4)]
		public virtual SetupSwitches Switches { get; set; } = new SetupSwitches();

		/// <summary>
		/// Параметры сервера приложений
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 5)]
		[XmlElement("AppServerConfig")]
		public virtual ServerConfiguration AppServerConfig { get; set; } = new ServerConfiguration();

		/// <summary>
		/// Параметры сервера событий
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 6)]
		[XmlElement("EventServerConfig")]
		public virtual EventServiceConfiguration EventServerConfig { get; set; } = new EventServiceConfiguration();

		/// <summary>
		/// Параметры сервера работы с файлами
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 7)]
		[XmlElement("FileServerConfig")]
		public virtual FileServerConfiguration FileServerConfig { get; set; } = new FileServerConfiguration();

		/// <summary>
		/// Контекст установки
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 8)]
		public virtual SetupContext Context { get; set; } = new SetupContext();

		/// <summary>
		/// Константы провайдеров хранения вложений, используемые установкой. 
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 9)]
		public virtual List<FileReferenceStorage> FileReferenceStorages { get; set; }

		/// <summary>
		/// Коллекция настроек для работы установки.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 10)]
		public virtual List<Configuration> Configurations { get; set; }

		/// <summary>
		/// Настройки журналирования установки.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 11)]
		public virtual LoggingSettings LoggingSettings { get; set; }

		/// <summary>
		/// Параметры сервера приложений кэширующего хранилища.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 12)]
		[XmlElement("CachingFileServerConfig")]
		public virtual CachingFileServerConfiguration CachingFileServerConfig { get; set; } = new CachingFileServerConfiguration();

		/// <summary>
		/// Параметры сервера приложений конвертации файлов.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 13)]
		[XmlElement("FileConversionServiceConfig")]
		public virtual FileConversionServiceConfiguration FileConversionServiceConfig { get; set; } = new FileConversionServiceConfiguration();

		/// <summary>
		/// Диагностическая информация установки.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 14)]
		[XmlElement("DiagnosticsSetupParametersConfig")]
		public virtual DiagnosticsSetupParameters DiagnosticsSetupParametersConfig { get; set; } = new DiagnosticsSetupParameters();

		/// <summary>
		/// Информация о файле конфигурации.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual ConfigurationFile ConfigurationFile { get; set; }
	}
}
