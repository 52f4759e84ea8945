/*
 * View search provider holding search text, with an awaitable filter update and a synchronous
 * clear.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IViewSearchProviderViewModel
    {
        /// <summary>
        /// Текст для поиска
        /// </summary>
        string SearchText { get; set; }

        Task UpdateFilter();

        void ClearFilter();
    }
}
