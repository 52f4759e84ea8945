/*
 * Abstract, serializable base for session-tagged messages whose subclasses must each implement
 * Notify.
 */
using System;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.Common
{
    [Serializable]
    public abstract class BaseFilePreviewMessage : BaseExchangeContext
    {
        protected internal abstract void Notify();

        public BaseFilePreviewMessage(Guid sessionId) : base(sessionId)
        { }
    }
}
