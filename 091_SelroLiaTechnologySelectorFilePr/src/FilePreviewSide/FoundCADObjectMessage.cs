/*
 * Serializable message reporting a found CADObjectInfo; the constructor rejects null with
 * ArgumentNullException, the session id is empty and Notify does nothing.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class FoundCADObjectMessage : BaseFilePreviewMessage
    {
        public CADObjectInfo Info { get; private set; }

        /// <summary>
        /// The constructor is internal, so only this assembly creates the message.
        /// </summary>
        internal FoundCADObjectMessage(CADObjectInfo info) : base(Guid.Empty)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            Info = info;
        }

        protected internal override void Notify()
        {
        }
    }
}
