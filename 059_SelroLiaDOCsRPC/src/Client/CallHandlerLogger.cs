/*
 * Base for loggers that receive a finished call's LogData; stack trace capture stays off unless a
 * subclass turns it on.
 */
using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public abstract class CallHandlerLogger
	{
		public virtual bool RecordStackTrace => false;

		public abstract void OnComplete(LogData log);
	}
}
