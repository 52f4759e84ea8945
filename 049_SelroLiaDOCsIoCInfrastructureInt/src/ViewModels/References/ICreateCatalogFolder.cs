using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Enums.References;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления, предоставляющую возможность создания папки типа <see cref="CatalogFolder"/>.
    /// </summary>
    public interface ICreateCatalogFolder : ISupportSelection, IDialogOwnerWindowSource
    {
        /// <summary>
        /// Возвращает возможность выполнить команду создания папки.
        /// </summary>
        bool CanCreateFolder(ICatalogEntryViewModel parentUIObject, CatalogFolderType folderType);

        /// <summary>
        /// Создает папку классификатора.
        /// </summary>
        Task<bool> CreateFolder(ICatalogEntryViewModel parentUIObject, CatalogFolderType folderType, CancellationToken cancellationToken);
    }
}
