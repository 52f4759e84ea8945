/*
 * Serializable DOCs message that carries only a session id and inherits GetData processing from
 * BaseDOCsMessage.
 */
using System;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class SubscribeObjectMeasuredMessage : BaseDOCsMessage
    {
        public SubscribeObjectMeasuredMessage(Guid sessionId) : base(sessionId)
        { }
    }
}
