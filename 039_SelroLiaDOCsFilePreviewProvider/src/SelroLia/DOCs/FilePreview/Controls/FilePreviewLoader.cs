using System;
using System.Windows.Forms;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.Contract;

namespace SelroLia.DOCs.FilePreview.Controls
{
    /// <summary>
    /// Makes the control that shows a file in the preview provider: a preview control of a
    /// plug-in assembly (a <see cref="Control"/> implementing <see cref="IFilePreviewControl"/>,
    /// chosen by <see cref="FilePreviewLoaderManager"/>), or a built-in one by preview type
    /// (<c>picture</c>: the image file itself; <c>icon</c>: the file's icon). The control given in
    /// is kept when it is of the kind asked for and shows the new file; otherwise it is disposed.
    /// </summary>
    public static class FilePreviewLoader
    {
        public static Control CreatePreviewFromAssembly(Control control, string assemblyPath, string assemblyName,
            ShowFileContext fileContext, string previewKey, ServerConnection connection, bool isAnnotationEnabled)
        {
            if (!(control is IFilePreviewControl) || control is ImagePreviewControl)
            {
                control?.Dispose();
                control = FilePreviewLoaderManager.CreateHandler<Control>(assemblyPath, assemblyName, typeof(IFilePreviewControl), previewKey);
                if (control == null)
                    return null;
            }

            if (connection != null && control is ISupportServerConnection supportConnection)
                supportConnection.SetServerConnection(connection, isAnnotationEnabled);

            var preview = (IFilePreviewControl)control;
            preview.CanPrint = fileContext.CanPrint;
            preview.ShowFile(fileContext.FilePath, fileContext);
            return control;
        }

        public static Control CreatePreviewByType(Control control, string type, string filePath)
        {
            bool icon = type == "icon";
            if (!icon && type != "picture")
                throw new NotSupportedException(type);

            if (!(control is ImagePreviewControl preview) || preview.Icon != icon)
            {
                control?.Dispose();
                preview = new ImagePreviewControl(icon);
            }

            preview.ShowFile(filePath);
            return preview;
        }
    }
}
