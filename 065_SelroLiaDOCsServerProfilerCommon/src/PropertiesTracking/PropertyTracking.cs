using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.ServerProfiler.Common.PropertiesTracking
{
    /// <summary>
    /// Помеченное для трекинга свойство.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TrackedPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Управляет сбором информации о публичных свойствах объектов DOCs для профилирования.
    /// </summary>
    public static class PropertiesTracking
    {
        /// <summary>
        /// Множество имён свойств, отслеживаемых в данный момент.
        /// </summary>
        private static readonly HashSet<string> _trackedProperties;

        /// <summary>
        /// Формирует ключ свойства для входждения в множество используемых свойств
        /// <param name="t">Тип свойства</param>
        /// <param name="propertyName">Имя свойства</param>
        /// <returns>Строка формата Namespace.Class.Property</returns>
        /// </summary>
        private static string PropertyKey(Type t, string propertyName)
        {
            return t.FullName + "." + propertyName;
        }

        /// <summary>
        /// Зарегистрировать свойство для обработки информации.
        /// </summary>
        /// <param name="t">Тип свойства</param>
        /// <param name="propertyName">Имя свойства</param>
        public static void RegisterProperty(Type t, string propertyName)
        {
            lock (_trackedProperties)
            {
                _trackedProperties.Add(PropertyKey(t, propertyName));
            }
        }

        /// <summary>
        /// Зарегистрировать свойства типа для обработки информации.
        /// </summary>
        /// <param name="type">Описание типа</param>
        public static void RegisterType(Type type)
        {
            var propertyInfos = type.GetProperties();
            if (propertyInfos == null || propertyInfos.Length == 0)
                return;

            foreach (var pi in propertyInfos)
            {
                var trackedAttribute = pi.GetCustomAttributes(typeof(TrackedPropertyAttribute), false);
                if (trackedAttribute == null || trackedAttribute.Length == 0)
                    continue;

                RegisterProperty(type, pi.Name);
            }
        }

        /// <summary>
        /// Зарегистрировать сборку.
        /// </summary>
        /// <param name="assembly"></param>
        public static void RegisterAssembly(Assembly assembly)
        {
            if (assembly == null)
                return;

            var types = assembly.GetTypes();
            if (types == null || types.Length == 0)
                return;

            foreach (var type in types)
            {
                RegisterType(type);
            }
        }

        /// <summary>
        /// Проверить, помечено ли свойство для профилирования
        /// </summary>
        /// <param name="t">Тип свойства</param>
        /// <param name="propertyName">Название свойства</param>
        /// <returns>True, если помечано</returns>
        public static bool IsTrackedProperty(Type t, string propertyName)
        {
            lock (_trackedProperties)
            {
                return _trackedProperties.Contains(PropertyKey(t, propertyName));
            }
        }

        /// <summary>
        /// Статическая инициализация.
        /// </summary>
        static PropertiesTracking()
        {
            _trackedProperties = new HashSet<string>();
            RegisterAssembly(typeof(PropertiesTracking).Assembly);
        }
    }
}
