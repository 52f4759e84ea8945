/*
 * Serializable message carrying a CADDim dimension; only this assembly constructs it, the session
 * id is left empty and Notify performs no action.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class DimensionMessage : BaseFilePreviewMessage
    {
        public CADDim Dimension { get; private set; }

        protected internal override void Notify()
        {
        }

        internal DimensionMessage(CADDim dimension) : base(Guid.Empty)
        {
            Dimension = dimension;
        }
    }
}
