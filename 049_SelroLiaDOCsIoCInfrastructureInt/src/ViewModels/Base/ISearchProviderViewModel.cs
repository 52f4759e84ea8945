using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Search, sort and filter state of a view; it owns its providers and is disposable, so release
    /// it when the view closes.
    /// </summary>
    public interface ISearchProviderViewModel : IDisposable
    {
        /// <summary>
        /// Определяет активен ли один из поставщиков поиска/сортировки/фильтрации.<para/>
        /// <c>true</c> - активен поступщик фильтра,
        /// <c>false</c> - активен поставщик поиска, сортировки или фильтрации.
        /// </summary>
        bool AnyProviderIsActive { get; }

        /// <summary>
        /// Открыта ли панель поиска
        /// </summary>
        bool IsShowSearchPanel { get; set; }

        /// <summary>
        /// Возможность поиска моделей.
        /// </summary>
        bool AllowModelSearch { get; set; }

        /// <summary>
        /// Возможность поиска/фильтрации/сортировки представлений.
        /// </summary>
        bool AllowViewSearch { get; }

        /// <summary>
        /// Возможность открыть/закрыть панель поиска.<para/>
        /// <c>true</c> - панель поиска/сортировки/фильтрации доступна для закрытия/открытия по умолчанию,
        /// <c>false</c> - панель поиска/сортировки/фильтрации будет всегда закрыта/открыта.
        /// </summary>
        bool AllowSearchPanel { get; set; }

        /// <summary>
        /// Поставщик поиска моделей.
        /// </summary>
        IModelSearchProviderViewModel ModelProvider { get; set; }

        /// <summary>
        /// Поставщик поиска представлений.
        /// </summary>
        IViewSearchProviderViewModel ViewProvider { get; set; }

        /// <summary>
        /// Событие, возникает при изменении состояния фильтра. Например, удаление провайдера фильтации.
        /// </summary>
        event EventHandler ViewProviderFiltrationChanged;

        /// <summary>
        /// Asynchronous setup of the providers; complete it before the panel is used.
        /// </summary>
        Task InitializeAsync(CancellationToken cancellationToken);
    }
}
