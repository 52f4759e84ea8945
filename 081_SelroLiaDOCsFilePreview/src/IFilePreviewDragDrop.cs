using System.Windows.Forms;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// Handles what is dragged onto and dropped on the preview control.
    /// </summary>
    public interface IFilePreviewDragDrop
    {
        void DragEnter(FilePreviewControlBase control, object? sender, DragEventArgs e);

        void DragDrop(FilePreviewControlBase control, object? sender, DragEventArgs e);
    }
}
