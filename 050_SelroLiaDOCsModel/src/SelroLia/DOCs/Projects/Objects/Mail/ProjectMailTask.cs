/*
 * Defines a mail task that also carries a project, a responsible user and copy-to recipients. It
 * keeps these in a lazily created ProjectMailTaskData and stores them as XML through the
 * GetData/SetData overrides. Send first runs the base send and then mails two notifications.
 * Copy-to users get the task's linked body with a project notice inserted into it. The responsible
 * user gets a plain-text message with the task attached.
 */
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Projects.Objects.Mail.Data;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Projects.Objects.Mail
{
	public class ProjectMailTask : MailTask
	{
		private ProjectMailTaskData _data;

		[System.Obsolete]
		public ProjectMailTask()
		{
		}

		private ProjectMailTask(DOCsAccount account)
			: base(account)
		{
		}

		public ProjectMailTask(ServerConnection connection)
			: base(connection)
		{
		}

		public ProjectMailTask(DOCsAccount account, object taskData)
			: base(account, taskData)
		{
		}

		protected internal ProjectMailTaskData Data
		{
			// Created on first access and bound to this task, so the data can reach the account's
			// connection.
			get { return _data ?? (_data = new ProjectMailTaskData(this)); }
		}

		protected sealed override string GetData()
		{
			return XmlSerializerManager.Serialize(Data, Account.Connection, true, true);
		}

		protected sealed override void SetData(string xml)
		{
			_data = XmlSerializerManager.Deserialize<ProjectMailTaskData>(xml, Account.Connection, true);
			// Task is marked XmlIgnore, so the freshly deserialized data must be given its owner
			// here.
			_data.Task = this;
		}

		protected override MailTask CreateDelegateTask()
		{
			return new ProjectMailTask((DOCsAccount)Account);
		}

		protected void NotifyCopyTo()
		{
			// CopyTo is re-read through GetCopyTo on each access; after the first lookup it comes
			// from the cache.
			if (CopyTo == null || CopyTo.Length == 0)
				return;

			var message = new MailMessage(Account);

			message.Subject = string.Format(Texts.NotifyCopyToSubject, this);
			message.BodyType = BodyType;

			var project = string.Empty;

			if (Project != null)
				project = Project.Name;

			switch (message.BodyType)
			{
				case MailBodyType.Text:
					message.Body = string.Format(Texts.NotifyCopyToText, project, this) + GetLinkedTextBody();
					break;

				// HTML body: the notice goes before the first tag after the opening BODY tag. The
				// search is case-insensitive. For "<html><body class=x><p>Hi" the insert lands
				// just before "<p>".
				default:
					var bodyTag = "<BODY";
					var htmlBody = GetLinkedHtmlBody();
					var upperBody = htmlBody.ToUpper();
					var index = upperBody.IndexOf(bodyTag) + bodyTag.Length;
					index = upperBody.IndexOf('<', index);
					message.Body = htmlBody.Insert(index, string.Format(Texts.NotifyCopyToText, project, this));
					break;
			}

			// Duplicates and null entries are removed so each user is added once.
			foreach (var user in CopyTo.Distinct().Where(o => o != null))
				message.To.AddUser(user);

			foreach (var attachment in Attachments)
				message.Attachments.Add(attachment);

			message.Send();
		}

		protected void NotifyResponsible()
		{
			if (Responsible == null)
				return;

			MailMessage message = new MailMessage(Account);
			message.To.AddUser(Responsible);

			foreach (var attachment in Attachments)
				message.Attachments.Add(attachment);

			// The task itself is attached alongside its own attachments.
			message.Attachments.Add(new MailItemAttachment(this));

			message.BodyType = MailBodyType.Text;
			message.Subject = string.Format(Texts.NotifyResponsibleSubject, this);
			message.Body = string.Format(Texts.NotifyResponsibleText, this);

			message.Send();
		}

		public override void Send()
		{
			// The base send runs before either notification.
			base.Send();
			NotifyCopyTo();
			NotifyResponsible();
		}

		public User Responsible
		{
			get { return Data.Responsible; }
			set { Data.Responsible = value; }
		}

		public ProjectReferenceObject Project
		{
			get { return Data.Project; }
			set { Data.Project = value; }
		}

		public User[] CopyTo
		{
			get { return Data.GetCopyTo(); }
			set { Data.SetCopyTo(value); }
		}

		public override bool CanReject
		{
			get { return false; }
		}
	}
}
