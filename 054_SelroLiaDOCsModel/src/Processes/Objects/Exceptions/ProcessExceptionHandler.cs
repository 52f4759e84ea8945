/*
 * Fills in the mail message sent when a ProcessException reaches the Native handler type. The
 * subject is formatted with the process from the state context, the body is the HTML description
 * of the exception, and both are applied to the message together with the exception and the
 * process.
 */
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.References.ActiveActions;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	class ProcessExceptionHandler : ExceptionMailMessageHandler<ProcessException>
	{
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.Native;

		protected override void Handle(MailMessage message, StateContextData contextData, ActiveActionExceptionData data)
		{
			var subject = string.Format(Resources.Strings.Texts.NativeExceptionTaskSubject, contextData.Process);
			var body = ExceptionHandlerMailManager.GetExceptionBodyHtml(data);
			ExceptionHandlerMailManager.SetProperties(message, subject, body, data.Exception, contextData.Process);
		}
	}
}
