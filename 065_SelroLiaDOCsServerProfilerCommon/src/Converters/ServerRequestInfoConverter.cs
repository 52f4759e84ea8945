using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.ServerProfiler.Common.Converters
{
    /// <summary>
    /// Конвертер типа данных для ServerRequestInfo
    /// </summary>
    public sealed class ServerRequestInfoConverter : IBindToTypeConverter
    {
        public static readonly ServerRequestInfoConverter Instance = new ServerRequestInfoConverter();

        /// <summary>
        /// Проверяет возможность конвертирования типа
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>True, если возможно приведение типа</returns>
        public bool CanBindToType(string assemblyName, string typeName)
        {
            return typeName.Contains(".ServerRequestInfo");
        }

        /// <summary>
        /// Конвертирует тип
        /// </summary>
        /// <param name="assemblyName">Имя загружаемой сборки. Может быть null</param>
        /// <param name="typeName">Полное имя типа для приведения</param>
        /// <returns>Сконвертированнвй тип</returns>
        public Type BindToType(string assemblyName, string typeName)
        {
            if (typeName.Contains("SimpleMonitor"))
            {
                return typeof(ObservableCollection<ServerRequestInfo>).GetNestedType("SimpleMonitor", BindingFlags.NonPublic).MakeGenericType(typeof(ServerRequestInfo));
            }

            if (typeName.Contains("System.Collections.Generic.List"))
            {
                return typeof(List<ServerRequestInfo>);
            }

            if (typeName.Contains("System.Collections.ObjectModel.ObservableCollection"))
            {
                return typeof(ObservableCollection<ServerRequestInfo>);
            }

            return typeof(ServerRequestInfo);
        }
    }
}
