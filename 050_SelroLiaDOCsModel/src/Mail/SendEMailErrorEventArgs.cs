/*
 * Event data holding a single exception, which is set at construction and cannot be changed by
 * callers.
 */
using System;

namespace SelroLia.DOCs.Model.Mail
{
	public class SendEMailErrorEventArgs : EventArgs
	{
		public SendEMailErrorEventArgs(Exception error)
		{
			Error = error;
		}

		public Exception Error { get; private set; }
	}
}
