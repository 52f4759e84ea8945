using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Defaults of true here interact with EmitDefaultValue = false: a saved false is dropped and
	/// then comes back as true on read.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SetupSwitches
	{
		/// <summary>
		/// Решает, будет ли установка "обычной" или "расширенной" в первом случае будет использоваться файл
		/// ServerSetup.conf, во втором случае дополнительные параметры будут читаться из параметров реестра
		/// HK(C)U\Software\SelroLia\Common21\ServerSetup - устанавливается в true, когда задается параметр
		/// /registryName
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 1)]
		[XmlAttribute("customSetup")]
		public virtual bool IsCustomSetup { get; set; }

		/// <summary>
		/// Ведется ли установка базы данных
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 2)]
		[XmlAttribute("setupDatabase")]
		public virtual bool SetupDatabase { get; set; } = true;

		/// <summary>
		/// Ведется ли установка сервера приложений
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 3)]
		[XmlAttribute("setupAppServer")]
		public virtual bool SetupApplicationServer { get; set; } = true;

		/// <summary>
		/// Ведется ли установка сервера событий
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 4)]
		[XmlAttribute("setupEventService")]
		public virtual bool SetupEventService { get; set; } = true;

		/// <summary>
		/// Ведется ли установка сервера работы с файлами
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 5)]
		[XmlAttribute("setupFileServer")]
		public virtual bool SetupFileServer { get; set; } = true;

		[DataMember(EmitDefaultValue = false, Order = 6)]
		[XmlAttribute("setupAdminAccount")]
		public virtual bool SetupAdminAccount { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 7)]
		[XmlAttribute("linkAdmin")]
		public virtual bool LinkAdmin { get; set; } = true;

		[DataMember(EmitDefaultValue = false, Order = 8)]
		[XmlAttribute("dropDatabase")]
		public virtual bool DropDatabase { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 9)]
		[XmlAttribute("refreshAccesses")]
		public virtual bool RefreshAccesses { get; set; } = true;

		[DataMember(EmitDefaultValue = false, Order = 10)]
		[XmlAttribute("startServices")]
		public virtual bool StartServices { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 11)]
		[XmlAttribute("restoreSettings")]
		public virtual bool RestoreSettings { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 12)]
		[XmlAttribute("skipUndoCheckOutAction")]
		public virtual bool SkipUndoCheckOutAction { get; set; }

		/// <summary>
		/// Включен ли режим диагностики во время установки.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 17)]
		[DefaultValue(false)]
		[XmlAttribute("makeDatabaseDiagnoctics")]
		public virtual bool MakeDatabaseDiagnostics { get; set; }

		/// <summary>
		/// Флаг разрешения пропускать бэкапирование. Если true, пользователь может выбрать пропуск бэкапирования в процессе установки.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 13)]
		[DefaultValue(false)]
		[XmlAttribute("allowSkipBackup")]
		public virtual bool AllowSkipBackup { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 14)]
		[DefaultValue(false)]
		[XmlAttribute("setupCachingFileServer")]
		public virtual bool SetupCachingFileServer { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 15)]
		[DefaultValue(false)]
		[XmlAttribute("setupFileConversionService")]
		public virtual bool SetupFileConversionService { get; set; }

		/// <summary>
		/// Переопределять или нет разграничение доступа для объектов данных (настройки, константы...), созданных через
		/// конфигуратор.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 16)]
		[DefaultValue(true)]
		[XmlAttribute("overrideUserDefinedAccesses")]
		public virtual bool OverrideUserDefinedAccesses { get; set; } = true;
	}
}
