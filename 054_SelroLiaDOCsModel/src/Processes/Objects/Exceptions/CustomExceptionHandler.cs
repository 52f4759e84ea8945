/*
 * Reports a native exception by filling either a mail task or a process assignment with a subject
 * built from the process, the exception message as body, a log attachment taken from the inner
 * exception and the context data, and then sending it. The two overloads produce the same content
 * and differ only in how it reaches the task object.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;
using ProcessesStrings = SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	internal class CustomExceptionHandler : NativeExceptionHandler
	{
		/// <summary>
		/// Subject, body, log attachment and context data are all set on the mail task before
		/// SendTask is called with the context and exception data.
		/// </summary>
		protected override void Handle(NativeExceptionMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var process = contextData.Process;
			var subject = string.Format(ProcessesStrings.Texts.NativeExceptionTaskSubject, process);
			var body = data.Exception.Message;

			mailTask.Subject = subject;
			mailTask.BuildBody(body, null);
			ExceptionHandlerMailManager.AddLogAttachment(mailTask, data.Exception.InnerException);
			ExceptionHandlerMailManager.SetData(mailTask, contextData, nextObjects);

			mailTask.SendTask(contextData, data);
		}

		protected override void Handle(NativeExceptionProcessAssignmentReferenceObject assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var process = contextData.Process;
			var subject = string.Format(ProcessesStrings.Texts.NativeExceptionTaskSubject, process);
			var body = data.Exception.Message;

			// Unlike the mail overload, the fields are set inside a callback passed to SendTask;
			// subject and body are computed beforehand and captured by the closure, so the
			// callback reads the values from this call.
			assignment.SendTask(contextData, data, null, () =>
			{
				assignment.Name.Value = subject;
				assignment.BuildBody(body);
				ExceptionHandlerMailManager.AddLogAttachment(assignment, data.Exception.InnerException);
				ExceptionHandlerMailManager.SetData(assignment, contextData, nextObjects);
			}, true);
		}
	}
}
