/*
 * Serializable message that carries a session id and the CADObjectTypes array given to its
 * constructor. It overrides nothing and does no work itself.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class ChangeSelectingFilterMessage : BaseDOCsMessage
    {
        public ChangeSelectingFilterMessage(Guid sessionId, params CADObjectTypes[] types) : base(sessionId)
        {
            // Because of params, a call with no types stores an empty array, while an explicit
            // null is stored as null.
            this.AllowSelectingTypes = types;
        }
        
        public CADObjectTypes[] AllowSelectingTypes { get; private set; }
    }
}
