using System;

namespace SelroLia.DOCs.Model.FilePreview.CADInteraction
{
    /// <summary>
    /// Аргументы события, происходящего при изменении списка выделенных графических объектов
    /// </summary>
    public class SelectedObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The selected object may be null; it is not checked.
        /// </summary>
        public SelectedObjectChangedEventArgs(CADObjectInfo selectedObject)
        {
            SelectedObject = selectedObject;
        }

        public CADObjectInfo SelectedObject { get; private set; }
    }
}
