using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Аргументы события, происходящего при изменении списка выделенных графических объектов
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The array is stored by reference, so the caller's later changes are visible.
        /// </summary>
        public SelectionChangedEventArgs(CADObject[] selectionObjects)
        {
            SelectionObjects = selectionObjects;
        }

        /// <summary>
        /// Свойство содержит ссылки на объекты, выделенные пользователем в чертеже
        /// </summary>
        public CADObject[] SelectionObjects { get; private set; }
    }
}
