using System;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.ServerProfiler.Common.Converters
{
    /// <summary>
    /// Конвертер типа данных для DatabaseQueryInfo
    /// </summary>
    public sealed class DatabaseQueryInfoConverter : IBindToTypeConverter
    {
        public static readonly DatabaseQueryInfoConverter Instance = new DatabaseQueryInfoConverter();

        /// <summary>
        /// Проверяет возможность конвертирования типа
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>True, если возможно приведение типа</returns>
        public bool CanBindToType(string assemblyName, string typeName)
        {
            return (typeName.Contains(".DatabaseQueryInfo") && !typeName.Contains("QueriesInfoCollection"));
        }

        /// <summary>
        /// Конвертирует тип
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>Сконвертированнвй тип</returns>
        public Type BindToType(string assemblyName, string typeName)
        {
            return typeof(DatabaseQueryInfo);
        }
    }
}
