using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления редактируемого объекта справочника.
    /// </summary>
    public interface IEditableReferenceObjectViewModel :
        IReferenceObjectViewModel,
        IReferenceEntryViewModel,
        IReferenceObjectSource
    {
        /// <summary>
        /// Получает признак того, что объект модели представления находится в режиме редактирования.
        /// </summary>
        bool Changing { get; }

        /// <summary>
        /// Проверяет возможность селективного редактирования объекта.
        /// </summary>
        /// <returns> Признак возможности селективного редактирования объекта. </returns>
        bool GetIsReadOnlyObject();

        /// <summary>
        /// Начинает процесс редактирования объекта.
        /// </summary>
        void BeginChanges();

        /// <summary>
        /// Заканчивает процесс редактирования объекта.
        /// </summary>
        void EndChanges();

        /// <summary>
        /// Отменяет изменения объекта.
        /// </summary>
        void CancelChanges();
    }
}
