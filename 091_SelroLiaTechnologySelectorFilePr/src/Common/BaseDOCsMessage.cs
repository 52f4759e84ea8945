/*
 * Serializable base for messages bound for the DOCs side; GetData wraps the preview callback in a
 * CallbackWrapper and hands itself, the control and the wrapper to DOCsMessageProcessor.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.Common
{
    [Serializable]
    public abstract class BaseDOCsMessage : BaseExchangeContext
    {
        public BaseDOCsMessage(Guid sessionId) : base(sessionId)
        { }

        public virtual byte[] GetData(object? control, IFilePreviewPluginCallback callback)
        {
            var wrapper = new CallbackWrapper(callback);
            DOCsMessageProcessor.ProcessMessage(this, control, wrapper);

            // Always returns null, whatever the processor does.
            return null;
        }
    }
}
