using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DdxTablesInfoReader.Commons.Settings
{
	/// <summary>
	/// Общие настройки предварительной обработки DDx-файлов.
	/// </summary>
	[Serializable]
    [DataContract]
    public class DdxTablesInfoReaderSettings
    {
        #region Свойства

		/// <summary>
		/// Наименование системы, в рамках которой производится предварительная обработка DDx-файлов.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlElement("Name")]
		public virtual String Name
		{
			get;
			set;
		}

		/// <summary>
		/// Список директорий расположения DDx-файлов для предварительной обработки.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlArrayItem("Folder")]
		public virtual List<String> DdxFolders
		{
			get;
			set;
		}

		/// <summary>
		/// Маски файлов DDx для предварительной обработки.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlArrayItem("FileMask")]
		public virtual List<String> DdxFilesMask
		{
			get;
			set;
		}

		/// <summary>
		/// Загружать DDx-файлы из вложенных директорий.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlElement("RecursiveLoad")]
		public virtual Boolean RecursiveLoad
		{
			get;
			set;
		}


		/// <summary>
		/// Директория сохранения результирующего файла.
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlElement("ResultsFolder")]
		public virtual String ResultsFolder
		{
			get;
			set;
		}

		/// <summary>
		/// Наименование бинарного файла результата предварительной обработки.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlElement("BinaryResultFileName")]
		public virtual String BinaryResultFileName
		{
			get;
			set;
		}


		/// <summary>
		/// Наименование xml-файла результата предварительной обработки.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlElement("XmlResultFileName")]
		public virtual String XmlResultFileName
		{
			get;
			set;
		}


		/// <summary>
		/// Создавать дополнительные файлы для конструирования интеграционных тестов.
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		[XmlElement("IntegrationTests")]
		public virtual Boolean IntegrationTests
		{
			get;
			set;
		}


        /// <summary>
        /// Считывать структуру таблицы.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        [XmlElement("ReadStructure")]
        public virtual Boolean ReadStructure
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Считывать содержимое справочников из БД.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        [XmlElement("ReadDataObjects")]
        public virtual Boolean ReadDataObjects
        {
            get;
            set;
        }

        /// <summary>
        /// Настройки подключений для считывания данных из базы данныз.
        /// </summary>
        [DataMember(Order = 11, EmitDefaultValue = false)]
        [XmlArrayItem("ReferenceDatabase")]
        public virtual List<DdxReferenceDatabase> ReferenceDatabases
        {
            get;
            set;
        }

        #endregion
    }
}
