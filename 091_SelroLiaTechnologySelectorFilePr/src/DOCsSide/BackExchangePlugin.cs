/*
 * Deserializes bytes arriving from the preview side through BaseExchangeContext and, when the
 * result is a BaseFilePreviewMessage, calls its Notify. Null data or any other message type is
 * ignored.
 */
using System.Windows.Forms;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    public class BackExchangePlugin : IFilePreviewPlugin
    {
        public byte[] ExchangeData(object control, byte[] data, IFilePreviewPluginCallback callback)
        {
            if (data != null && BaseExchangeContext.Deserialize(data) is BaseFilePreviewMessage message)
                message.Notify();

            // Only null is returned here, so this direction sends no reply bytes back.
            return null;
        }
    }
}
