using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Setup;

using SelroLia.DOCs.DbObfuscatorCore.Enums;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    /// <summary>
    /// Класс настроек обфускации.
    /// </summary>
    [Serializable, DataContract]
    public class DdoSettings
    {
        #region Свойства

        /// <summary>
        /// Наименование БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1), XmlElement("Name")]
        public virtual string Name { get; set; }

        /// <summary>
        /// Флаг прямого режима обфускации (обфускация БД без оригинала).
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2), XmlElement("DirectMode")]
        public virtual bool DirectMode { get; set; }

        /// <summary>
        /// Режим работы с данными.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3), XmlElement("ObfuscateMode")]
        public virtual ObfuscateMode ObfuscateMode { get; set; } = ObfuscateMode.Default;

        /// <summary>
        /// Флаг удаления бекапа после обфускации.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4), XmlElement("DropBackup")]
        public virtual bool DropBackup { get; set; }

        /// <summary>
        /// Флаг удаления БД после обфускации.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 5), XmlElement("DropDdoDatabase")]
        public virtual bool DropDdoDatabase { get; set; } = true;

        /// <summary>
        /// Имя копии обфусцированной БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 6), XmlElement("DdoDatabaseName")]
        public virtual string DdoDatabaseName { get; set; }

        /// <summary>
        /// Место хранения бекапа базы данных.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 7), XmlElement("BackupFolder")]
        public virtual string BackupFolder { get; set; }

        /// <summary>
        /// Флаг обфускации только выбранных таблиц.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 8), XmlElement("UseIncluded")]
        public virtual bool UseIncluded { get; set; }

        /// <summary>
        /// Список таблиц, которые необходимо обфусцировать.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 9), XmlArrayItem("Reference")]
        public virtual List<string> IncludedReferences { get; set; }

        /// <summary>
        /// Флаг исключения определенных таблиц из обфускации.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 10), XmlElement("UseExcluded")]
        public virtual bool UseExcluded { get; set; }

        /// <summary>
        /// Список таблиц, которые необходимо исключить из обфускации.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 11), XmlArrayItem("Reference")]
        public virtual List<string> ExcludedReferences { get; set; }

        /// <summary>
        /// Список таблиц, которые необходимо очистить.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 12), XmlArrayItem("Reference")]
        public virtual List<string> TruncateReferences { get; set; }

        /// <summary>
        /// Путь к скомпилированным обфускаторам SqlClr.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 13), XmlElement("SqlServerObfuscators")]
        public virtual string SqlServerObfuscators { get; set; }

        /// <summary>
        /// Параметры подключения к БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 14)]
        public virtual SetupDatabaseInfo Database { get; set; } = new SetupDatabaseInfo();

        /// <summary>
        /// Флаг создания бекапа.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 15), XmlElement("CreateBackup")]
        public virtual bool CreateBackup { get; set; }

        /// <summary>
        /// Выполнение доп действий с DDO БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 16)]
        public virtual bool DisableAppBreaking { get; set; }

        /// <summary>
        /// Выполнение доп действий с исходной БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 19), XmlElement("PerformMaintenanceActions")]
        public virtual bool PerformMaintenanceActions { get; set; } = true;

        /// <summary>
        /// Флаг пересборки последовательностей.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 17), XmlElement("RebuildSequences")]
        public virtual bool RebuildSequences { get; set; }

        /// <summary>
        /// Флаг пересборки триггеров.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 18), XmlElement("RecompileOracleTriggers")]
        public virtual bool RecompileOracleTriggers { get; set; }

        /// <summary>
        /// Имя исходной БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 20), XmlElement("SourceDatabaseName")]
        public virtual string SourceDatabaseName { get; set; }

        /// <summary>
        /// Список ID параметров, которые не обфусцируются.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 21), XmlArrayItem("Parameter")]
        public virtual HashSet<Guid> ExcludedParameters { get; set; }

        /// <summary>
        /// Список ID параметров, которые обфусцируются принудительно.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 22), XmlArrayItem("Parameter")]
        public virtual HashSet<Guid> ObfuscateParameters { get; set; }

        /// <summary>
        /// Список ID параметров, которые очищаются (при соблюдении всех условий).
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 23), XmlArrayItem("Parameter")]
        public virtual HashSet<Guid> ClearParameters { get; set; }

        /// <summary>
        /// Разрешить обфускировать БД не являющимися БД DOCs и без ее ядра.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 24), XmlElement("AllowNoDocsDatabase")]
        public virtual bool AllowNoDocsDatabase { get; set; }

        /// <summary>
        /// Схема БД.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 25), XmlElement("SchemaName")]
        public virtual string SchemaName { get; set; }

        /// <summary>
        /// Типы параметров ссылочных объектов, которые необходимо исключить из обфускации.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 26), XmlArrayItem("Type")]
        public virtual HashSet<ParameterTypeId> ExcludeParameterTypes { get; set; }

        #endregion //Свойства
    }
}
