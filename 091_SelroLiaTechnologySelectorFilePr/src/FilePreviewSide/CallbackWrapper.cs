/*
 * Wraps the callback supplied with an exchange call so FilePreview code can push messages back to
 * DOCs: each message is serialized and handed to BackwardExchangeData together with the assembly
 * name and full type name of BackExchangePlugin.
 */
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Класс-обертка для отправки сообщений на сторону DOCs через обратный вызов.
    /// </summary>
    internal sealed class CallbackWrapper
    {
        private readonly IFilePreviewPluginCallback _callback;

        public CallbackWrapper(IFilePreviewPluginCallback callback)
        {
            _callback = callback;
        }

        public void SendMessage(BaseFilePreviewMessage message)
        {
            // If either the callback or the message is null, the send is silently skipped instead
            // of throwing.
            if (_callback != null && message != null)
            {
                _callback.BackwardExchangeData(typeof(BackExchangePlugin).Assembly.FullName, typeof(BackExchangePlugin).FullName, message?.Serialize());
            }
        }
    }
}
