using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.ServerProfiler.Common.Converters
{
    /// <summary>
    /// Декодер типов при бинарной десериализации трейсов
    /// </summary>
    public sealed class TraceTypesDeserializationConverter : SerializationBinder
    {
        public static readonly TraceTypesDeserializationConverter Instance = new TraceTypesDeserializationConverter();

        /// <summary>
        /// Список конвертеров
        /// </summary>
        private readonly List<IBindToTypeConverter> _converters = new List<IBindToTypeConverter>();

        /// <summary>
        /// Конструктор
        /// </summary>
        private TraceTypesDeserializationConverter()
        {
            _converters.Add(ServerRequestInfoConverter.Instance);
            _converters.Add(QueriesInfoCollectionTypeConverter.Instance);
            _converters.Add(DatabaseQueryInfoConverter.Instance);
        }

        /// <summary>
        /// Конвертировать тип при десериализации
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>Сконвертированнвй тип</returns>
        /// <remarks>Проблема в том, что при попытке прочитать трейс, в котором есть сложные типы (List, Collection и т.д.),
        /// то возникает ошибка "Parent type [Custom type] from serialized stream is not deserializable assignable to type [Similar type]".
        /// Для каждого типа, для которого возникает ошибка, нужно создать свой конвертер и добавить его в _converters
        /// </remarks>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            var converter = _converters.Find(c => c.CanBindToType(assemblyName, typeName));
            return converter?.BindToType(assemblyName, typeName);
        }
    }
}
