using SelroLia.DOCs.IoC.Infrastructure.Enums.Columns;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    /// <summary>
    /// Stored settings of one column: order, grouping, sorting, width and filter.
    /// </summary>
    public interface IBaseColumnSettingsData : IColumnSettings
    {
        #region Properties
        /// <summary>
        /// Строка форматирования
        /// </summary>
        string FormatString { get; set; }

        /// <summary>
        ///  Отображение колонки в структуре<br/>
        ///  <c>true</c> - колонка отображается, <br/>
        ///  <c>false</c> - колонка не отображается.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Индекс видимости
        /// </summary>
        int VisibleIndex { get; set; }

        /// <summary>
        /// Индекс группировки
        /// </summary>
        int GroupIndex { get; set; }

        /// <summary>
        /// Объединять с предыдущей группой
        /// </summary>
        bool MergeWithPreviousGroup { get; set; }

        /// <summary>
        /// Индекс сортировки
        /// </summary>
        int SortIndex { get; set; }

        /// <summary>
        /// Ширина колонки
        /// </summary>
        double Width { get; set; }

        /// <summary>
        /// Критерий автофильтра
        /// </summary>
        int AutoFilterCriteria { get; set; }

        /// <summary>
        /// Значение автофильтра
        /// </summary>
        string AutoFilterValue { get; set; }

        /// <summary>
        /// Внешний вид
        /// </summary>
        IAppearanceColumnSettings Appearance { get; set; }

        /// <summary>
        /// Интервал группировки
        /// </summary>
        GroupInterval GroupInterval { get; set; }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        SortOrder SortOrder { get; set; }
        #endregion

        /// <summary>
        /// Copies the current state into the stored fields before saving.
        /// </summary>
        void StoreData();

        /// <summary>
        /// Restores the column from the provider; returns false when that fails.
        /// </summary>
        bool RestoreSettings(IColumnsSettingsProvider columnsSettingsProvider);
    }
}
