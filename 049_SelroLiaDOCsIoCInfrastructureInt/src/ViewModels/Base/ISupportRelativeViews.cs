/*
 * Lists inner settings views synchronously and applies a chosen one asynchronously, passing the
 * caller's reload flag along with the view.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISupportRelativeViews
    {
        /// <summary>
        /// Предоставляет внутренние представления
        /// </summary>
        IEnumerable<ISettingsView> GetViews(CancellationToken cancellationToken);

        Task ApplyView(ISettingsView view, bool reload, CancellationToken cancellationToken);
    }
}
