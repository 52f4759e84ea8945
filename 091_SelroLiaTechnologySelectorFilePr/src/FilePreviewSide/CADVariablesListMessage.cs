/*
 * Serializable message carrying an array of CADVar entries; it is built only inside this assembly,
 * sent with an empty session id, and its Notify override does nothing.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADVariablesListMessage : BaseFilePreviewMessage
    {
        public CADVar[] Variables { get; private set; }

        protected internal override void Notify()
        {
        }

        internal CADVariablesListMessage(CADVar[] variables) : base(Guid.Empty)
        {
            Variables = variables;
        }
    }
}
