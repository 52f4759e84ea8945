using System;

namespace SelroLia.DOCs.ServerProfiler.Common.Converters
{
    /// <summary>
    /// Конвертер типа данных для QueriesInfoCollection
    /// </summary>
    public sealed class QueriesInfoCollectionTypeConverter : IBindToTypeConverter
    {
        public static readonly QueriesInfoCollectionTypeConverter Instance = new QueriesInfoCollectionTypeConverter();

        /// <summary>
        /// Проверяет возможность конвертирования типа
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>True, если возможно приведение типа</returns>
        public bool CanBindToType(string assemblyName, string typeName)
        {
            return (typeName.Contains("QueriesInfoCollection"));
        }

        /// <summary>
        /// Конвертирует тип
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>Сконвертированнвй тип</returns>
        public Type BindToType (string assemblyName, string typeName)
        {
            return typeof(SelroLia.DOCs.Database.Profiler.QueriesInfoCollection<SelroLia.DOCs.ServerProfiler.Common.Contracts.DatabaseQueryInfo>);
        }
    }
}
