/*
 * Serializable message carrying a DataTable passed by the caller; the table reference is stored as
 * passed, the session id is empty and Notify does nothing.
 */
using System;
using System.Data;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADTextTableMessage : BaseFilePreviewMessage
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public CADTextTableMessage(DataTable textTable)
            : base(Guid.Empty)
        {
            Table = textTable;
        }

        public DataTable Table { get; private set; }

        protected internal override void Notify()
        {
        }
    }
}
