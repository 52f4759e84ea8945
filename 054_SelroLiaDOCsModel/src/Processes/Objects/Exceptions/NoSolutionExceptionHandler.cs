/*
 * Handles the "no solution" exception kind by sending a task, as a mail task or as a process
 * assignment, and then acting on the exit code its recipient picks. Both Handle overloads build
 * the same subject and body, apply them together with the context data and next objects, send the
 * task, and then ask the state to resolve its other NoSolutionException entries for the same
 * active action. Resolve converts the exit code to the mail task's enum and sends Complete,
 * Terminate, Retry or Replan to the matching ExceptionHandlerMailManager call.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	class NoSolutionExceptionHandler : ExceptionTaskHandler<NoSolutionExceptionMailTask, NoSolutionExceptionProcessAssignmentReferenceObject>
	{
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.NoSolution;

		protected override void Handle(NoSolutionExceptionMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var (subject, body) = GetSubjectAndBody(data);

			// Properties and data must be set before SendTask, because the mail task goes out with
			// whatever it carries at that moment.
			ExceptionHandlerMailManager.SetProperties(mailTask, subject, body, null, null);
			ExceptionHandlerMailManager.SetData(mailTask, contextData, nextObjects);

			mailTask.SendTask(contextData, data);

			ResolveOtherExceptions(data);
		}

		protected override void Handle(NoSolutionExceptionProcessAssignmentReferenceObject assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var (subject, body) = GetSubjectAndBody(data);

			// Here properties and data are set inside the callback handed to SendTask, not
			// beforehand as for the mail task.
			assignment.SendTask(contextData, data, null, () =>
			{
				ExceptionHandlerMailManager.SetProperties(assignment, subject, body, null);
				ExceptionHandlerMailManager.SetData(assignment, contextData, nextObjects);
			}, true);

			ResolveOtherExceptions(data);
		}

		private static (string subject, string body) GetSubjectAndBody(ActiveActionExceptionData data)
		{
			var reference = data.Data.ReferenceObject;

			string subject;
			string body;

			// Agreement objects get the state-specific texts; every other reference object gets
			// the general ones, each formatted with the reference object as argument {0}.
			if (reference is AgreementObject)
			{
				subject = string.Format(Resources.Strings.Texts.NoSolutionExceptionStateTaskSubject, reference);
				body = string.Format(Resources.Strings.Texts.NoSolutionExceptionStateTaskBody, reference);
			}
			else
			{
				subject = string.Format(Resources.Strings.Texts.NoSolutionExceptionTaskSubject, reference);
				body = string.Format(Resources.Strings.Texts.NoSolutionExceptionTaskBody, reference);
			}

			// The comment is appended first, so the linked-task information is added to a body
			// that already contains it.
			body += data.GetCommentString();
			body = ExceptionHandlerMailManager.GetBodyWithLinkedTaskInformation(data, body, false);

			return (subject, body);
		}

		private static void ResolveOtherExceptions(ActiveActionExceptionData data)
		{
			// Resolution is scoped to the state and active action taken from the context;
			// Guid.Empty and the single-type array are passed as they stand.
			var contextData = data.Data as StateContextData;

			var state = contextData.State;
			var activeAction = contextData.ActiveAction;

			state.ResolveOtherExceptions(activeAction, Guid.Empty, new[]
			{
				typeof(NoSolutionException)
			});
		}

		public override void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data)
		{
			if (context is null)
				throw new ArgumentNullException(nameof(context));

			// Only exit contexts of the exception kind carry the exit code read below; any other
			// context type stops here.
			if (!(contextData is ExitExceptionContextData typedContext))
				throw new InvalidOperationException("typedContext is null");

			NoSolutionExceptionMailTask.ExitCodeType exitCode;

			// Any failure of the conversion is rethrown as InvalidOperationException, with the
			// original as the inner exception.
			try
			{
				exitCode = (NoSolutionExceptionMailTask.ExitCodeType)typedContext.ExitCode;
			}
			catch (Exception exception)
			{
				throw new InvalidOperationException("exit code error", exception);
			}

			switch (exitCode)
			{
				case NoSolutionExceptionMailTask.ExitCodeType.Complete:
					Complete(context, typedContext, data);
					break;
				case NoSolutionExceptionMailTask.ExitCodeType.Terminate:
					Terminate(context, typedContext, data);
					break;
				case NoSolutionExceptionMailTask.ExitCodeType.Retry:
					Retry(context, typedContext, data);
					break;
				case NoSolutionExceptionMailTask.ExitCodeType.Replan:
					Replan(context, typedContext, data);
					break;
				// A value that passes the cast but matches none of the four named members, such as
				// an undefined number, ends here.
				default:
					throw new NotSupportedException("exit code");
			}
		}

		private void Complete(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
			=> ExceptionHandlerMailManager.Complete(contextData, data);

		private void Terminate(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
			=> ExceptionHandlerMailManager.Terminate(contextData);

		private void Retry(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
			=> ExceptionHandlerMailManager.Retry(contextData, data);

		private void Replan(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
			=> ExceptionHandlerMailManager.Replan(context, contextData, data);
	}
}
