using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель предварового просмотра файлов.
    /// </summary>
    public interface IFilePreviewPanelViewModel
    {
        /// <summary>
        /// Перерисовывает предпросмотр моделей.
        /// </summary>
        Task RefreshPreview(CancellationToken token);

        /// <summary>
        /// Предоставляет коллекцию моделей, которые используются в предпросмотре.
        /// </summary>
        /// <returns> Коллекция моделей, которые используются в предпросмотре. </returns>
        ICollection<IReferenceObjectViewModel> GetPreviewAssemblies();
    }
}
