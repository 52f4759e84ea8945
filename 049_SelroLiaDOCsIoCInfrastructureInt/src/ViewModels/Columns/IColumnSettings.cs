using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    /// <summary>
    /// Column settings that can be ordered by comparison; UniqueId identifies the entry.
    /// </summary>
    public interface IColumnSettings : IComparable<IColumnSettings>
    {
        /// <summary>
        /// Уникальный идентификатор колонки, автоматически генерируется при создании новой настройки
        /// </summary>
        string UniqueId { get; set; }

        string Caption { get; set; }

        /// <summary>
        /// True for a group entry rather than a column.
        /// </summary>
        bool IsGroup { get; }
    }
}
