/*
 * Event arguments for a mail task, whose Item property hides the base one and casts it to MailTask
 * with as.
 */
using SelroLia.DOCs.Common.Instrumentation;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTaskEventArgs : MailItemEventArgs
	{
		internal MailTaskEventArgs( MailTask task ) : base( task ) { }

		public new MailTask Item
		{
			get { return base.Item as MailTask; }
		}
	}

}
