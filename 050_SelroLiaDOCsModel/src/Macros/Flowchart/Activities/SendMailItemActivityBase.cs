/*
 * Gathers a mail message's recipients, attachments, subject and text by running child workflow
 * activities, then hands the resolved values to a derived class that does the sending. Execute
 * schedules the first child of the To and Attachments collections and, when no template is named,
 * the Subject and Text expressions. Each completion callback then schedules the next sibling in
 * its collection. A counter kept in workflow state tracks how many of these branches are still
 * running. When it reaches zero, the private ExecuteActivity turns the raw results into distinct
 * addresses and attachments, takes the subject and text from the expressions or from a message
 * template, and calls the abstract ExecuteActivity, storing its boolean as the activity result.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.References.MessageTemplates;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Базовый класс для действия отправки почтового сообщения.
	/// </summary>
    public abstract class SendMailItemActivityBase : System.Activities.NativeActivity<object>
	{
		#region Поля

		private Collection<System.Activities.Activity<object>> to;
		/// <summary>
		/// Position where the next completed To child is expected, so the callback can usually skip
		/// a linear IndexOf search.
		/// </summary>
		private readonly System.Activities.Variable<int> lastIndexHintTo;
        /// <summary>
        /// Raw results of the To children. Only one child runs at a time, so completion order
        /// matches collection order.
        /// </summary>
        private readonly System.Activities.Variable<List<object>> resultToValues;

        private readonly System.Activities.Variable<string> subject;
        private readonly System.Activities.Variable<string> text;

		private Collection<System.Activities.Activity<object>> attachments;
		private readonly System.Activities.Variable<int> lastIndexHintAttachments;
        private readonly System.Activities.Variable<List<object>> resultAttachmentsValues;

		/// <summary>
		/// Counts running branches rather than children: the To sequence, the Attachments sequence,
		/// Subject and Text each count once, so the value is at most 4.
		/// </summary>
		private readonly System.Activities.Variable<int> countExecute;

		/// <summary>
		/// The comparers hold no state, so one static instance serves every activity.
		/// </summary>
		private static readonly MailAddressComparer MailAddressCompare = new();
		private static readonly AttachmentComparer AttachmentCompare = new();

		#endregion

		#region Конструктор

		/// <summary>
		/// Инициализирует экземпляр SendMailItemActivityBase.
		/// </summary>
		public SendMailItemActivityBase()
		{
			// The default is false, so only the resolved recipient addresses are used unless the
			// flag is set.
			CopyToExternalEMail = new(false);

			lastIndexHintTo = new System.Activities.Variable<int>();
			subject = new System.Activities.Variable<string>("Subject");
			text = new System.Activities.Variable<string>("Text");
			lastIndexHintAttachments = new System.Activities.Variable<int>();
			countExecute = new System.Activities.Variable<int>("CountExecute");
			resultToValues = new System.Activities.Variable<List<object>>();
			resultAttachmentsValues = new System.Activities.Variable<List<object>>();
		}

		#endregion

		#region Аргументы

		/// <summary>
		/// Список адресов получателей.
		/// </summary>
		[Browsable(false)]
        public Collection<System.Activities.Activity<object>> To
		{
			// Created on first access, so designer code and CacheMetadata always get a collection
			// rather than null.
			get { return to ?? (to = new Collection<System.Activities.Activity<object>>()); }
			set { to = value; }
		}

		/// <summary>
		/// Тема сообщения.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
        public System.Activities.Activity<object> Subject { get; set; }

		/// <summary>
		/// Текст сообщения.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
        public System.Activities.Activity<object> Text { get; set; }

		/// <summary>
		/// Шаблон сообщения.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
        public System.Activities.InArgument<string> Template { get; set; }

		/// <summary>
		/// Список вложений для выполнения.
		/// </summary>
		[Browsable(false)]
		public Collection<System.Activities.Activity<object>> Attachments
		{
			get { return attachments ?? (attachments = new Collection<System.Activities.Activity<object>>()); }
			set { attachments = value; }
		}

		/// <summary>
		/// Копировать на внешнюю ЭП.
		/// </summary>
		[DefaultValue(false)]
        public System.Activities.InArgument<bool> CopyToExternalEMail { get; set; }

		#endregion

		#region Выполнение

		/// <summary>
		/// Выполнение действия.
		/// </summary>
		/// <param name="account">Учётная запись.</param>
		/// <param name="addresses">Адрес получателя.</param>
		/// <param name="attachments">Список вложенных файлов.</param>
		/// <param name="subject">Тема письма.</param>
		/// <param name="text">Текст письма.</param>
		/// <returns>Письма отправлены.</returns>
		protected abstract bool ExecuteActivity(DOCsAccount account, MailAddress[] addresses, Attachment[] attachments, string subject, string text);

		/// <summary>
		/// Проверка и указание метаданных.
		/// </summary>
		/// <param name="metadata">Метаданные.</param>
		protected override void CacheMetadata(System.Activities.NativeActivityMetadata metadata)
		{
            // Registering the To and Attachments items as children is what lets Execute and the
            // callbacks call ScheduleActivity on them; the runtime refuses to schedule
            // unregistered activities.
            metadata.SetReturnChildrenCollection(To);
            metadata.AddImplementationVariable(lastIndexHintTo);
            metadata.AddImplementationVariable(subject);
            metadata.AddImplementationVariable(text);

            metadata.SetReturnChildrenCollection(Attachments);
            metadata.AddImplementationVariable(lastIndexHintAttachments);
            metadata.AddImplementationVariable(countExecute);
            metadata.AddImplementationVariable(resultToValues);
            metadata.AddImplementationVariable(resultAttachmentsValues);

			// An activity with no recipient expressions fails validation, while an empty
			// Attachments collection is allowed.
			if (To.Count < 1)
			{
				metadata.AddValidationError(Messages.NoSetToMailFieldError);
			}

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Выполнение действия.
		/// </summary>
		/// <param name="context">Контекст выполнения.</param>
		protected sealed override void Execute(System.Activities.NativeActivityContext context)
		{
			// Results live in workflow variables, so each run keeps its own lists and they are
			// part of the persisted state.
			resultToValues.Set(context, new List<object>());
            if (to != null && to.Any())
			{
				IncrementCountExecute(context);

                // The list is sized to the number of To children, since each child adds exactly
                // one result.
                resultToValues.Set(context, new List<object>(to.Count));
                context.ScheduleActivity(to[0], InternalExecuteTo);
			}
            else
            {
                resultToValues.Set(context, new List<object>());
            }

			// The extension check covers both an unset field and an empty collection.
			if (attachments.IsNullOrEmpty())
			{
				resultAttachmentsValues.Set(context, new List<object>());
			}
			else
			{
				IncrementCountExecute(context);

                resultAttachmentsValues.Set(context, new List<object>(attachments.Count));
                context.ScheduleActivity(attachments[0], InternalExecuteAttachments);
            }

            // When a template name is given, Subject and Text are not evaluated, because the
            // template supplies both.
            if (String.IsNullOrEmpty(Template.Get(context)))
            {
				if (Subject != null)
				{
					IncrementCountExecute(context);

					context.ScheduleActivity(Subject, InternalExecuteSubject);
				}

				if (Text != null)
				{
					IncrementCountExecute(context);

					context.ScheduleActivity(Text, InternalExecuteText);
				}
			}

            // If no branch was scheduled, no callback will ever call CheckSend, so the message is
            // built and sent right away.
            if (countExecute.Get(context) == 0)
            {
                ExecuteActivity(context);
            }
		}

		private void IncrementCountExecute(System.Activities.NativeActivityContext context)
		{
			var count = countExecute.Get(context) + 1;

			countExecute.Set(context, count);
		}

		/// <summary>
		/// Runs once per finished branch, and only the last one to finish triggers sending. For
		/// example, scheduling To, Attachments and Subject sets the count to 3; three calls take it
		/// to 2, 1 and 0, and only the third sends.
		/// </summary>
		private void CheckSend(System.Activities.NativeActivityContext context)
		{
			var count = countExecute.Get(context) - 1;

			countExecute.Set(context, count);

			if (count == 0)
			{
				ExecuteActivity(context);
			}
		}

		private void InternalExecuteTo(System.Activities.NativeActivityContext context, System.Activities.ActivityInstance completedInstance, object result)
		{
			var lastIndex = lastIndexHintTo.Get(context);

			resultToValues.Get(context).Add(result);

			// The hint is trusted only when it is in range and points at the completed activity;
			// otherwise the position is looked up with IndexOf.
			if (lastIndex >= to.Count || to[lastIndex] != completedInstance.Activity)
			{
				lastIndex = to.IndexOf(completedInstance.Activity);
			}

			var nextIndex = lastIndex + 1;
			// The finished child was the last one, so this branch is done. For example, with three
			// To children, finishing index 2 gives nextIndex 3, which equals Count.
			if (nextIndex == to.Count)
			{
                CheckSend(context);

				return;
			}

			lastIndexHintTo.Set(context, nextIndex);

			context.ScheduleActivity(to[nextIndex], InternalExecuteTo);
		}

		private void InternalExecuteAttachments(System.Activities.NativeActivityContext context, System.Activities.ActivityInstance completedInstance, object result)
		{
			var lastIndex = lastIndexHintAttachments.Get(context);

			resultAttachmentsValues.Get(context).Add(result);

			// Same hint check as for To, applied to the Attachments collection.
			if (lastIndex >= attachments.Count || attachments[lastIndex] != completedInstance.Activity)
			{
				lastIndex = attachments.IndexOf(completedInstance.Activity);
			}

			var nextIndex = lastIndex + 1;
			if (nextIndex == attachments.Count)
			{
                CheckSend(context);

				return;
			}

			lastIndexHintAttachments.Set(context, nextIndex);

			context.ScheduleActivity(attachments[nextIndex], InternalExecuteAttachments);
		}

		private void InternalExecuteSubject(System.Activities.NativeActivityContext context, System.Activities.ActivityInstance completedInstance, object result)
		{
			// A null result leaves the variable unset, so the subject reaches the send call as
			// null.
			if (result != null)
			{
				subject.Set(context, result.ToString());
			}

			CheckSend(context);
		}

		private void InternalExecuteText(System.Activities.NativeActivityContext context, System.Activities.ActivityInstance completedInstance, object result)
		{
			if (result != null)
			{
				text.Set(context, result.ToString());
			}

			CheckSend(context);
		}

		private void ExecuteActivity(System.Activities.NativeActivityContext context)
		{
			try
			{
				// Each raw result is unwrapped and expanded. A user object becomes its internal
				// users, and a collection of reference objects keeps only its user objects,
				// expanded the same way. A string is kept only if it is a valid email string, and
				// any other value yields no address.
				var addresses = resultToValues.Get(context)
					.SelectMany<object, MailAddress>(r =>
					{
						var value = AccessorManager.GetRealValue(r);

						if (value is UserReferenceObject userVar)
						{
							// Адреса пользователей.
							return userVar.GetAllInternalUsers(false)
								.Select(u => new MailUser(u));
						}

						if (value is IEnumerable<ReferenceObject> objects)
						{
							// Адреса пользователей.
							return objects.OfType<UserReferenceObject>()
                                .ToArray()
								.SelectMany(uv => uv.GetAllInternalUsers(false)
									.Select(u => new MailUser(u)));
						}

						if (value is string str)
						{
							// Адреса ЭП.
							if (str.IsEMailString())
							{
								var address = new EMailAddress(str);
								return new[] { address };
							}

							return Array.Empty<MailAddress>();
						}

						return Array.Empty<MailAddress>();
					})
					.ToList();

				// When the flag is set, each resolved user's own email value is also added as a
				// plain email address, if it passes the email string check.
				if (CopyToExternalEMail.Get(context))
				{
					// Список внешних EMail.
					var emails = addresses
						.OfType<MailUser>()
						.ToArray()
                        .Select(u => u.User.Email.Value)
                        .Where(s => s.IsEMailString())
						.Select(s => new EMailAddress(s))
						.ToArray();

					addresses.AddRange(emails);
				}

				// Duplicates are removed with the comparer below, so a user reached through
				// several expressions is sent to only once.
				var mailAddresses = addresses
					.Distinct(MailAddressCompare)
					.ToArray();

				// A single reference object becomes one object attachment, and a collection skips
				// null items. A string becomes a file attachment only if a file exists at that
				// path when the activity runs, and other values are dropped.
				var attachments = resultAttachmentsValues.Get(context)
                    .SelectMany<object, Attachment>(r =>
					{
						var value = AccessorManager.GetRealValue(r);

						if (value is ReferenceObject referenceObject)
						{
							return new Attachment[] { new ObjectAttachment(referenceObject) };
						}

						if (value is IEnumerable<ReferenceObject> objects)
						{
							return objects
								.Where(ro => ro != null)
								.Select(ro => new ObjectAttachment(ro));
						}

						if (value is string str)
						{
							if (File.Exists(str))
							{
								return new Attachment[] { new FileAttachment(str) };
							}

							return Array.Empty<Attachment>();
						}

						return Array.Empty<Attachment>();
					})
					.Distinct(AttachmentCompare)
					.ToArray();

				// The mail account comes from the workflow's connection, not from an argument.
				var context_connection = context.GetConnection();
                var mailAccount = context_connection.Mail.DOCsAccount;

				var template = Template.Get(context);
				string subject;
				string text;
				// Тема и текст сообщения из шаблона
				if (String.IsNullOrEmpty(template))
				{
					subject = this.subject.Get(context);
					text = this.text.Get(context);
				}
				else
				{
					// Читаем шаблон сообщения из справочника
					var mt_ref_info = context_connection.ReferenceCatalog.Find(MessageTemplateReference.ReferenceId) 
						?? throw new ArgumentNullException(nameof(MessageTemplateReference));

					// The template reference must exist in the catalog and have normal activity
					// status, or an exception is thrown and then wrapped by the catch below.
					if (mt_ref_info.ActivityStatus != Structure.GroupActivityStatus.Normal)
						throw new ArgumentException(nameof(MessageTemplateReference));

					// The template string is resolved to a template object within that reference,
					// and the activity throws if it cannot be.
					if (!ExpressionHelper.TryParseSpecialReferenceObject(mt_ref_info.CreateReference(), template, out MessageTemplate messageTemplate))
						throw new ArgumentNullException(nameof(messageTemplate));

					var macro_context = context.GetMacroContext();
					var formula_creator = context.GetFormulaCreator();

					// Header and body are formatted with the macro context and formula creator, so
					// template expressions can use the running macro's data.
					subject = messageTemplate.FormatHeader(macro_context, formula_creator);
					text = messageTemplate.FormatBody(macro_context, formula_creator);
				}

				var result = ExecuteActivity(mailAccount, mailAddresses, attachments, subject, text);
				// The derived class's boolean becomes the activity's result value.
				Result.Set(context, result);
			}
			catch (Exception exception)
			{
				// Any failure, including template lookup and the derived send, is rethrown wrapped
				// in an ActivityException that carries this activity.
				throw new ActivityException(this, exception);
			}
		}

        #endregion

        #region Вспомогательные классы

        /// <summary>
        /// Equality is decided only by comparing the hash codes below. A MailUser is keyed on its
        /// user ID combined with the hash of '@', and an EMailAddress on its address string. Any
        /// other type gets -1, so all such addresses compare equal to each other.
        /// </summary>
        private class MailAddressComparer : IEqualityComparer<MailAddress>
        {
            public bool Equals(MailAddress x, MailAddress y)
            {
                return GetHashCode(x) == GetHashCode(y);
            }

            public int GetHashCode(MailAddress obj)
            {
                if (obj is MailUser mailUser)
                {
                    return '@'.GetHashCode() ^ mailUser.UserId;
                }

                if (obj is EMailAddress eMailAddress)
                {
                    return eMailAddress.Address.GetHashCode();
                }

                return -1;
            }
        }

        /// <summary>
        /// As with addresses, equality compares hash codes. An object attachment is keyed on its
        /// object ID and a file attachment on its path string, while other types all share -1.
        /// </summary>
        private class AttachmentComparer : IEqualityComparer<Attachment>
        {
            public bool Equals(Attachment x, Attachment y)
            {
                return GetHashCode(x) == GetHashCode(y);
            }

            public int GetHashCode(Attachment obj)
            {
                if (obj is ObjectAttachment)
                {
                    return ((ObjectAttachment)obj).ObjectId;
                }

                if (obj is FileAttachment)
                {
                    return ((FileAttachment)obj).FilePath.GetHashCode();
                }

                return -1;
            }
        }

        #endregion
    }
}
