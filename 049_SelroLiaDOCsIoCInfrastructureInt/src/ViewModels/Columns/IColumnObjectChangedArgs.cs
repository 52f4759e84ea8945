using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    /// <summary>
    /// Column together with the objects whose cells must be refreshed.
    /// </summary>
    public interface IColumnObjectChangedArgs
    {
        /// <summary>
        /// Измененная колонка
        /// </summary>
        IColumnViewModel Column { get; }

        /// <summary>
        /// Объект для которого нужно обновить поля таблицы
        /// </summary>
        IEnumerable<IDataObjectViewModel> UIObjects { get; }
    }
}
