/*
 * Serializable message carrying a CADRoughness value; only this assembly can construct it, the
 * session id is empty and Notify does nothing when the message is processed.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADRoughnessMessage : BaseFilePreviewMessage
    {
        public CADRoughness Roughness { get; private set; }

        protected internal override void Notify()
        {
        }

        internal CADRoughnessMessage(CADRoughness roughness) : base(Guid.Empty)
        {
            Roughness = roughness;
        }
    }
}
