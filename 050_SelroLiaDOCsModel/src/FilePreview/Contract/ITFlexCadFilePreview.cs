/*
 * Adds a ShowFile overload that takes a window type, a read-only flag and a nullable view area
 * size.
 */
using System.Drawing;
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    public interface ITFlexCadFilePreview : IFilePreviewControl, ISupportPrint
    {
        void ShowFile(string fileName, object context, SelroLiaCadWindowType windowType, bool readOnly, Size? viewAreaSize);
    }
}
