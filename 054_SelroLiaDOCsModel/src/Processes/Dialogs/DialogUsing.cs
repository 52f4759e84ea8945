/*
 * Wraps one DialogData as a usage. Dialog casts the base dialog back to DialogData, Merge ignores
 * the other usages and returns this instance, and Clone copies through the base copy constructor.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Processes.Dialogs;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    public class DialogUsing : BaseDialogUsing
    {
        public DialogUsing(DialogData dialog) : base(dialog) { }

        private DialogUsing(DialogUsing source) : base(source)
        { }

        public new DialogData Dialog => (DialogData) base.Dialog;

        public override BaseDialogUsing Merge(IEnumerable<BaseDialogUsing> dialogs) => this;

        internal override BaseDialogUsing Clone() => new DialogUsing(this);
    }
}
