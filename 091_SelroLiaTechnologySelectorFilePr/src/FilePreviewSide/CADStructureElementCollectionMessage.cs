/*
 * Serializable message carrying an array of structure elements together with a flag for whether
 * structure elements are supported; both values are stored unchecked, the session id is empty and
 * Notify does nothing.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADStructureElementCollectionMessage : BaseFilePreviewMessage
    {
        public CADStructureElementInfo[] StructuredElements { get; private set; }
        public bool SupportStructureElements { get; private set; }

        public CADStructureElementCollectionMessage(CADStructureElementInfo[] structuredElements, bool supportStructureElements)
            : base(Guid.Empty)
        {
            StructuredElements = structuredElements;
            SupportStructureElements = supportStructureElements;
        }

        protected internal override void Notify()
        {
        }
    }
}
