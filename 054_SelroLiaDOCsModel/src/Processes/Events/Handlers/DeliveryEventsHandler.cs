/*
 * Runs a process's delivery state. On enter, each message configured on the delivery object gets
 * its recipients resolved, a mail built with subject, body and attachments, and is sent; only then
 * does the state's exit begin. On exit, the stored data is updated, the exit event is raised and
 * changes are applied before transitions run. If a message has no recipients or fails to send, the
 * error goes to EventsManager.Exceptions.Throw, and it is rethrown when that returns false; either
 * way Enter stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class DeliveryEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		private const string _enterEventHandlerName = "\"Delivery\" state \"Enter\" event handler";
		private const string _exitEventHandlerName = "\"Delivery\" state \"Exit\" event handler";

		protected override void RegisterDelegates()
		{
			// Both handlers are tied to the Delivery state key. Exit receives ExitStateContextData
			// instead of StateContextData.
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Delivery);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Delivery);
		}
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// A false result stops Enter here, so no mail is sent and ExitBegin is never reached.
			if (!context.ProvideMacroExit(() =>
						ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false)))
				return;

			DeliveryObject deliveryObject = (DeliveryObject)context.ReferenceObject;

			ActiveActionData activeActionData = data.ActiveAction.GetData();

			foreach (StateMailObject messageObject in deliveryObject.Messages)
			{
				List<string> mails = new List<string>();
				List<User> users = new List<User>();

				// A set executor provider takes precedence over the addressee list; every
				// executor it returns is mailed.
				if (!messageObject.ExecutorProvider.IsEmpty && messageObject.ExecutorProvider.Value != System.Guid.Empty)
				{
					// Users returned as null are skipped.
					foreach (User user in IndirectExecutorsManager
						.GetExecutors(context, data, messageObject))
					{
						if (user != null)
						{
							users.Add(user);
						}
					}
				}
				else
				{
					// Addressees mix plain strings and user references. Strings are kept as
					// distinct raw addresses. References are expanded into users by the process,
					// filtered by the message's UsingRoles value.
					IEnumerable<object> addresses = context.GetToManyValue<object>(messageObject, StateMailObject.Relations.Adressees);

					mails.AddRange(addresses.OfType<string>().Distinct());

					addresses = addresses
						.OfType<UserReferenceObject>()
						.SelectMany(o => data.Process.GetUsers(o, messageObject.UsingRoles.Value))
						.Distinct();

					users.AddRange(addresses.OfType<User>());
				}

				// Returning here also leaves later messages unsent and skips ExitBegin, even when
				// Throw returns true.
				if (users.Count == 0 && mails.Count == 0)
				{
					InvalidOperationException exception =
						new InvalidOperationException(Resources.Strings.Texts.NotExecutorsException);
					if (!EventsManager.Exceptions.Throw(data, exception))
						throw exception;

					return;
				}

				// Each message is disposed once it has been sent or has failed.
				using (MailMessage mail = GenerateMailMessage(context, data, activeActionData, messageObject, users, mails))
				{
					mail.Send();

					if (!mail.IsSent)
					{
						InvalidOperationException exception =
							new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.MessageNotSentText);
						if (!EventsManager.Exceptions.Throw(data, exception))
							throw exception;

						return;
					}
				}
			}

			// This is reached only after every message on the delivery object has been sent.
			context.ExitBegin(data);
		}
		private static MailMessage GenerateMailMessage(EventContext context, StateContextData data,
			ActiveActionData activeActionData, StateMailObject messageObject, IEnumerable<User> users, IEnumerable<string> mails)
		{
			ServerConnection connection = context.Connection;
			ReferencesStorage storage = data.Process.Reference.Storage;

			MailMessage mailMessage = new MailMessage(connection.Mail.DOCsAccount);

			#region To

			foreach (User user in users)
			{
				// Default on the message defers to the user's own mode, while EMail or All on the
				// message overrides it. For example, a Default message to a user set to Internal
				// gets only the internal entry below. Users without an email address are still
				// reached internally if their mode allows it.
				if ((messageObject.MailSendMode == MailSendMode.Default &&
						(user.MailSendMode == MailSendMode.EMail || user.MailSendMode == MailSendMode.All)) ||
					(messageObject.MailSendMode == MailSendMode.EMail ||
						messageObject.MailSendMode == MailSendMode.All))
				{
					if (!string.IsNullOrEmpty(user.Email))
						mailMessage.To.Add(new EMailAddress(user.Email));
				}

				if ((messageObject.MailSendMode == MailSendMode.Default &&
						(user.MailSendMode == MailSendMode.Internal || user.MailSendMode == MailSendMode.All)) ||
					(messageObject.MailSendMode == MailSendMode.Internal ||
						messageObject.MailSendMode == MailSendMode.All))
				{
					mailMessage.To.AddUser(user);
				}
			}

			// Raw addresses that already match a user's email are not added a second time.
			foreach (string adress in mails)
			{
				if (!mailMessage.To.OfType<EMailAddress>().Any(o => o.Address == adress))
					mailMessage.To.Add(new EMailAddress(adress));
			}

			// In debug mode the process owner also receives every message as an internal
			// recipient.
			if (data.Procedure.IsDebugMode)
			{
				mailMessage.To.AddUser(data.Process.GetOwner());
			}

			#endregion

			#region Subject & Body

			(string subject, string body) = context.GetSubjectAndBody(
				messageObject,
				StateMailObject.Fields.Subject,
				StateMailObject.Fields.Text,
				StateMailObject.Relations.Macro,
				StateMailObject.Fields.ThemeMethod,
				StateMailObject.Fields.TextMethod);

			mailMessage.Subject = subject;
			mailMessage.BuildBody(body);

			#endregion

			#region Attachments
			
			// Attachments come from the active action's object list.
			foreach (var attach in ObjectInfo.GetAttachments(activeActionData.ObjectsList, connection, storage))
			{
				mailMessage.Attachments.Add(attach);
			}
			
			#endregion

			return mailMessage;
		}

		public void Exit(EventContext context, ExitStateContextData data)
		{
			// These four calls run before the exit event is raised. If RaiseEvent returns false,
			// changes are not applied and no transitions are followed.
			UpdateLocalVariables(true);
			SetNextObjects(true);
			UpdateComments(true);
			Unregister(true);

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
				return;

			ApplyChanges(data);

			data.ActiveAction.GoTransitions(data);
		}
	}
}
