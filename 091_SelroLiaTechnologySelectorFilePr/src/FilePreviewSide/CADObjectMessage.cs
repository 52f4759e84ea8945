/*
 * Serializable message wrapping a single CADObject; it carries an empty session id, accepts a null
 * object without checking, and its Notify override has an empty body.
 */
using System;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADObjectMessage : BaseFilePreviewMessage
    {
        public CADObject CADObject { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public CADObjectMessage(CADObject cadObject)
            : base(Guid.Empty)
        {
            CADObject = cadObject;
        }

        protected internal override void Notify()
        {
        }
    }
}
