using System.Threading;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Менеджер журнала "История очистки" системы. Позволяет определить фильтры, установить фильтры, получить записи журнала согласно определённым фильтрам.
    /// </summary>
    public sealed class CleanLogHistoryManager : SpecialLogManager<CleanLogHistory>
    {
        /// <summary>
        /// Adds no operations beyond the shared filtering and loading for the cleanup history log.
        /// </summary>
        public CleanLogHistoryManager(ServerConnection connection)
            : base(connection)
        {
        }

        protected override LogManagerType Type => LogManagerType.Deletions;

        /// <summary>
        /// Converter that turns server rows into CleanLogHistory entries, honouring the token.
        /// </summary>
        internal override DataTableConverter<CleanLogHistory> CreateConverter(CancellationToken token = default) => new CleanLogHistoryConverter(Connection, token);
    }
}
