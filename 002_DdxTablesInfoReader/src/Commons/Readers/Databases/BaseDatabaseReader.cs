using DdxTablesInfoReader.Commons.Settings;

namespace DdxTablesInfoReader.Commons.Readers.Databases
{
	/// <summary>
	/// Базовый класс ридер баз данных.
	/// </summary>
    public abstract class BaseDatabaseReader : BaseReader
    {
		#region Методы

		public abstract void Process(DdxReferenceDatabase referenceDatabase);

		#endregion

		/// <summary>
		/// Конструктор класса с указанием настроек предварительной обработки.
		/// </summary>
		/// <param name="settings">Настройки предварительной обработки.</param>
		public BaseDatabaseReader(DdxTablesInfoReaderSettings settings) : base(settings)
		{}
	}
}
