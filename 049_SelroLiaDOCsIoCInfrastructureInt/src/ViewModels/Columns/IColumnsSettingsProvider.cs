/*
 * Column settings source tied to a server connection and a grid. It offers the available settings
 * per group, the visible settings and a per-group hint to expand on open. It also provides helpers
 * for formulas, composite settings and additional custom columns. Settings collections are
 * prepared with computed values and saved through this provider.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingsData;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IColumnsSettingsProvider
    {
        ServerConnection Connection { get; }
        IGridViewModel Grid { get; }
        IAdditionalCustomColumnProvider AdditionalCustomColumnProvider { get; }

        /// <summary>
        /// Works per group and accepts cancellation, unlike GetVisibleColumnsSettings, which takes
        /// no arguments.
        /// </summary>
        IEnumerable<IColumnSettings> GetAvailableColumnsSettings(IColumnSettingsGroup columnSettingsGroup, CancellationToken cancellationToken);

        IEnumerable<IBaseColumnSettingsData> GetVisibleColumnsSettings();

        bool ShouldBeExpandedOnOpen(IColumnSettingsGroup columnSettingsGroup);

        IFormulaMacroCreator FormulaMacroCreator { get; }

        /// <summary>
        /// Returns a composite settings provider for one IBaseColumnSettingsData entry.
        /// </summary>
        ICompositeColumnSettingsProvider GetCompositeColumnSettingsProvider(IBaseColumnSettingsData columnSettingsGroup);

        void SaveColumnsSettings(IColumnsSettingsCollection columnsSettings);

        /// <summary>
        /// Подготавливает коллекцию столбцов, подставляет вычисляемые значения.
        /// </summary>
        /// <param name="columnsSettings">Коллекция столбцов.</param>
        /// <param name="cancellationToken">Токен отмены.</param>
        void PrepareColumnsSettings(IColumnsSettingsCollection columnsSettings, CancellationToken cancellationToken);
    }
}
