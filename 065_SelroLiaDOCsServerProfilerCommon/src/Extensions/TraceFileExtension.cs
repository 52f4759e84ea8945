using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Extensions
{
    /// <summary>
    /// Класс, описывающий расширения файлов трейсов
    /// </summary>
    public sealed class TraceFileExtension
    {
        /// <summary>
        /// Файлы трейса, получаемые с сервера через GetTrace
        /// </summary>
        public const string BinaryTrace = ".trace";

        /// <summary>
        /// Файлы трейса, полученные при сохранении информации о запросе
        /// </summary>
        public const string XmlTrace = ".xml";

        /// <summary>
        /// Файлы трейса, полученные при миграции в SQLite
        /// </summary>
        public const string SQLiteTrace = ".db";

        /// <summary>
        /// Файлы трейса, полученные при миграции в CSV
        /// </summary>
        public const string CsvTrace = ".csv";

        /// <summary>
        /// Список
        /// </summary>
        private static readonly IReadOnlyCollection<string> _extensions = new[] { BinaryTrace, XmlTrace };

        /// <summary>
        /// Получить список расширений файлов трейса
        /// </summary>
        /// <returns>Список расширений файлов трейса</returns>
        public static IReadOnlyCollection<string> ToList ()
        {
            return _extensions;
        }
    }
}
