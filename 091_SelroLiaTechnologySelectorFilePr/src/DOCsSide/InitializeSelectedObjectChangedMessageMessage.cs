/*
 * Carries only a session id to the base message, with no data fields and no GetData override of
 * its own.
 */
using System;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class InitializeSelectedObjectChangedMessageMessage : BaseDOCsMessage
    {
        public InitializeSelectedObjectChangedMessageMessage( Guid sessionId )
            : base( sessionId )
        {
        }
    }
}
