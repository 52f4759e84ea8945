/*
 * Handles duration exceptions by building a subject and body for a mail task or a process
 * assignment and sending it, then resolves the user's answer through an exit code. The texts
 * depend on two choices. States that are a StateObject with IsUserDecides get the user-decides
 * texts, and all other states get the plain ones. An end date recovered from the exception's
 * serialized extended data selects the body with a date, and no date selects the default body.
 * Resolve maps the exit code to one of four outcomes, each delegated to
 * ExceptionHandlerMailManager.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Configuration;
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
using SelroLia.DOCs.Model.References.Processes;
using ProcessesStrings = SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	internal class DurationExceptionHandler : ExceptionTaskHandler<DurationExceptionMailTask, DurationExceptionProcessAssignmentReferenceObject>
	{
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.Duration;

		protected override void Handle(DurationExceptionMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var endDate = GetEndDate(data);
			var state = data.Data.ReferenceObject;

			string subject;
			string body;

			// A null state or one that is not a StateObject fails the pattern match and takes the
			// plain-text branch.
			if (state is StateObject stateObject && stateObject.IsUserDecides)
			{
				subject = string.Format(ProcessesStrings.Texts.DurationExceptionMailTaskSubject, state);
				// For example, if GetEndDate returns null because the data type cannot be
				// resolved, the default body, which gets only the state, is used.
				body = endDate.HasValue ? string.Format(ProcessesStrings.Texts.DurationExceptionMailTaskBody, state, endDate.Value) : string.Format(ProcessesStrings.Texts.DurationExceptionMailTaskBodyDefault, state);
			}
			else
			{
				subject = string.Format(ProcessesStrings.Texts.PlainDurationExceptionSubject, state);
				body = endDate.HasValue ? string.Format(ProcessesStrings.Texts.PlainDurationExceptionBody, state, endDate.Value) : string.Format(ProcessesStrings.Texts.PlainDurationExceptionBodyDefault, state);
			}

			// The comment string is appended to the formatted body, and the linked-task
			// information is then added to that combined text.
			body += data.GetCommentString();
			body = ExceptionHandlerMailManager.GetBodyWithLinkedTaskInformation(data, body, false);

			ExceptionHandlerMailManager.SetProperties(mailTask, subject, body, null, null);
			ExceptionHandlerMailManager.SetData(mailTask, contextData, nextObjects);

			mailTask.SendTask(contextData, data);
		}

		/// <summary>
		/// Mirrors the mail overload, but the user-decides branch uses the assignment texts while
		/// the plain branch shares the same texts as the mail task.
		/// </summary>
		protected override void Handle(DurationExceptionProcessAssignmentReferenceObject assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			var endDate = GetEndDate(data);
			var state = data.Data.ReferenceObject;

			string subject,
				body;

			if (state is StateObject stateObject && stateObject.IsUserDecides)
			{
				subject = string.Format(ProcessesStrings.Texts.DurationExceptionAssignmentSubject, state);
				body = endDate.HasValue ? string.Format(ProcessesStrings.Texts.DurationExceptionAssignmentBody, state, endDate.Value) : string.Format(ProcessesStrings.Texts.DurationExceptionAssignmentBodyDefault, state);

			}
			else
			{
				subject = string.Format(ProcessesStrings.Texts.PlainDurationExceptionSubject, state);
				body = endDate.HasValue ? string.Format(ProcessesStrings.Texts.PlainDurationExceptionBody, state, endDate.Value) : string.Format(ProcessesStrings.Texts.PlainDurationExceptionBodyDefault, state);
			}

			body += data.GetCommentString();
			body = ExceptionHandlerMailManager.GetBodyWithLinkedTaskInformation(data, body, false);

			// Subject, body and data are applied inside the callback handed to SendTask, using the
			// values computed above.
			assignment.SendTask(contextData, data, null, () =>
			{
				ExceptionHandlerMailManager.SetProperties(assignment, subject, body, null);
				ExceptionHandlerMailManager.SetData(assignment, contextData, nextObjects);
			}, true);
		}

		private static DateTime? GetEndDate(ActiveActionExceptionData data)
		{
			// Type.GetType is called without throwing and with case-insensitive matching, so an
			// unknown type name yields null and the method reports no end date.
			var type = Type.GetType(data.Exception.DataType, false, true);
			if (type == null)
				return null;

			// The as-cast gives null when the deserialized object is not DurationExceptionData,
			// and the null-conditional access then returns null instead of throwing.
			var typedData = XmlSerializerManager.Deserialize(data.Exception.ExtendedData, type, data.Connection, true) as DurationExceptionData;
			return typedData?.EndTime;
		}

		/// <summary>
		/// Both guards throw ArgumentNullException, the second also when contextData is non-null
		/// but not an ExitExceptionContextData.
		/// </summary>
		public override void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			if (!(contextData is ExitExceptionContextData typedContext))
				throw new ArgumentNullException(nameof(typedContext));

			DurationExceptionMailTask.ExitCodeType exitCodeType;
			try
			{
				// Any exception raised while converting ExitCode is rethrown as
				// InvalidOperationException with the original as inner exception.
				exitCodeType = (DurationExceptionMailTask.ExitCodeType)typedContext.ExitCode;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("exit code error", ex);
			}

			switch (exitCodeType)
			{
			case DurationExceptionMailTask.ExitCodeType.Complete:
				Complete(context, typedContext, data);
				break;
			case DurationExceptionMailTask.ExitCodeType.Ignore:
				Ignore(context, typedContext, data);
				break;
			case DurationExceptionMailTask.ExitCodeType.Replan:
				Replan(context, typedContext, data);
				break;
			case DurationExceptionMailTask.ExitCodeType.Terminate:
				Terminate(context, typedContext, data);
				break;
			// A value with no matching ExitCodeType member reaches this branch and throws
			// NotSupportedException.
			default:
				throw new NotSupportedException("exit code");
			}
		}

		private void Complete(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Complete(contextData, data);
		}

		private void Ignore(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Ignore<DurationException>(contextData);
		}

		private void Replan(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Replan(context, contextData, data);
		}

		private void Terminate(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Terminate(contextData);
		}
	}
}
