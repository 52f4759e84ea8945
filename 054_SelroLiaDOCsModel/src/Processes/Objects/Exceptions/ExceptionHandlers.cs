/*
 * Handles exceptions raised while a workflow process runs by notifying the users returned by
 * GetExecutors, and later acting on the user's reply. One base class builds a mail message, sends
 * it, logs the exception and exits the state's active action. The other logs first, then follows
 * the process's task send mode to build either a mail task or an assignment, lets the concrete
 * handler fill and send it, and registers executors unless the task is accepted by its first
 * executor. In Resolve, the task handlers map the exit code a user chose onto
 * ExceptionHandlerMailManager calls. Static helpers on the native handler send plain messages for
 * failures outside an exception state and terminate the process.
 */
namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Model.Configuration;
	using SelroLia.DOCs.Model.Conversions;
	using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
	using SelroLia.DOCs.Model.Mail;
	using SelroLia.DOCs.Model.Processes.Dispatching;
	using SelroLia.DOCs.Model.Processes.Events;
	using SelroLia.DOCs.Model.Processes.Events.Contexts;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
	using SelroLia.DOCs.Model.Processes.Events.Extensions;
	using SelroLia.DOCs.Model.Processes.Mail;
	using SelroLia.DOCs.Model.Processes.Mail.Extensions;
	using SelroLia.DOCs.Model.Processes.Objects.ExceptionHandling;
	using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.ActiveActions;
	using SelroLia.DOCs.Model.References.Assignments;
	using SelroLia.DOCs.Model.References.Files;
	using SelroLia.DOCs.Model.References.Procedures;
	using SelroLia.DOCs.Model.References.Processes;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Processes.Assignment;
	using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
	using SelroLia.DOCs.Resources.Culture.Assignments;
	using SelroLia.DOCs.Model.References.Files.Extensions;

	public static class ExceptionHandlerTypeExtensions
	{
		/// <summary>
		/// Returns the localized display name for a handler type, or null for a type outside the
		/// four listed cases.
		/// </summary>
		public static string GetName(this ExceptionHandlerType type, Language language)
		{
			// Language.EN selects English and any other language selects Russian; passing false
			// makes the culture ignore user overrides, so lookups do not depend on machine
			// settings.
			var culture = language == Language.EN
				? new System.Globalization.CultureInfo("en", false)
				: new System.Globalization.CultureInfo("ru", false);

			switch (type)
			{
				case ExceptionHandlerType.Duration:
					return Resources.Strings.Texts.ResourceManager.GetString("DurationHandlerType", culture);
				case ExceptionHandlerType.NoExecutor:
					return Resources.Strings.Texts.ResourceManager.GetString("NoExecutorHandlerType", culture);
				case ExceptionHandlerType.NoSolution:
					return Resources.Strings.Texts.ResourceManager.GetString("NoSolutionHandlerType", culture);
				case ExceptionHandlerType.Native:
					return Resources.Strings.Texts.ResourceManager.GetString("NativeHandlerType", culture);
			}

			return null;
		}
	}

	/// <summary>
	/// Предоставляет базовый функционал для обработчиков исключения, которые создают письмо.
	/// </summary>
	/// <typeparam name="T">Тип исключения.</typeparam>
	internal abstract class ExceptionMailMessageHandler<T> : ExceptionHandler
		where T : ProcedureException
	{
		/// <summary>
		/// Hook for subclasses, called by the sealed Handle after recipients are added and before
		/// attachments are added and the message is sent; overrides are expected to set the subject
		/// and body.
		/// </summary>
		protected abstract void Handle(MailMessage message, StateContextData contextData, ActiveActionExceptionData data);

		/// <inheritdoc/>
		public sealed override void Handle(StateContextData contextData, ActiveActionExceptionData data)
		{
			// Both arguments are checked before any mail is built, because data supplies the
			// connection and the exception, and contextData supplies the state that is exited at
			// the end.
			if (contextData == null)
				throw new ArgumentNullException("contextData");

			if (data == null)
				throw new ArgumentNullException("data");

			IEnumerable<User> executingUsers = GetExecutors(contextData, data);

			// The sender is the system's DOCs mail account of the connection, not one of the
			// executors. A null executor set means nobody can receive the mail, so none is sent.
			if (executingUsers != null)
			using (MailMessage message = new MailMessage(data.Connection.Mail.DOCsAccount))
			{
				ActiveActionData activeAction;
				// Only Item1, the file attachments, is used here; the object list in Item2 and the
				// returned active action are not used by this handler.
				Tuple<ProcessObjectAttachment[], List<ObjectInfo>> attachmentsInfo =
					GetAttachments(contextData, data, out activeAction);

				foreach (User executingUser in executingUsers)
					message.To.Add(new MailUser(executingUser));

				// Executors are registered for every message, whatever the accept type, unlike the
				// task handler below.
				EventsManager.Executors.Register(executingUsers);

				// The subclass sees the recipients already added but not yet the attachments,
				// which are appended after it returns.
				Handle(message, contextData, data);

				foreach (ProcessObjectAttachment processObjectAttachment in attachmentsInfo.Item1)
					message.Attachments.Add(processObjectAttachment);

				// Sending happens inside the using block, so the message is disposed only after it
				// has been sent; an exception thrown by the subclass hook skips sending, logging
				// and the state exit.
				message.Send();
			}

			// Logging and the exit run whether or not a mail was sent, so a null executor set
			// still lets the active action leave the state.
			WorkflowDispatcherLog.Write(data.Exception);

			contextData.State.Exit(contextData.ActiveAction);
		}

		/// <inheritdoc/>
		public sealed override void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			if (contextData == null)
				throw new ArgumentNullException("contextData");

			if (data == null)
				throw new ArgumentNullException("data");

			// No exit code is read here; the manager is only told to ignore exceptions of type T
			// for this context.
			ExceptionHandlerMailManager.Ignore<T>(contextData);
		}
	}

	/// <summary>
	/// Предоставляет базовый функционал для обработчиков исключения, которые создают задачу.
	/// </summary>
	/// <typeparam name="TMailTask">Тип задачи электронной почты.</typeparam>
	/// <typeparam name="TAssignment">Тип назначения по процессу.</typeparam>
	internal abstract class ExceptionTaskHandler<TMailTask, TAssignment> : ExceptionHandler
		where TMailTask : ProcessMailTask
		where TAssignment : ProcessAssignmentReferenceObject
	{
		/// <summary>
		/// Fills and sends a mail task; nextObjects is the object list obtained together with the
		/// attachments.
		/// </summary>
		protected abstract void Handle(TMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects);

		/// <summary>
		/// Fills and sends an assignment; nextObjects is the object list also set on the assignment
		/// before this call.
		/// </summary>
		protected abstract void Handle(TAssignment assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects);

		/// <inheritdoc/>
		public sealed override void Handle(StateContextData contextData, ActiveActionExceptionData data)
		{
			if (contextData == null)
				throw new ArgumentNullException("contextData");

			if (data == null)
				throw new ArgumentNullException("data");

			// The exception is logged before the executor check, so it is recorded even when the
			// method returns early.
			WorkflowDispatcherLog.Write(data.Exception);

			IEnumerable<User> executingUsers = GetExecutors(contextData, data);

			// With no executor set, no task or assignment is created, no executors are registered,
			// and the state is not exited here.
			if (executingUsers == null)
				return;

			bool registerExecutorsFlag;

			// The process decides the channel: MailTasks creates a TMailTask through reflection,
			// while Assignments creates a TAssignment through AssignmentManager from the context.
			switch (contextData.Process.TaskSendMode)
			{
				case TaskSendMode.MailTasks:
					// The mail task is disposed when this case ends, so the subclass Handle must
					// send it before returning.
					using (TMailTask mailTask = CreateMailTask(data.Connection))
					{
						Tuple<ProcessObjectAttachment[], List<ObjectInfo>> attachmentsInfo = GetAttachments(contextData, data,
							out ActiveActionData nextActiveAction);

						// Links the new task to the next active action reported by GetAttachments.
						mailTask.SetDependentTask(nextActiveAction);

						foreach (User executingUser in executingUsers)
							mailTask.Executors.Add(new MailTaskExecutor(executingUser));

						foreach (ProcessObjectAttachment processObjectAttachment in attachmentsInfo.Item1)
							mailTask.Attachments.Add(processObjectAttachment);

						// Example: with FirstExecutor acceptance the flag is false and the
						// executors are not registered at the end; any other accept type registers
						// all of them.
						registerExecutorsFlag = mailTask.AcceptType != MailTaskAcceptType.FirstExecutor;

						Handle(mailTask, contextData, data, attachmentsInfo.Item2);
					}

					break;
				case TaskSendMode.Assignments:
					TAssignment assignment = Assignment.Extensions.AssignmentManager.Create<TAssignment>(contextData);

					// Assignment mode takes only the object list and its next active action; no
					// file attachments are added to the assignment.
					List<ObjectInfo> nextObjects = GetObjects(data, out ActiveActionData nextActiveAction1);

					assignment.SetDependentTask(nextActiveAction1);
					assignment.SetObjects(nextObjects);
					assignment.SetExecutors(executingUsers);
					registerExecutorsFlag = assignment.AcceptType != AssignmentAcceptType.FirstExecutor;

					Handle(assignment, contextData, data, nextObjects);

					break;
				default:
					// Any other send mode throws before executor registration, leaving nothing
					// registered.
					throw new NotSupportedException(contextData.Process.TaskSendMode.EnumToString());
			}

			if (registerExecutorsFlag)
				EventsManager.Executors.Register(executingUsers);
		}

		/// <summary>
		/// Calls the TMailTask constructor that takes a ServerConnection; a type without such a
		/// public constructor makes Activator throw MissingMethodException.
		/// </summary>
		private static TMailTask CreateMailTask(ServerConnection connection)
		{
			return Activator.CreateInstance(typeof(TMailTask), connection) as TMailTask;
		}
	}

	/// <summary>
	/// Предоставляет функционал для глобальной задачи по превышению времени выполнения.
	/// </summary>
	internal class GlobalDurationExceptionHandler : ExceptionMailMessageHandler<GlobalDurationException>
	{
		/// <inheritdoc/>
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.Duration;

		/// <inheritdoc/>
		protected override void Handle(MailMessage message, StateContextData contextData, ActiveActionExceptionData data)
		{
			DurationExceptionData durationData = null;
			// The type name stored with the exception is resolved case-insensitively without
			// throwing; if it cannot be resolved, durationData stays null and the default body
			// without an end time is used.
			Type dataType = Type.GetType(data.Exception.DataType, throwOnError: false, ignoreCase: true);

			if (dataType != null)
				durationData = XmlSerializerManager.Deserialize(data.Exception.ExtendedData, dataType, data.Connection) as DurationExceptionData;

			ReferenceObject referenceObject = data.Data.ReferenceObject;
			string subject;
			string body;

			// Procedure objects are described through their process and state objects through
			// themselves; any other object throws NotSupportedException, so no mail is sent and
			// the state is not exited.
			if (referenceObject is ProcedureReferenceObject)
			{
				ProcessReferenceObject process = data.Data.Process;

				body = durationData != null
					? string.Format(Resources.Strings.Texts.ProcedureGlobalDurationExceptionMailBody, process, durationData.EndTime)
					: string.Format(Resources.Strings.Texts.ProcedureGlobalDurationExceptionMailBodyDefault, process);

				subject = Resources.Strings.Texts.ProcedureGlobalDurationExceptionMailSubject;
			}
			else if (referenceObject is StateObject)
			{
				body = durationData != null
					? string.Format(Resources.Strings.Texts.StateGlobalDurationExceptionMailBody, referenceObject, durationData.EndTime)
					: string.Format(Resources.Strings.Texts.StateGlobalDurationExceptionMailBodyDefault, referenceObject);

				subject = Resources.Strings.Texts.StateGlobalDurationExceptionMailSubject;
			}
			else
				throw new NotSupportedException();

			// The comment text is appended before the linked task information is added, so that
			// information comes after it in the body.
			body += data.GetCommentString();
			body = ExceptionHandlerMailManager.GetBodyWithLinkedTaskInformation(data, body, false);

			ExceptionHandlerMailManager.SetProperties(message, subject, body);
		}
	}

	/// <summary>
	/// Предоставляет функционал для задачи исключения, которая запускается непосредственно через приложение.
	/// </summary>
	internal class NativeExceptionHandler : ExceptionTaskHandler<NativeExceptionMailTask, NativeExceptionProcessAssignmentReferenceObject>
	{
		/// <inheritdoc/>
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.Native;

		/// <inheritdoc/>
		protected override void Handle(NativeExceptionMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			ProcessReferenceObject process = contextData.Process;
			// The subject is formatted with the process and the body is built as HTML from the
			// exception data.
			string subject = string.Format(Resources.Strings.Texts.NativeExceptionTaskSubject, process);
			string body = ExceptionHandlerMailManager.GetExceptionBodyHtml(data);

			// In mail mode SetProperties also receives the exception and the process, and SetData
			// attaches the context and objects before the task is sent.
			ExceptionHandlerMailManager.SetProperties(mailTask, subject, body, data.Exception, process);
			ExceptionHandlerMailManager.SetData(mailTask, contextData, nextObjects);

			mailTask.SendTask(contextData, data);
			// The process is paused after the task is sent; a null process skips the pause without
			// failing.
			process?.Pause();
		}

		/// <inheritdoc/>
		protected override void Handle(NativeExceptionProcessAssignmentReferenceObject assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			ProcessReferenceObject process = contextData.Process;
			string subject = string.Format(Resources.Strings.Texts.NativeExceptionTaskSubject, process);
			string body = ExceptionHandlerMailManager.GetExceptionBodyHtml(data);

			// In assignment mode the properties and data are applied inside the callback given to
			// SendTask rather than beforehand, and SetProperties receives the exception but not
			// the process.
			assignment.SendTask(contextData, data, null, () =>
			{
				ExceptionHandlerMailManager.SetProperties(assignment, subject, body, data.Exception);
				ExceptionHandlerMailManager.SetData(assignment, contextData, nextObjects);
			});

			process?.Pause();
		}

		/// <inheritdoc/>
		public override void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			ExitExceptionContextData typedContext = contextData as ExitExceptionContextData;

			if (typedContext == null)
				throw new ArgumentNullException("typedContext");

			// The comments are registered before the exit code is interpreted, so they are kept
			// even when the code turns out to be invalid.
			Events.EventsManager.Comments.Register(typedContext, true);

			ExceptionObject.ExitCodes exitCode;

			try
			{
				// Any failure converting the stored exit code is rethrown as
				// InvalidOperationException with the original as its inner exception.
				exitCode = (ExceptionObject.ExitCodes)typedContext.ExitCode;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("exit code error", e);
			}

			// Abort terminates, Ignore continues past the exception and Retry repeats the action,
			// each through ExceptionHandlerMailManager; any other value throws
			// NotSupportedException.
			switch (exitCode)
			{
				case ExceptionObject.ExitCodes.Abort:
					Terminate(context, typedContext, data);
					break;

				case ExceptionObject.ExitCodes.Ignore:
					Ignore(context, typedContext, data);
					break;

				case ExceptionObject.ExitCodes.Retry:
					Retry(context, typedContext, data);
					break;

				default:
					throw new NotSupportedException("exit code");
			}
		}

		private void Terminate(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Terminate(contextData);
		}

		private void Ignore(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Ignore(contextData, data);
		}

		private void Retry(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Retry(contextData, data);
		}

		/// <summary>
		/// Mails the connection's head administrator; the body text receives only the HTML line
		/// break, not the process.
		/// </summary>
		internal static void HandleNoProcessOrProcedure(ExceptionWrapper wrapper, ProcessReferenceObject process)
		{
			User headAdministrator = ProcessNativeManager.GetHeadAdministrator(wrapper.Connection);
			string subject = Resources.Strings.Texts.NativeExceptionTaskNoProcessSubject;
			string body = ExceptionHandlerMailManager.GetBodyHtml(
				string.Format(
					Resources.Strings.Texts.NativeExceptionTaskNoProcessBody,
					"<br/>"));

			ExceptionHandlerMailManager.SendMessage(headAdministrator, subject, body, process, wrapper);
		}

		/// <summary>
		/// Logs the wrapper and mails the process owner, without pausing or terminating the
		/// process.
		/// </summary>
		internal static void HandleOutOfProcess(ExceptionWrapper wrapper, ProcessReferenceObject process)
		{
			WorkflowDispatcherLog.Write(wrapper);

			// Example: caption "Error" and a process shown as Order give the subject Error
			// "Order".
			string subject = string.Format("{0} \"{1}\"", Resources.Strings.Texts.ExceptionBlockMailCaption, process);
			string body = ExceptionHandlerMailManager.GetBodyHtml(
				string.Format(
					Resources.Strings.Texts.NativeExceptionTaskApplicationBody,
					process, "<br/>"));

			ExceptionHandlerMailManager.SendMessage(process.GetOwner(), subject, body, process, wrapper);
		}

		/// <summary>
		/// Logs the wrapper, mails any executors given, and terminates the process only for an
		/// error-type exception.
		/// </summary>
		internal static void HandleWithMessage(ExceptionWrapper wrapper,
			NativeException.Type exceptionType, EventContextData data, IEnumerable<User> executingUsers)
		{
			ProcessReferenceObject process = data.Process;

			WorkflowDispatcherLog.Write(wrapper);

			// A null or empty executor set sends no mail, but an error still terminates the
			// process below.
			if (executingUsers != null && executingUsers.Any())
			{
				string subject = string.Format(Resources.Strings.Texts.NativeExceptionTaskSubject, process);
				// The format "{2}{0}{2}{2}{1}" yields a line break, the wrapper message, two line
				// breaks, then the description text, which is wrapped with the process and object
				// into the exception body.
				string body = ExceptionHandlerMailManager.GetBodyHtml(
					ExceptionHandlerMailManager.GetExceptionBody(
						process,
						data.ReferenceObject,
						string.Format(
							"{2}{0}{2}{2}{1}",
							wrapper.Message,
							Resources.Strings.Texts.ExceptionDescriptionBody,
							"<br/>")));

				ExceptionHandlerMailManager.SendMessage(executingUsers, subject, body, process, wrapper);
			}

			// Only an error ends the process; a warning just notifies.
			if (exceptionType == NativeException.Type.Error)
				process.Terminate();
		}

		/// <summary>
		/// Mails the process owner about the missing exception state and then always terminates the
		/// process.
		/// </summary>
		internal static void HandleNoExceptionState(ExceptionWrapper wrapper, ProcessReferenceObject process, ReferenceObject referenceObject)
		{
			WorkflowDispatcherLog.Write(wrapper);

			string subject = string.Format("{0} \"{1}\"", Resources.Strings.Texts.ExceptionBlockMailCaption, process);
			string body = ExceptionHandlerMailManager.GetBodyHtml(
				ExceptionHandlerMailManager.GetExceptionBody(
					process,
					referenceObject,
					string.Format(
						Resources.Strings.Texts.NativeExceptionTaskMailNoStateBody,
						process, "<br/>")));

			ExceptionHandlerMailManager.SendMessage(process.GetOwner(), subject, body, process, wrapper);

			ProcessReferenceObject parentProcess = process.ParentActiveAction?.Process;

			// When a parent process exists and has exception objects, the process is terminated
			// together with its children; otherwise only this process is terminated.
			if (parentProcess != null && EventsManager.Exceptions.GetExceptionObjects(parentProcess, Guid.Empty).Length > 0)
				process.TerminateWithChilds();
			else
				process.Terminate();
		}
	}

	/// <summary>
	/// Предоставляет функционал для задачи исключения, которая вызывается в случае, если у активного действия в процессе не определен исполнитель.
	/// </summary>
	internal class NoExecutorExceptionHandler : ExceptionTaskHandler<NoExecutorExceptionMailTask, NoExecutorExceptionProcessAssignmentReferenceObject>
	{
		/// <inheritdoc/>
		public override ExceptionHandlerType HandlerType => ExceptionHandlerType.NoExecutor;

		/// <inheritdoc/>
		protected override void Handle(NoExecutorExceptionMailTask mailTask, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			(string subject, string body) = GetSubjectAndBody(data);

			// Properties and data are set before SendTask so that the sent task carries them.
			ExceptionHandlerMailManager.SetProperties(mailTask, subject, body);
			ExceptionHandlerMailManager.SetData(mailTask, contextData, nextObjects);

			mailTask.SendTask(contextData, data);

			// Only process action contexts have an active action task to remove; any other context
			// ends the handler after sending.
			if (!(data.Data is ProcessActionContextData processActionContextData))
				return;

			ReferencesStorage storage = ProcessesReferencesStorage.GetStorage(processActionContextData);

			// After the exception task is sent, the first task found for the active action in the
			// process storage is deleted; if none is found, nothing is deleted.
			mailTask.Account.Connection.Mail.DOCsAccount
				.GetActiveActionTasks(processActionContextData.ActiveActionGuid, storage).FirstOrDefault()?.Delete();
		}
		
		/// <inheritdoc/>
		protected override void Handle(NoExecutorExceptionProcessAssignmentReferenceObject assignment, StateContextData contextData, ActiveActionExceptionData data, List<ObjectInfo> nextObjects)
		{
			(string subject, string body) = GetSubjectAndBody(data);

			assignment.SendTask(contextData, data, null, () =>
			{
				ExceptionHandlerMailManager.SetProperties(assignment, subject, body);
				ExceptionHandlerMailManager.SetData(assignment, contextData, nextObjects);
			});

			if (!(data.Data is ProcessActionContextData processActionContextData))
				return;

			// Assignment-mode counterpart: the active action's assignment is deleted if one
			// exists.
			AssignmentManager.GetActiveActionTask(processActionContextData)?.Delete();
		}

		/// <summary>
		/// Both send modes share this so that the mail task and the assignment get the same subject
		/// and body, each formatted with the process object.
		/// </summary>
		private static (string subject, string body) GetSubjectAndBody(ActiveActionExceptionData data)
		{
			ReferenceObject processObject = data.Data.ReferenceObject;
			string subject = string.Format(Resources.Strings.Texts.NoExecutorExceptionTaskSubject, processObject);
			string body = string.Format(Resources.Strings.Texts.NoExecutorExceptionTaskBody, processObject);

			// The true flag here differs from the false passed by the global duration handler when
			// adding linked task information.
			body = ExceptionHandlerMailManager.GetBodyWithLinkedTaskInformation(data, body, true);

			return (subject, body);
		}

		/// <inheritdoc/>
		public override void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			ExitExceptionContextData typedContext = contextData as ExitExceptionContextData;

			// A context that is not ExitExceptionContextData throws, since the exit code can only
			// be read from that type.
			if (typedContext == null)
				throw new InvalidOperationException("typedContext is null");

			NoExecutorExceptionMailTask.ExitCodeType exitCode;

			try
			{
				exitCode = (NoExecutorExceptionMailTask.ExitCodeType)typedContext.ExitCode;
			}
			catch (Exception e)
			{
				throw new InvalidOperationException("exit code error", e);
			}

			// Complete and Terminate pass only the context data, while Replan also passes the
			// event context; any other code throws NotSupportedException.
			switch (exitCode)
			{
				case NoExecutorExceptionMailTask.ExitCodeType.Complete:
					Complete(context, typedContext, data);
					break;

				case NoExecutorExceptionMailTask.ExitCodeType.Replan:
					Replan(context, typedContext, data);
					break;

				case NoExecutorExceptionMailTask.ExitCodeType.Terminate:
					Terminate(context, typedContext, data);
					break;

				default:
					throw new NotSupportedException("exit code");
			}
		}

		private void Complete(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
		{
			ExceptionHandlerMailManager.Complete(contextData, data);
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
