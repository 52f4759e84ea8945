using System;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.ObjectSearch.FormulaTypes
{
    /// <summary>
    /// Настройки области отбора
    /// </summary>
    public sealed class ObjectSearchAreaSettings
    {
        /// <summary>
        /// Convenience overload with no filters. Filters end up as an empty array, never null.
        /// </summary>
        public ObjectSearchAreaSettings(string name, params ReferencePath[] paths)
            : this(name, null, paths)
        { }

        public ObjectSearchAreaSettings(string name, Filter[] filters = null, params ReferencePath[] paths)
        {
            Name = name;
            // A null filters argument becomes an empty array, so Filters is never null. Paths is
            // stored as passed, with no copy and no check.
            Filters = filters ?? Array.Empty<Filter>();
            Paths = paths;
        }

        /// <summary>
        /// Наименование области отбора
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Пути в области отбора
        /// </summary>
        public ReferencePath[] Paths { get; }

        /// <summary>
        /// Условия отбора области
        /// </summary>
        public Filter[] Filters { get; }
        /// <inheritdoc/>
        public override string ToString()
        {
            // Display text is the area name, which may be null.
            return this.Name;
        }
    }
}
