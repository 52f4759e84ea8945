using System;

using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Сообщение для DOCs о состоянии версии на стороне FilePreview.
    /// </summary>
    [Serializable]
    public class CheckVersionStateMessage : BaseFilePreviewMessage
    {
        /// <summary>
        /// Конструктор, вызывается на стороне FilePreview
        /// </summary>
        internal CheckVersionStateMessage(bool versionOutOfDate, bool supportSelectionStructureElements)
            : base(Guid.Empty)
        {
            VersionOutOfDate = versionOutOfDate;
            SupportSelectionStructureElements = supportSelectionStructureElements;
        }

        /// <summary>
        /// true - на стороне FilePreview устарела версия
        /// </summary>
        public bool VersionOutOfDate { get; private set; }

        /// <summary>
        /// true - есть поддержка выбора элементов структуры
        /// </summary>
        public bool SupportSelectionStructureElements { get; private set; }

        protected internal override void Notify()
        {
        }
    }
}
