/*
 * Serializable message carrying a list of CADObjectInfo entries; the list reference is stored as
 * passed, possibly null, the session id is always empty and Notify does nothing.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADObjectCollectionMessage : BaseFilePreviewMessage
    {
        public List<CADObjectInfo> ObjectInfoCollection { get; private set; }

        public CADObjectCollectionMessage(List<CADObjectInfo> objectInfoCollection) : base(Guid.Empty)
        {
            ObjectInfoCollection = objectInfoCollection;
        }

        protected internal override void Notify()
        {
        }
    }
}
