using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Catalogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления, предоставляющую возможность создания папки типа <see cref="SearchFolder"/>.
    /// </summary>
    public interface ICreateSearchFolderByParameter : ISupportSelection, IDialogOwnerWindowSource
    {
        /// <summary>
        /// Создает папку классификатора для параметрического поиска.
        /// </summary>
        Task<bool> CreateSearchFoldersByParameter(ICatalogEntryViewModel catalogViewModel, CancellationToken cancellationToken);

        /// <summary>
        /// Обновляет папку классификатора для параметрического поиска.
        /// </summary>
        Task<bool> RefreshSearchFoldersByParameter(ICatalogEntryViewModel catalogViewModel, CancellationToken cancellationToken);

        /// <summary>
        /// Возвращает возможность создания папки.
        /// </summary>
        bool CanCreateSearchFoldersByParameter(ICatalogEntryViewModel catalogViewModel);

        /// <summary>
        /// Возвращает возможность для обновления.
        /// </summary>
        bool CanRefreshSearchFoldersByParameter(ICatalogEntryViewModel viewModel);
    }
}
