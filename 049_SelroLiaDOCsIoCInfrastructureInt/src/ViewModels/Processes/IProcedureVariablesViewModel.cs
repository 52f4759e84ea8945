using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    /// <summary>
    /// Интерфейс для моделей представления, которые поддерживают перетаскивание переменных на формуляр имитации процесса.
    /// </summary>
    public interface IProcedureVariablesViewModel
    {
        /// <summary>
        /// Создает помощника для перетаскивания.
        /// </summary>
        /// <param name="viewModel"> Модель представления, для которой это производится. </param>
        /// <param name="cancellationToken"> Токен отмены. </param>
        /// <returns> Созданный помощник для перетаскивания. </returns>
        IDragDropHelper CreateDragDropHelper(object viewModel, CancellationToken cancellationToken);


        /// <summary>
        /// Заполняет данные, необходимые для перетаскивания.
        /// </summary>
        /// <param name="dataObject"> Кэш данных, который нужно заполнить. </param>
        void FillDataObject(object dataObject);
    }
}
