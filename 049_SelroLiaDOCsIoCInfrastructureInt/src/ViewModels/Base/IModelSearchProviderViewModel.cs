/*
 * Model search provider that exposes a Filter. It is set up either asynchronously or synchronously
 * from a ready Filter passed to Initialize.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Link;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IModelSearchProviderViewModel
    {
        Filter Filter { get; }

        Task InitializeAsync(CancellationToken cancellationToken);
        void Initialize(Filter filter);
    }
}
