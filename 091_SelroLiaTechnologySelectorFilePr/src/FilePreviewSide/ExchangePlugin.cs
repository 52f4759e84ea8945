/*
 * FilePreview calls this entry point with raw bytes. It deserializes them into an exchange context
 * and, when that context is a DOCs message, lets the message produce the reply bytes for the given
 * control and callback.
 */
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCsFilePreview;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Класс точки входа для плагина FilePreview
    /// </summary>
    public class ExchangePlugin : IFilePreviewPlugin
    {
        static ExchangePlugin()
        {
            // Exceptions from APILoader.Initialize are swallowed so the type still initializes and
            // ExchangeData can run.
            try
            {
                APILoader.Initialize(false, false, true);
            }
            catch
            {
            }
        }
        public byte[] ExchangeData(object control, byte[] data, IFilePreviewPluginCallback callback)
        {
            if (data != null)
            {
                var context = BaseExchangeContext.Deserialize(data);
                if (context is BaseDOCsMessage)
                {
                    return ((BaseDOCsMessage)context).GetData(control, callback);
                }
            }

            // Both null input and a context that is not a DOCs message produce a null reply.
            return null;
        }
    }
}
