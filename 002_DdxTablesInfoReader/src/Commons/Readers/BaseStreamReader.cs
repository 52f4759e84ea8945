using System.IO;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;

namespace DdxTablesInfoReader.Commons.Readers
{
    public abstract class BaseStreamReader : BaseReader
    {
        #region Методы

        /// <summary>
        /// Регистрация обработчиков сериализации/десериализации.
        /// </summary>
        public abstract void RegisterDeserializers();

        public abstract void Process(DdxTablesInfo ddxTablesInfo, Stream stream);

		#endregion

		/// <summary>
		/// Конструктор класса с указанием параметров предварительной обработки.
		/// </summary>
		/// <param name="settings">Параметры предварительной обработки файлов.</param>
		public BaseStreamReader(DdxTablesInfoReaderSettings settings) : base(settings)
		{}
	}
}
