using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Borrowing
{
    /// <summary>
    /// Обработчик события изменения <see cref="SelroLia.DOCs.Model.References.Borrowing.BorrowObject.Status"/>.
    /// </summary>
    /// <param name="sender">Объект, вызвавший событие.</param>
    /// <param name="prevStatus">Предыдущий статус.</param>
    /// <param name="newStatus">Новый статус.</param>
    public delegate void BorrowStatusChangedHandler(object sender, BorrowObjectStatus prevStatus, BorrowObjectStatus newStatus);
}
