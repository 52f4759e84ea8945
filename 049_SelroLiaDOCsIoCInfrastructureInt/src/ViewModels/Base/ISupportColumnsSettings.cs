/*
 * Exposes column settings as an IEnumerable of IColumnSettings, so a caller that iterates it twice
 * may run the enumeration twice.
 */
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingsData;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportColumnsSettings
    {
        /// <summary>
        /// Предоставляет перечисление настроек столбцов
        /// </summary>
        IEnumerable<IColumnSettings> GetColumnsSettings();
    }
}
