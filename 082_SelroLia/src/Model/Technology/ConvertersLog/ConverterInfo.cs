using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;


namespace SelroLia.Model.Technology.ConvertersLog
{
    /// <summary>
    /// Представляет собой информацию о конвертере рабочей документации в технологическую.
    /// </summary>
    public class ConverterInfo
    {
        /// <summary>
        /// The list only grows: entries are appended and never removed, and duplicates are kept.
        /// </summary>
        private readonly List<ConverterInfo> _dependencyConverters = new List<ConverterInfo>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="converterName">имя конвертера</param>
        /// <param name="converterFieldName">гуид конвертера из ключа реестра</param>
        public ConverterInfo(string converterName, string converterFieldName)
        {
            // Whitespace-only names are rejected too, though the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(converterName))
            {
                throw new ArgumentNullException(nameof(converterName));
            }

            if (string.IsNullOrWhiteSpace(converterFieldName))
            {
                throw new ArgumentNullException(nameof(converterFieldName));
            }

            ConverterName = converterName;
            ConverterFieldName = converterFieldName;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="converterName">имя конвертера</param>
        /// <param name="converterFieldName">гуид конвертера из ключа реестра</param>
        /// <param name="dependencyConverters">конвертеры, для запуска которых необходим текущий конвертер</param>
        public ConverterInfo(string converterName, string converterFieldName,
            IEnumerable<ConverterInfo> dependencyConverters) : this(converterName, converterFieldName)
        {
            // A null sequence throws inside ToArray before the method's own checks run.
            AddDependencyConverters(dependencyConverters.ToArray());
        }

        /// <summary>
        /// Имя конвертера
        /// </summary>
        public string ConverterName { get; }

        /// <summary>
        /// Гуид конвертера из ключа реестра
        /// </summary>
        public string ConverterFieldName { get; }

        /// <summary>
        /// Конвертеры, для запуска которых необходим текущий конвертер
        /// </summary>
        public IReadOnlyCollection<ConverterInfo> DependencyConverters => _dependencyConverters;

        /// <summary>
        /// Имеется ли зависимости в других конвертирования, для запуска которых необходим текущий конвертер
        /// </summary>
        public bool HasDependencyConverters => DependencyConverters.Count > 0;

        /// <summary>
        /// Метод добавляет конвертеры, для запуска которых необходим текущий конвертер
        /// </summary>
        /// <param name="dependencyConverters">конвертер(-ы), для запуска которого(-ых) необходим текущий конвертер</param>
        public void AddDependencyConverters(params ConverterInfo[] dependencyConverters)
        {
            // The whole batch is checked before any item is added, so one null element leaves the
            // list unchanged.
            if (dependencyConverters == null || dependencyConverters.Any(c => c == null))
            {
                throw new ArgumentNullException(nameof(dependencyConverters));
            }

            _dependencyConverters.AddRange(dependencyConverters);
        }
    }
}
