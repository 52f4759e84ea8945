using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerSetup.Actions;
using System.Windows.Forms;

namespace SelroLia.DOCs.Converter.Actions
{
    /// <summary>
    /// Аргументы события перед выполнением действия.
    /// </summary>
    public class SubActionEventArgs : ActionEventArgs
    {
        /// <summary>
        /// Аргументы события перед выполнением действия.
        /// </summary>
        /// <param name="action">Действие, перед выполнением которого возникает данное событие.</param>
        public SubActionEventArgs(SetupAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Свойство задает сообщения о количестве обработанных и оставшихся объектов.
        /// </summary>
        public string MessageCaption { get; set; }
        /// <summary>
        /// Wait cursor by default; RaiseMessage switches to the default cursor only when both
        /// counts are zero.
        /// </summary>
        public Cursor Cursor = Cursors.WaitCursor;
        public override String ToString()
        {
            // MessageCaption is a format string taking the total as {0} and the remaining count
            // (total minus processed) as {1}; for example, 100 and 40 give 100 and 60.
            return string.Format(MessageCaption, TotalCount, TotalCount - Counter);
        }
    }
}
