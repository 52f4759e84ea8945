using System;
using DdxTablesInfoReader.Commons.Settings;

namespace DdxTablesInfoReader.Commons.Readers
{
    public abstract class BaseReader
    {
		#region Свойства

		/// <summary>
		/// Параметры предварительной обработки файлов.
		/// </summary>
		protected internal DdxTablesInfoReaderSettings Settings
		{
			get;
		}

		#endregion

		/// <summary>
		/// Конструктор класса с указанием параметров предварительной обработки.
		/// </summary>
		/// <param name="settings">Параметры предварительной обработки файлов.</param>
		public BaseReader(DdxTablesInfoReaderSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
    }
}
