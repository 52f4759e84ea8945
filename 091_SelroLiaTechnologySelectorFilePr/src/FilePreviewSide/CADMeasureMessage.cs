/*
 * Serializable message carrying a CadMeasure from the FilePreview side; it is sent with an empty
 * session id and its Notify does nothing when processed.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADMeasureMessage : BaseFilePreviewMessage
    {
        public CADMeasureMessage(CadMeasure cadMeasure)
            : base(Guid.Empty)
        {
            CadMeasure = cadMeasure;
        }

        public CadMeasure CadMeasure { get; }

        protected internal override void Notify()
        {
        }
    }
}
