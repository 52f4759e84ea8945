using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using DdxTablesInfoReader.Commons.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.DbConverter.Commons;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common;

namespace DocsDbConverter
{
	/// <summary>
	/// Data contract members carry explicit Order values; new members need an unused number so
	/// existing files keep their layout.
	/// </summary>
	[Serializable]
	[DataContract]
	public class DbcSettings
	{
		/// <summary>
		/// Наименование конфигурации (удобно для отображения в заголовке окна)
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlElement("Name")]
		public virtual string Name { get; set; }

		/// <summary>
		/// Параметры подключения к исходной базе
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual SetupDatabaseInfo SourceDatabase { get; set; } = new SetupDatabaseInfo();

		/// <summary>
		/// Параметры подключения к базе-приёмники
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual SetupDatabaseInfo DestinationDatabase { get; set; } = new SetupDatabaseInfo();

		/// <summary>
		/// Удаление базы-приёмника, если такая уже существует
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual bool DropDestinationDatabaseIfExists { get; set; } = true;

		/// <summary>
		/// Наименование таблицы, с котрой продолжить конвертацию данных
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual string ResumeFromTable { get; set; }

		/// <summary>
		/// Пропустить первые N строк при конвертации данных
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual long SkipFirstRows { get; set; }

		/// <summary>
		/// Создать хранимые процедуры в новой базе
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual bool CreateStoredProcs { get; set; } = true;

		/// <summary>
		/// Выполнить шаги по обслуживанию базы-приёмника
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual bool PerformMaintenanceActions { get; set; } = true;

		/// <summary>
		/// Копировать данные таблиц
		/// </summary>
		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual bool CopyTableData { get; set; } = true;

		/// <summary>
		/// Максимальное количество вычислительных ядер процессора, закреплённых за конвертацией
		/// </summary>
		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual int MaxDegreeOfParallelism { get; set; } = -1;

		/// <summary>
		/// Использовать механизм BulkCopy для записи в базу-приёмник (должен быть заранее сконфигурен при создании подключения)
		/// </summary>
		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual bool UseBulkCopy { get; set; } = true;

		/// <summary>
		/// Разрешено "жёстко" закрывать приложение (например, по нажатию ctrl+c или ctrl+break)
		/// </summary>
		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual bool AllowCtrlCAppBreaking { get; set; } = true;

		/// <summary>
		/// Переключатель, разрешающий использовать версию платформы приёмника, отличную от версии платформы базы-источника
		/// </summary>
		[DataMember(Order = 14, EmitDefaultValue = false)]
		public virtual bool AllowVersionMismatch { get; set; }

		/// <summary>
		/// Настройки логгирования
		/// </summary>
		[DataMember(Order = 15, EmitDefaultValue = false)]
		public virtual LoggingSettings LoggingSettings { get; set; }

		/// <summary>
		/// Маска файлов для загрузки кэша
		/// </summary>
		[DataMember(Order = 17, EmitDefaultValue = false)]
		public virtual string DdxCacheFilesMask { get; set; }

		/// <summary>
		/// Список папок с файлами описания таблиц и кэша
		/// </summary>
		[DataMember(Order = 18, EmitDefaultValue = false)]
		[XmlArrayItem("Folder")]
		public virtual List<string> DdxInfoFolders { get; set; }

		/// <summary>
		/// Загруженный кэш файлов
		/// </summary>
		[IgnoreDataMember, XmlIgnore]
		public DdxTablesInfoCache DdxTablesInfoCache { get; set; } = new DdxTablesInfoCache();

		/// <summary>
		/// Сбросить последовательности
		/// </summary>
		[DataMember(Order = 19, EmitDefaultValue = false)]
		public virtual bool ResetSequences { get; set; } = true;

		/// <summary>
		/// Не менять структуру таблиц исходной БД (не вносить изменения в них)
		/// </summary>
		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual bool PreserveSourceDatabaseTablesStructure { get; set; }

		/// <summary>
		/// Режим интеграционных тестов
		/// </summary>
		[DataMember(Order = 16, EmitDefaultValue = false)]
		public virtual bool IntegrationTests { get; set; }

		/// <summary>
		/// Проверять - является ли источник базой Docs (или это какая-то другая база данных, которая случайно находится по указанному в конфигурации подключению к базе данных)
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual bool CheckIsDocsDatabase { get; set; } = true;
	}
}
