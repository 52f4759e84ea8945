/*
 * Base event data carrying the mail item an event concerns.
 */
using System;

namespace SelroLia.DOCs.Model.Mail
{
    public abstract class MailItemEventArgs : EventArgs
    {
        internal MailItemEventArgs(MailItem item)
        {
            Item = item;
        }

        public MailItem Item { get; }
    }
}
